/*
 * Lists the name of each .xml file in the Profiles folder and preselects the profile that was
 * passed in. The chosen name is returned in SelectedProfile only when OK is pressed.
 */
using System.IO;
using System.Windows;
using DS4Control;

namespace InputMapper.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectProfile.xaml: one of the profiles in the Profiles folder.
    /// </summary>
    public partial class SelectProfile : Window
    {
        public string SelectedProfile;

        public SelectProfile(string profile)
        {
            InitializeComponent();
            // If the dialog is cancelled, SelectedProfile keeps the name that was passed in.
            SelectedProfile = profile;
            string dirPath = Path.Combine(Global.appdatapath, "Profiles");
            // A missing Profiles folder leaves the list empty.
            if (Directory.Exists(dirPath))
            {
                foreach (string file in Directory.GetFiles(dirPath, "*.xml"))
                    ProfileList.Items.Add(Path.GetFileNameWithoutExtension(file));
            }
            // If the passed name is not in the list, nothing is selected, and OK does nothing
            // until the user picks an entry.
            ProfileList.SelectedItem = profile;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Nothing selected keeps the dialog open.
            if (ProfileList.SelectedItem == null)
                return;
            SelectedProfile = ProfileList.SelectedItem.ToString();
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
