/*
 * Keeps undo and redo stacks of commands. Insert records a newly applied command and empties the
 * redo stack. Undo moves the latest command to the redo stack and reverts it, and Redo moves it
 * back and executes it again. Stack changes happen under stackLock, and each command runs while
 * that lock is still held.
 */
using System.Collections.Generic;

using Branelor.CMOS.SpikeSorter.Commands;

namespace Branelor.CMOS.SpikeSorter.Utils
{
    public class UndoRedo
    {
        private Stack<ICommand> UndoStack;

        private Stack<ICommand> RedoStack;

        private object stackLock = new object();

        public UndoRedo()
        {
            UndoStack = new Stack<ICommand>();
            RedoStack = new Stack<ICommand>();
        }

        /// <summary>
        /// Does nothing when there is nothing to undo; the command is moved before UnExecute runs,
        /// so it is on the redo stack even if UnExecute throws.
        /// </summary>
        public void Undo()
        {
            lock (stackLock)
            {
                if (UndoStack.Count == 0)
                {
                    return;
                }

                var command = UndoStack.Pop();
                RedoStack.Push(command);
                command.UnExecute();
            }
        }

        public void Redo()
        {
            lock (stackLock)
            {
                if (RedoStack.Count == 0)
                {
                    return;
                }

                var command = RedoStack.Pop();
                UndoStack.Push(command);
                command.Execute();
            }
        }

        /// <summary>
        /// Any new command discards the redo history, so a command that was undone before a new
        /// change can no longer be redone.
        /// </summary>
        public void Insert(ICommand command)
        {
            // Put command in undo stack
            lock (stackLock)
            {
                UndoStack.Push(command);

                // Clear redo stack
                RedoStack.Clear();
            }
        }

        public void Clear()
        {
            // Clear complete stack
            lock (stackLock)
            {
                UndoStack.Clear();
                RedoStack.Clear();
            }
        }

        /// <summary>
        /// Reads the count without taking stackLock.
        /// </summary>
        public bool CanUndo()
        {
            return (UndoStack.Count > 0);
        }

        public bool CanRedo()
        {
            return (RedoStack.Count > 0);
        }
    }
}
