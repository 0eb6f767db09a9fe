using System.Collections.Generic;
using System.Linq;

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
            IEnumerable<T> filteredCommands = commands.Where((cmd) => { return cmd.KeyTime.TimeSpan.TotalSeconds <= offset; });
            T lastCommand = filteredCommands.LastOrDefault();
            return lastCommand;
        }
    }
}
