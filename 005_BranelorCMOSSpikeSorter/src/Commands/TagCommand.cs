/*
 * Undoable tag edit: Execute raises EvtExecuteTag with IDs, Tag and AddTag, and UnExecute sends
 * the same IDs and tag with AddTag negated, so an added tag is removed and a removed one re-added.
 */
using System;
using System.Collections.Generic;

namespace Branelor.CMOS.SpikeSorter.Commands
{
    internal class TagCommand : ICommand
    {
        public class TagEventArgs : EventArgs
        {
            public TagEventArgs(List<int> ids, string tag, bool addTag)
            {
                IDs = ids;
                Tag = tag;
                AddTag = addTag;
            }

            public List<int> IDs { get; set; }

            public string Tag { get; set; }

            public bool AddTag { get; set; }
        }

        /// <summary>
        /// Shared by reference with every event raised, so changing it after Execute changes what
        /// UnExecute sends.
        /// </summary>
        public List<int> IDs { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// Indicates if the tag should be added or removed.
        /// </summary>
        public bool AddTag { get; set; }

        public event EventHandler<TagEventArgs> EvtExecuteTag;

        public void Execute()
        {
            EvtExecuteTag?.Invoke(this, new TagEventArgs(IDs, Tag, AddTag));
        }

        public void UnExecute()
        {
            EvtExecuteTag?.Invoke(this, new TagEventArgs(IDs, Tag, !AddTag));
        }
    }
}
