/*
 * Settings page that copies stored options from Global into its controls when built, then writes
 * each change back from the control handlers, most of which follow with Global.Save. The
 * constructor must set DirPath before LoadSettings, because the default-profile list is built from
 * the XML files found in that folder. Two options live in the registry: start-with-Windows goes
 * through Global, while shell replacement reads and writes the Winlogon Shell value directly. If
 * that registry write fails, the page offers to restart the program elevated.
 */
using DS4Control;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace InputMapper.Pages
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Page
    {
        /// <summary>
        /// Profiles folder under Global.appdatapath, ending in a backslash; LoadProfileSelector
        /// reads it.
        /// </summary>
        private string DirPath;

        /// <summary>
        /// True only when the current Windows token is in the built-in Administrators role; under
        /// UAC a non-elevated token of an admin account reports false.
        /// </summary>
        bool IsAdministrator
        {
            get
            {
                System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
                return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// The per-user Run registry value that Global.StartWithWindows reads and writes, which the
        /// web remote sets too.
        /// </summary>
        private bool _StartWithWindows
        {
            set { Global.StartWithWindows = value; }
            get { return Global.StartWithWindows; }
        }

        /// <summary>
        /// Reads the 64-bit view of the per-user Winlogon key. It counts as on only when Shell
        /// starts with this executable's path, quoted or not, so any other shell reads as off.
        /// </summary>
        private bool UseAsShell
        {
            get
            {
                // Opens the key read-only, so reading the state never needs write access.
                using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64).OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon", false))
                {
                    // Example: Shell = "\"C:\Apps\Mapper.exe\" -shell" loses its leading quote,
                    // then starts with the assembly path "C:\Apps\Mapper.exe", so this reads as
                    // on.
                    if (key.GetValue("Shell") == null)
                        return false;
                    else return key.GetValue("Shell").ToString().TrimStart('"').StartsWith(Assembly.GetExecutingAssembly().Location);
                }
            }
            set
            {
                // Opened writable here, unlike the getter, since the value is rewritten below.
                var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64).OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon", true);
                // On writes the quoted path plus " -shell". Off writes "explorer.exe" back
                // rather than deleting the value.
                if (value)
                    try { key.SetValue("Shell", "\"" + Assembly.GetExecutingAssembly().Location + "\" -shell"); }
                    catch
                    {
                        // Reached when SetValue throws; the user is told before the program
                        // restarts itself through the elevation prompt.
                        MessageBox.Show("Unable to make registry changes, Application will relaunch as administrator, after which try again.");
                        System.Diagnostics.ProcessStartInfo proc = new System.Diagnostics.ProcessStartInfo();
                        proc.WorkingDirectory = Environment.CurrentDirectory;
                        proc.FileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
                        // GetCommandLineArgs includes the program name as its first element, so
                        // that name is passed along as the first argument too.
                        proc.Arguments = String.Join(" ", Environment.GetCommandLineArgs());
                        // The "runas" verb makes Windows show the elevation prompt for the new
                        // process.
                        proc.Verb = "runas";

                        try
                        {
                            System.Diagnostics.Process.Start(proc);
                            System.Windows.Application.Current.Shutdown();
                            // Exit(0) ends this process right away, after Shutdown has asked WPF
                            // to close.
                            Environment.Exit(0);
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }
                        catch
                        {
                            // The user refused to allow privileges elevation.
                            return;
                        }
                    }
                else
                    try { key.SetValue("Shell", "explorer.exe"); }
                    catch
                    {
                        // Same elevated relaunch as in the on branch, used when writing
                        // "explorer.exe" fails.
                        MessageBox.Show("Unable to make registry changes, Application will relaunch as administrator, after which try again.");
                        System.Diagnostics.ProcessStartInfo proc = new System.Diagnostics.ProcessStartInfo();
                        proc.WorkingDirectory = Environment.CurrentDirectory;
                        proc.FileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
                        proc.Arguments = string.Join(" ", Environment.GetCommandLineArgs());
                        proc.Verb = "runas";

                        try
                        {
                            System.Diagnostics.Process.Start(proc);
                            System.Windows.Application.Current.Shutdown();
                            Environment.Exit(0);
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }
                        catch
                        {
                            // The user refused to allow privileges elevation.
                            return;
                        }
                    }
                // Closes the key opened at the top of the setter.
                key.Close();
            }
        }

        /// <summary>
        /// Fills every control from its stored value; called once from the constructor.
        /// </summary>
        private void LoadSettings()
        {
            StartWithWindows.IsChecked = _StartWithWindows;
            StartMinimized.IsChecked = Global.getStartMinimized();
            UseExclusiveMode.IsChecked = Global.getUseExclusiveMode();
            CBDisconnectOnExit.IsChecked = Global.DisconnectControllersOnExit;
            notifyInfo.IsChecked = Global.notifyInfo;
            notifyWarning.IsChecked = Global.notifyWarning;
            notifyHExceptions.IsChecked = Global.notifyHException;
            // Taken from the registry through UseAsShell rather than from Global.
            CBShell.IsChecked = UseAsShell;
            ShellPath.Text = Global.CustomShellExec;
            ShellParams.Text = Global.CustomShellParams;
            // Runs last and may defer itself to the UI thread.
            LoadProfileSelector();
        }

        private void LoadProfileSelector()
        {
            // Touches the ComboBox only on its own dispatcher thread; from any other thread the
            // same method is queued there instead.
            if (CMDefaultProfile.Dispatcher.CheckAccess())
            {
                // If the folder does not exist, the list is left as it was.
                if (Directory.Exists(DirPath))
                {
                    // Example: A.xml and B.xml give the items "[Default]", the separator, "A" and
                    // "B".
                    string[] profiles = Directory.GetFiles(DirPath, "*.xml");

                    // Clearing first keeps repeated calls from duplicating entries.
                    CMDefaultProfile.Items.Clear();

                    // The placeholder and separator always come first; the separator cannot be
                    // chosen as a profile (see the selection handler).
                    CMDefaultProfile.Items.Add("[Default]");
                    CMDefaultProfile.Items.Add("────────────────────────────");

                    foreach (string file in profiles)
                    {
                        CMDefaultProfile.Items.Add(Path.GetFileNameWithoutExtension(file));
                    }

                    // Selecting the stored default raises SelectionChanged, but the handler sees
                    // it equals the current default and saves nothing.
                    CMDefaultProfile.SelectedItem = Global.getDefaultProfile();
                }
            }
            else CMDefaultProfile.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Runs again on the UI thread, where the CheckAccess branch is taken.
                LoadProfileSelector();
            }));
        }

        public Settings()
        {
            InitializeComponent();

            // Must come before LoadSettings, which builds the profile list from this folder.
            DirPath = System.IO.Path.Combine(Global.appdatapath, "Profiles\\");
            LoadSettings();
        }

        private void StartWithWindows_Checked(object sender, RoutedEventArgs e)
        {
            // Writes through to Global.StartWithWindows; no Save call is made here.
            _StartWithWindows = StartWithWindows.IsChecked == true;
        }

        private void StartMinimized_Checked(object sender, RoutedEventArgs e)
        {
            // Each toggle is saved at once.
            Global.setStartMinimized(StartMinimized.IsChecked == true);
            Global.Save();
        }

        private void UseExclusiveMode_Checked(object sender, RoutedEventArgs e)
        {
            Global.setUseExclusiveMode(UseExclusiveMode.IsChecked == true);
            Global.Save();
        }

        private void ShowColorSelector(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Rejects empty and separator selections and skips writes when nothing changed, so only a
        /// real new profile is stored.
        /// </summary>
        private void CMDefaultProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing was selected, for example after the separator selection was reverted to
            // null.
            if (e.AddedItems.Count == 0)
            {
                e.Handled = true;
                return;
            }

            // The separator is not a profile, so the previous item, or none, is put back. That
            // raises this handler again, with the old default or with nothing added.
            if (e.AddedItems[0].ToString() == "────────────────────────────")
            {
                ((ComboBox)sender).SelectedItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
                e.Handled = true;
                return;
            }

            // Also stops the re-raise caused by reverting from the separator, and the initial
            // load, from saving again.
            if (e.AddedItems[0].ToString() == Global.getDefaultProfile())
            {
                e.Handled = true;
                return;
            }

            // The item text, a file name without extension or "[Default]", is stored as the
            // default.
            Global.setDefaultProfile(e.AddedItems[0].ToString());
            Global.Save();
            // Reports the change to Global, passing this page as the source.
            Global.ControllerStatusChanged(this);
        }

        private void CMMenuType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assumes the combo's items are ComboBoxItem objects; their Content text is stored as
            // the menu type.
            Global.MenuType = ((ComboBoxItem)((ComboBox)sender).SelectedItem).Content.ToString();
            Global.Save();
        }

        private void CBDisconnectOnExit_Checked(object sender, RoutedEventArgs e)
        {
            Global.DisconnectControllersOnExit = CBDisconnectOnExit.IsChecked == true;
            Global.Save();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Expects Updater.exe beside the application in Global.getApplicationFolder().
            string updaterPath = Path.Combine(Global.getApplicationFolder(), "Updater.exe");

            // Starts the updater elevated with "/configure"; this page does not wait for it.
            System.Diagnostics.ProcessStartInfo procInfo =
            new System.Diagnostics.ProcessStartInfo(updaterPath, "/configure")
            { Verb = "runas" };            

            try
            {
                System.Diagnostics.Process.Start(procInfo);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // The user refused the elevation prompt, or Updater.exe is missing.
            }
        }

        private void CPDisB_SelectedColorChanged(Color obj)
        {
            // The brush is stored globally and saved, so the color outlasts this session.
            Global.BGBrush = new SolidColorBrush(obj);
            // A second brush of the same color is applied to the hosting window at once.
            Window.GetWindow(this).Background = new SolidColorBrush(obj);

            Global.Save();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Handled on Click, and the setter may restart the program elevated if the registry
            // write fails.
            UseAsShell = CBShell.IsChecked == true;
        }

        private void CMIconSet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same ComboBoxItem assumption as the menu-type handler; the text is stored as the
            // theme.
            Global.Theme = ((ComboBoxItem)((ComboBox)sender).SelectedItem).Content.ToString();
            Global.Save();
        }

        private void BrowseShell_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofdlg = new Microsoft.Win32.OpenFileDialog();
            ofdlg.DefaultExt = ".exe";
            // Limits the picker to .exe files.
            ofdlg.Filter = "Executible Files (*.exe)|*.exe";
            // ShowDialog returns null or false on cancel, which leaves the path unchanged.
            Nullable<bool> result = ofdlg.ShowDialog();
            if (result == true)
            {
                // Setting Text raises TextChanged; no Save is made here directly.
                ShellPath.Text = ofdlg.FileName;
            }
        }

        private void ShellPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Saves on every text change, one keystroke at a time.
            Global.CustomShellExec = ShellPath.Text;
            Global.Save();
        }

        private void ShellParams_TextChanged(object sender, TextChangedEventArgs e)
        {
            Global.CustomShellParams = ShellParams.Text;
            Global.Save();
        }

        private void notifyInfo_Checked(object sender, RoutedEventArgs e)
        {
            // Sets only the in-memory Global flag; no Save call follows here, as with the other
            // two notify handlers.
            Global.notifyInfo = notifyInfo.IsChecked == true;
        }

        private void notifyWarning_Checked(object sender, RoutedEventArgs e)
        {
            Global.notifyWarning = notifyWarning.IsChecked == true;
        }

        private void notifyHExceptions_Checked(object sender, RoutedEventArgs e)
        {
            Global.notifyHException = notifyHExceptions.IsChecked == true;
        }
    }
}
