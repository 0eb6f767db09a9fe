using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace TT
{
    static public class CommandUtils
    {
        /// <summary>
        /// Returns the command in effect at a playback offset given in seconds, or null for an
        /// empty, null or all-later list.
        /// </summary>
        public static T LastCommandBeforeOrAtTime<T>(List<T> commands, double offset) where T : TTCommand
        {
            if (commands == null || commands.Count ==0)
                return null;

            // Assumes the list is sorted by KeyTime; if it is not, the last matching entry in list
            // order is returned, not the latest in time.
            return commands.Where((cmd) => { return cmd.KeyTime.TimeSpan.TotalSeconds <= offset; }).LastOrDefault();
        }

        /// <summary>
        /// Plays from the command's time, as picking an item in the table of contents does.
        /// </summary>
        public static void Seek(TTCommand command)
        {
            StoryBoardManager sbm = Singleton<StoryBoardManager>.Instance;
            sbm.Initiator = Initiator.TOC;
            try
            {
                sbm.CurrentOffset = command.KeyTime.TimeSpan.TotalSeconds;
            }
            finally
            {
                sbm.Initiator = Initiator.User;
            }
        }

        /// <summary>
        /// Moves the command of a manifest element to an offset in seconds (the command writes it
        /// into the element), keeps the list and the manifest in time order and reschedules
        /// playback.
        /// </summary>
        public static void SetOffset<T>(List<T> commands, XElement node, double seconds) where T : TTCommand
        {
            T command = commands.FirstOrDefault(c => c.Node == node);
            if (command != null)
            {
                command.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds));
                PlaceInTimeOrder(node);
                List<T> ordered = commands.OrderBy(c => c.KeyTime.TimeSpan).ToList();
                commands.Clear();
                commands.AddRange(ordered);
                Singleton<StoryBoardManager>.Instance.ConfigureFrameManager();
            }
        }

        /// <summary>
        /// Moves a manifest element among its parent's elements of its name to the place its offset
        /// gives it: after those at or before it, as the session's validation expects. An element
        /// already in its place stays, so that the views bound to it keep their selection.
        /// </summary>
        public static void PlaceInTimeOrder(XElement node)
        {
            XElement parent = node.Parent;
            double offset = NodeHelper.OffsetFromElement(node);
            XElement after = parent.Elements(node.Name).LastOrDefault(e => e != node && NodeHelper.OffsetFromElement(e) <= offset);
            if (after == node.ElementsBeforeSelf(node.Name).LastOrDefault())
            {
                return;
            }
            node.Remove();
            if (after != null)
            {
                after.AddAfterSelf(node);
            }
            else
            {
                parent.AddFirst(node);
            }
        }

        /// <summary>
        /// After items were added or removed: playback and, in authoring mode, the timeline are
        /// scheduled anew from the managers' commands.
        /// </summary>
        public static void Reschedule()
        {
            Singleton<StoryBoardManager>.Instance.ConfigureFrameManager();
            if (Singleton<AuthoringManager>.Instance.IsAuthoring)
            {
                Singleton<TimelineManager>.Instance.LoadElements();
            }
        }
    }
}
