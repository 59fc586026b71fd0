/*
 * Shows the profile XML files from the app-data Profiles folder in a list box and lets the user
 * create, delete, duplicate and open them. A FileSystemWatcher started in the constructor calls
 * UpdateList on create, delete and rename, so the button handlers only change files and the list
 * rebuilds itself. Watcher events arrive off the UI thread and are routed through the list's
 * dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.IO;
using System.Diagnostics;
using System.Windows.Media.Animation;
using DS4Control;

namespace InputMapper.Pages
{
    /// <summary>
    /// Interaction logic for Profiles.xaml
    /// </summary>
    public partial class Profiles : Page
    {
        /// <summary>
        /// Folder path ending in a separator; the handlers join it with a profile name and ".xml".
        /// </summary>
        private string DirPath;

        public Profiles()
        {
            InitializeComponent();

            // Must be set before UpdateList, which returns early while the folder is missing;
            // StartListener then creates it.
            DirPath = System.IO.Path.Combine(Global.appdatapath, "Profiles\\");
            UpdateList();
            StartListener();
        }

        private void StartListener()
        {
            // FileSystemWatcher rejects a directory that does not exist, so the folder is created
            // first.
            if (!Directory.Exists(DirPath)) Directory.CreateDirectory(DirPath);
            FileSystemWatcher Watcher = new FileSystemWatcher(DirPath, "*.xml");
            Watcher.IncludeSubdirectories = false;
            Watcher.EnableRaisingEvents = true;

            Watcher.Created += FSEvent;
            Watcher.Deleted += FSEvent;
            Watcher.Renamed += FSEvent;
        }

        private void FSEvent(object sender, FileSystemEventArgs e)
        {
            UpdateList();
        }

        /// <summary>
        /// Renamed binds to this overload because its parameter matches RenamedEventHandler;
        /// Created and Deleted bind to the other.
        /// </summary>
        private void FSEvent(object sender, RenamedEventArgs e)
        {
            UpdateList();
        }

        private void UpdateList()
        {
            // Watcher callbacks run on a worker thread, where touching Items would throw, so those
            // calls re-queue themselves onto the UI thread.
            if (ProfileList.Dispatcher.CheckAccess())
            {
                if (!Directory.Exists(DirPath)) return;
                String[] Files = Directory.GetFiles(DirPath, "*.xml");

                // The list is fully rebuilt, so the current selection is lost.
                ProfileList.Items.Clear();

                foreach (String FilePath in Files)
                {
                    ListBoxItem item = new ListBoxItem();
                    // Items hold only the bare name; the handlers rebuild the full path from
                    // DirPath, the name and ".xml".
                    item.Content = System.IO.Path.GetFileNameWithoutExtension(FilePath);
                    item.MouseDoubleClick += ProfileList_MouseDoubleClick;
                    ProfileList.Items.Add(item);
                }
            }
            else
            {
                ProfileList.Dispatcher.BeginInvoke(new Action(() => UpdateList()));
            }
        }

        private void ProfileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string selected = (sender as ListBoxItem).Content.ToString();
            this.NavigationService.Navigate(new Pages.Profile(selected));
        }

        private void BNNewProfile_Click(object sender, RoutedEventArgs e)
        {
            DS4Control.Profile newProfile = new DS4Control.Profile();
            string profile = System.IO.Path.GetFileNameWithoutExtension(FileHandeling.GetDuplicationFilename(System.IO.Path.Combine(DirPath, "New Profile.xml")));
            newProfile.SaveProfileToXML(profile);
            this.NavigationService.Navigate(new Pages.Profile(profile));
        }

        private void BNDeleteProfile_Click(object sender, RoutedEventArgs e)
        {
            if (ProfileList.SelectedItems.Count < 1) return;

            // File changes made here refresh the list only through BeginInvoke, which runs after
            // this handler returns, so SelectedItems stays intact during the loop.
            foreach (var item in ProfileList.SelectedItems)
            {
                string selected = (item as ListBoxItem).Content.ToString();

                if (File.Exists(System.IO.Path.Combine(DirPath, selected + ".xml")))
                {
                    File.Delete(System.IO.Path.Combine(DirPath, selected + ".xml"));
                    Trace.WriteLine(System.IO.Path.Combine(DirPath, selected + ".xml") + " deleted.");
                }
            }
        }

        private void BNDuplicateProfile_Click(object sender, RoutedEventArgs e)
        {
            if (ProfileList.SelectedItems.Count < 1) return;

            foreach (var item in ProfileList.SelectedItems)
            {
                string selected = (item as ListBoxItem).Content.ToString();

                // Skips entries whose file has vanished since the last refresh.
                if (File.Exists(System.IO.Path.Combine(DirPath, selected + ".xml")))
                {
                    File.Copy(System.IO.Path.Combine(DirPath, selected + ".xml"), FileHandeling.GetDuplicationFilename(System.IO.Path.Combine(DirPath, selected + ".xml")));
                }
            }
        }

        private void BNEditProfile_Click(object sender, RoutedEventArgs e)
        {
            if (ProfileList.SelectedItems.Count < 1) return;
            // SelectedItem is the first selected entry, so only one profile opens even when
            // several are selected.
            string selected = (ProfileList.SelectedItem as ListBoxItem).Content.ToString();

            this.NavigationService.Navigate(new Pages.Profile(selected));
        }
    }
}
