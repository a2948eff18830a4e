namespace Branelor.CMOS.SpikeSorter.Commands
{
    /// <summary>
    /// An undoable user action on the sorting results, kept in the undo/redo history
    /// (<see cref="Utils.UndoRedo"/>).
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Applies (or re-applies) the action.
        /// </summary>
        void Execute();

        /// <summary>
        /// Reverts the action.
        /// </summary>
        void UnExecute();
    }
}
