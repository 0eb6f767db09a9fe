/*
 * Returns the culture name selected in the user profile and sets found to true when it matches a
 * known culture with a non-empty name; found is never set to false, so callers must initialise it.
 */
using System.Globalization;

namespace TT
{
    public class CultureHelper
    {
        public static string GetUserCulture(ref bool found)
        {
            string userCulture = Singleton<UserProfileManager>.Instance.Profile.SelectedCulture;
            foreach (CultureInfo tempCultureInfo in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                if (tempCultureInfo.Name == userCulture && tempCultureInfo.Name != "") { found = true; break; }
            }
            return userCulture;
        }
    }
}
