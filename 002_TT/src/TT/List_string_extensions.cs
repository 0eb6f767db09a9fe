/*
 * contains is a case-insensitive membership test for List<string> that stops at the first equal
 * item; an empty list gives false.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
namespace TT
{
    public static class  List_string_extensions
    {
        public static bool contains(this List<string> list, string dataSource)
        {
            foreach (var item in list)
            {
                if (string.Compare(item, dataSource, true ) == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
