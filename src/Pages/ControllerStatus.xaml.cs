/*
 * Shows the live state of one controller, picked by index, and lets the user choose its profile. A
 * 100 ms dispatcher timer polls the device through Global, smooths the motion sensor readings into
 * sliders, shows the latency as a label and a bar graph, and shows the Bluetooth disconnect button
 * only for Bluetooth connections. The profile combo box lists the XML files in the Profiles folder
 * under the app data path after two fixed entries and a separator. A file system watcher rebuilds
 * that list when files are created, deleted or renamed. Choosing an entry stores, saves and
 * reloads the profile through Global, and the buttons create a profile or open the selected one
 * for editing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Threading;
using DS4Library;
using DS4Control;
using System.Management;
using System.Collections;
using Path = System.IO.Path;

namespace InputMapper.Pages
{
    /// <summary>
    /// Interaction logic for ControllerStatus.xaml
    /// </summary>
    public partial class ControllerStatus : Page
    {
  
        /// <summary>
        /// Index passed to Global.getDeviceRef and Global.profilePath; the constructor replaces the
        /// -1.
        /// </summary>
        int ControllerID = -1;
        String DirPath;
        /// <summary>
        /// Set by the timer on each tick that finds a live device; BTDisconnect_Click calls into
        /// it, and that button is visible only after such a tick.
        /// </summary>
        DS4Device Device;
        /// <summary>
        /// Both buffers are filled in place by getExposedState on every tick.
        /// </summary>
        DS4StateExposed ExposedState = new DS4StateExposed();
        DS4State CurrentState = new DS4State();
        private DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
       
        public ControllerStatus(int controllerID)
        {
            InitializeComponent();
            this.ControllerID = controllerID;
            // The trailing separator makes DirPath a folder path for the watcher and for the file
            // listing.
            DirPath = Path.Combine(Global.appdatapath, "Profiles\\");
            if (!Directory.Exists(DirPath))
                Directory.CreateDirectory(DirPath);
            // The list is filled once here, before the watcher exists, so it does not start empty.
            UpdateList();
            // Only top-level *.xml files trigger a refresh. Watcher events arrive on a worker
            // thread, which is why UpdateList moves itself onto the dispatcher.
            FileSystemWatcher watcher = new FileSystemWatcher(DirPath, "*.xml");
            watcher.IncludeSubdirectories = false;
            watcher.EnableRaisingEvents = true;
            watcher.Created += new FileSystemEventHandler(FSEvent);
            watcher.Deleted += new FileSystemEventHandler(FSEvent);
            watcher.Renamed += new RenamedEventHandler(FSEvent);
            // The Tick handler is attached only here; Page_Loaded just restarts the timer, so the
            // handler is never attached twice.
            StartListening();
        }

        private void StartListening()
        {
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            dispatcherTimer.Start();
        }

        private void StopListening()
        {
            dispatcherTimer.Stop();
        }

        /// <summary>
        /// The timer runs only while the page is shown: unloading stops it, so the page is not kept
        /// alive by it, and loading starts it again.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            dispatcherTimer.Start();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            StopListening();
        }

        /// <summary>
        /// Widens the slider's range rather than clipping the value, so the range only grows.
        /// Example: with Maximum 100 and value 130, Maximum becomes 130 and the slider shows 130.
        /// </summary>
        private void SetDynamicTrackBarValue(Slider trackBar, double value)
        {
            if (trackBar.Maximum < value)
            {
                trackBar.Maximum = value; //if the value exceeds Maximum, then the trackbar will throw an exception, raising the max to the value gets around that.
            }
            else if (trackBar.Minimum > value)
            {
                trackBar.Minimum = value;
            }
            trackBar.Value = value;

        }

        /// <summary>
        /// Runs every 100 ms. Once the device is missing or not alive, the timer stops, and only
        /// loading the page again starts it, so until then the page stays frozen.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (Global.getDeviceRef(ControllerID) != null)
            {
                // A non-null device that is not a DS4Device is skipped, and the timer keeps
                // running.
                if (Global.getDeviceRef(ControllerID) is DS4Device)
                {
                    if ((Global.getDeviceRef(ControllerID) as DS4Device).IsAlive())
                    {
                        Device = Global.getDeviceRef(ControllerID) as DS4Device;
                        Device.getExposedState(ExposedState, CurrentState);
                        // Visibility is written only when it differs from the wanted state.
                        if (Device.ConnectionType == ConnectionType.BT && BTDisconnect.Visibility != System.Windows.Visibility.Visible)
                            BTDisconnect.Visibility = System.Windows.Visibility.Visible;
                        else if (Device.ConnectionType != ConnectionType.BT && BTDisconnect.Visibility != System.Windows.Visibility.Collapsed)
                            BTDisconnect.Visibility = System.Windows.Visibility.Collapsed;
                        double averageLatency = (Global.getDeviceRef(ControllerID) as DS4Device).Latency;
                        LatencyLabel.Content = averageLatency + " ms";
                        // Smoothing: the shown value moves a third of the way toward each new
                        // sample. Example: slider at 30, sample 90 gives (90 + 30 * 2) / 3 = 50.
                        SetDynamicTrackBarValue(SLsixaxisGyroX, (((ExposedState.GyroX) + SLsixaxisGyroX.Value * 2) / 3));
                        SetDynamicTrackBarValue(SLsixaxisGyroY, ((ExposedState.GyroY) + SLsixaxisGyroY.Value * 2) / 3);
                        SetDynamicTrackBarValue(SLsixaxisGyroZ, ((ExposedState.GyroZ) + SLsixaxisGyroZ.Value * 2) / 3);
                        SetDynamicTrackBarValue(SLsixaxisAccelX, (ExposedState.AccelX + SLsixaxisAccelX.Value * 2) / 3);
                        SetDynamicTrackBarValue(SLsixaxisAccelY, ((ExposedState.AccelY) + SLsixaxisAccelY.Value * 2) / 3);
                        SetDynamicTrackBarValue(SLsixaxisAccelZ, ((ExposedState.AccelZ) + SLsixaxisAccelZ.Value * 2) / 3);
                        // The product of gyro X and Y is used only while gyro Z is nonzero;
                        // otherwise 0 is fed in, and the result is smoothed the same way.
                        double gyroProduct = 0;
                        if (ExposedState.GyroZ != 0)
                            gyroProduct = (ExposedState.GyroX) * (ExposedState.GyroY);
                        SetDynamicTrackBarValue(SLsixaxisGyroXb, (gyroProduct + SLsixaxisGyroXb.Value * 2) / 3);

                        UpdateLatencyGraph(Device);
                    }
                    else
                    {
                        StopListening();
                        if (BTDisconnect.Visibility != System.Windows.Visibility.Collapsed) BTDisconnect.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            else
            {
                StopListening();
                if (BTDisconnect.Visibility != System.Windows.Visibility.Collapsed) BTDisconnect.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Raises x to y by square-and-multiply over the 32 bits of y, from the most significant
        /// bit down (bit order as on a little-endian machine). Example: x = 3, y = 5 (binary 101):
        /// leading zero bits keep z at 1; bit 2 gives 3, bit 1 gives 9, bit 0 gives 81 * 3 = 243.
        /// </summary>
        private static double Pow(double x, uint y)
        {
            double z = 1;
            BitArray B = new BitArray(BitConverter.GetBytes(y));
            for (int i = (B.Count - 1); i >= 0; i--)
            {
                z *= z;
                if (B[i])
                    z *= x;
            }
            return z;
        }

        private void UpdateLatencyGraph(DS4Device Device)
        {
            // Adds one bar for each entry in the device's latency history on every call. The graph
            // is capped at 100 bars by dropping the oldest child before each add.
            for (int i = 0; i < Device.LatencyHistory.Count(); i++)
            {
                double CurrentLatency = Device.LatencyHistory[i];
                if (HistoryGraph.Children.Count > 99)
                    HistoryGraph.Children.RemoveAt(0);
                Rectangle Bar = new Rectangle();
                // 15 ms or more is red, 10 to 15 ms is yellow, and anything below is green.
                if (CurrentLatency >= 15)
                    Bar.Stroke = new SolidColorBrush(Color.FromRgb(170, 0, 0));
                else if (CurrentLatency >= 10)
                    Bar.Stroke = new SolidColorBrush(Color.FromRgb(170, 170, 0));
                else
                    Bar.Stroke = new SolidColorBrush(Color.FromRgb(0, 120, 0));
                Bar.Width = 1;
                // Five pixels per millisecond, capped at 100. Example: 8.2 ms gives 41 pixels; 25
                // ms gives 125, which is cut to 100.
                Bar.Height = ((int)Math.Round((CurrentLatency * 5)) > 100 ? 100 : (int)Math.Round((CurrentLatency * 5)));
                Bar.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                Bar.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                HistoryGraph.Children.Add(Bar);
            }
        }

        private void UpdateList()
        {
            // On the UI thread the list is rebuilt directly; from the watcher's thread the method
            // queues itself on the dispatcher and returns without waiting.
            if (ProfileSelector.Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread
            {
                if (!Directory.Exists(DirPath)) return;
                String[] Files = Directory.GetFiles(DirPath, "*.xml");
                ProfileSelector.Items.Clear();
                // These fixed texts are also matched in ProfileSelector_SelectionChanged and
                // BNEditProfile_Click, so they must be kept in step.
                ProfileSelector.Items.Add("[Default]");
                ProfileSelector.Items.Add("[Auto Sense]");
                ProfileSelector.Items.Add(new Separator());
                foreach (String file in Files)
                {
                    ProfileSelector.Items.Add(Path.GetFileNameWithoutExtension(file));
                }
                // Selects this controller's current profile by bare file name. The handler then
                // returns early because the name matches, so a refresh does not save again.
                ProfileSelector.SelectedItem = Path.GetFileNameWithoutExtension(Global.profilePath[ControllerID]);
            }
            else
            {
                ProfileSelector.Dispatcher.BeginInvoke((Action)delegate()
                {
                    UpdateList();
                });
            }
        }

        private void FSEvent(object sender, FileSystemEventArgs e)
        {
            UpdateList();
        }

        private void FSEvent(object sender, RenamedEventArgs e)
        {
            UpdateList();
        }

        private void SetProfile(object sender, EventArgs e)
        {
            // Assumes the sender is a ListBoxItem whose content is the profile name.
            String file = (sender as ListBoxItem).Content.ToString();
            this.NavigationService.Navigate(new Profile(file));
        }

        private void ProfileSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if( e.AddedItems.Count < 1)
            {
                // An empty AddedItems arrives when Items.Clear in UpdateList drops the selection.
                e.Handled = true;
                return;
            }
            else if (e.AddedItems[0] is Separator || e.AddedItems[0].ToString() == "────────────────────────────")
            {
                (sender as ComboBox).SelectedItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
                // The selection has just been put back to the previous item, or cleared if there
                // was none, so a separator never stays chosen.
                e.Handled = true;
                return;
            }
            else if(e.AddedItems[0].ToString() == Path.GetFileNameWithoutExtension(Global.profilePath[ControllerID]))
            {
                // Reselecting the active profile changes nothing.
                e.Handled = true;
                return;
            }

            // The profile is set on both Global entries first, then saved and loaded, and only
            // then are listeners told that the status changed.
            Global.setActiveProfile(ControllerID, e.AddedItems[0].ToString());    
            Global.setAProfile(ControllerID, e.AddedItems[0].ToString());
            Global.Save();
            Global.LoadProfile(ControllerID);
            Global.ControllerStatusChanged(this);
        }

        private void BTDisconnect_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the device seen by the last live timer tick.
            Device.DisconnectBT();
        }

        private void BNNewProfile_Click(object sender, RoutedEventArgs e)
        {
            DS4Control.Profile newProfile = new DS4Control.Profile();
            // The bare name, without folder or extension, is what the profile is saved, selected
            // and opened under.
            String filename = Path.GetFileNameWithoutExtension(FileHandeling.GetDuplicationFilename(Path.Combine(DirPath, "New Profile.xml")));
            newProfile.SaveProfileToXML(filename);
            Global.setActiveProfile(ControllerID, filename);
            Global.setAProfile(ControllerID, filename);
            Global.Save();
            Global.ProfileUpdate(this, filename);
            MainWindow window = (MainWindow)System.Windows.Application.Current.MainWindow;
            window.MainFrame.Navigate(new Profile(filename));
        }
        private void BNEditProfile_Click(object sender, RoutedEventArgs e)
        {
            // The two fixed entries and separator text are not files, so Edit does nothing for
            // them.
            if(ProfileSelector.SelectedItem.ToString() != "[Auto Sense]" && ProfileSelector.SelectedItem.ToString() != "[Default]" && ProfileSelector.SelectedItem.ToString() != "────────────────────────────")
            {
                MainWindow window = (MainWindow)System.Windows.Application.Current.MainWindow;
                window.MainFrame.Navigate(new Profile(ProfileSelector.SelectedItem.ToString()));
            }
        }
    }
}
