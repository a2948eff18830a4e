/*
 * Bundles commands into one undoable step: Execute runs them in list order and UnExecute undoes
 * them last to first, so each undo meets the state its own Execute left.
 */
using System.Collections.Generic;

namespace Branelor.CMOS.SpikeSorter.Commands
{
    public class MultiCommand : ICommand
    {
        private readonly List<ICommand> commandList;

        public MultiCommand(List<ICommand> commands)
        {
            commandList = commands;
        }

        public void Execute()
        {
            for (int c = 0; c < commandList.Count; c++)
            {
                commandList[c].Execute();
            }
        }

        public void UnExecute()
        {
            for (int c = commandList.Count - 1; c >= 0; c--)
            {
                commandList[c].UnExecute();
            }
        }
    }
}
