/*
 * Binds the trainer preferences panel to the current user profile and fills the culture list with
 * an automatic option followed by each comma-separated culture.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using TT.Properties;

namespace TT
{
    public partial class TrainerPrefTab
    {
        private UserProfile _profile;


        public TrainerPrefTab()
        {
            InitializeComponent();
        }

        public void LoadTab()
        {
            _profile = Singleton<UserProfileManager>.Instance.Profile;
            spTrainerPreferences.DataContext = _profile;
            LoadControls();
        }

        private void LoadControls()
        {
            // load cultures
            var items = new List<string>();
            items.Add(Properties.Resources.PrefsCultureAutomatic);
            foreach (var s in BrowserHelper.AvailableCultures.Split(','))
            {
                items.Add(s);
            }

            cbCulture.ItemsSource = items;
            // If the box shows nothing after loading, it falls back to the automatic entry, which
            // is always first in the list.
            if (cbCulture.Text == "") cbCulture.Text = Properties.Resources.PrefsCultureAutomatic;
        }
    }
}
