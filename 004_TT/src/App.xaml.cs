/*
 * Sets the resource culture at startup to the one CultureHelper reports for the user, when it
 * reports one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Globalization;
using TT.Properties;



namespace TT
{
    public partial class App : Application
    {
        public App()
        {
            bool userCultureFound = false;

            string cultureName = CultureHelper.GetUserCulture(ref userCultureFound);

            // When no culture is found, Resources.Culture stays unset and lookups follow the
            // current UI culture.
            if (userCultureFound)
                TT.Properties.Resources.Culture = new CultureInfo(cultureName);
        }
    }

}
