/*
 * Regex whose pattern is a shell-style wildcard, converted once at construction.
 */
using System.Text.RegularExpressions;
using System;

namespace TT
{
    public class Wildcard :Regex
    {
        public Wildcard(string pattern) : base(WildcardToRegex(pattern)) { }
        public Wildcard(string pattern, RegexOptions options) : base(WildcardToRegex(pattern), options) { }
        /// <summary>
        /// "a*.t?t" escapes to a\*\.t\?t, then becomes a.*\.t.t; no anchors are added.
        /// </summary>
        public static string WildcardToRegex(string pattern) { return Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", "."); }
    }
}
