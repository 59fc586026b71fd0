/*
 * Shows up to four controller slots, each with a connection icon, a signal image for Bluetooth
 * pads, a colored battery meter, a charge text and the loaded profile name.
 * UpdateControllerDisplay reads slots 0 to 3 from Global.getDeviceRef and redraws the matching
 * numbered controls; it runs from the constructor, on each Global.ControllerStatusChange event and
 * on Page_Loaded, and moves itself onto the UI thread when called from another one. The page holds
 * its subscription to that static event only between load and unload. Each slot's expander opens a
 * ControllerStatus page for that slot in a frame and clears the frame on collapse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Runtime;
using System.IO.Pipes;
using System.Security.Principal;
using Microsoft.Win32;
using DS4Control;
using DS4Library;
using System.Windows.Threading;

namespace InputMapper.Pages
{
    /// <summary>
    /// Interaction logic for Home.xaml
    /// </summary>
    public partial class Home : Page
    {
        /// <summary>
        /// Subscribes and then draws once at once, so the slots are filled before the page is first
        /// shown. Page_Loaded also draws, so a freshly built page is drawn twice.
        /// </summary>
        public Home()
        {
            InitializeComponent();
            // The event is static on Global, so this subscription ties the page to Global until
            // Page_Unloaded removes it.
            Global.ControllerStatusChange += UpdateControllerDisplay;
            // Direct call with the page as sender; the handler ignores sender and e except to pass
            // them on through the dispatcher.
            UpdateControllerDisplay(this, EventArgs.Empty);
        }

        /// <summary>
        /// Redraws all four slots from the current device list. For each index the steps are the
        /// same: clear the signal image, then either fill the slot from a DS4Device or DS3Device
        /// or, for an empty index, collapse it and blank its fields. A device of any other type
        /// leaves the slot visible with whatever an earlier call put in its fields. Last, the
        /// NoControllers label shows only when all four indexes are empty.
        /// </summary>
        private void UpdateControllerDisplay(object sender, EventArgs e)
        {
            // Three battery brushes are built on every call; each is a two-stop vertical gradient
            // running from the top edge (0.5, 0) to the bottom edge (0.5, 1).
            LinearGradientBrush littleLightBrushGreen = new LinearGradientBrush()
            {
                StartPoint = new System.Windows.Point(0.5, 0),
                EndPoint = new System.Windows.Point(0.5, 1)
            };

            // Offset 0 is the top stop and offset 1 the bottom stop of the green brush.
            littleLightBrushGreen.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FF37E03F"), 0));
            littleLightBrushGreen.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FF1F9524"), 1));

            // Yellow brush, used for a battery level from 11 to 30.
            LinearGradientBrush littleLightBrushYellow = new LinearGradientBrush()
            {
                StartPoint = new System.Windows.Point(0.5, 0),
                EndPoint = new System.Windows.Point(0.5, 1)
            };

            littleLightBrushYellow.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFFFFF58"), 0));
            littleLightBrushYellow.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFAAB200"), 1));

            // Red brush, used for a battery level of 10 or less.
            LinearGradientBrush littleLightBrushRed = new LinearGradientBrush()
            {
                StartPoint = new System.Windows.Point(0.5, 0),
                EndPoint = new System.Windows.Point(0.5, 1)
            };

            littleLightBrushRed.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFFF4C4C"), 0));
            littleLightBrushRed.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FF830000"), 1));

            // CheckAccess is true only on the thread that owns the page's controls. If the event
            // is raised on any other thread, the else branch at the end re-runs this method
            // through Dispatcher.Invoke, which waits until the UI thread has finished the redraw.
            if (ControllerStack.Dispatcher.CheckAccess())
            {
                // Cleared before the slot is examined, so a pad that switched from Bluetooth to a
                // wired link, or a slot that emptied, does not keep an old signal image.
                SignalStrength1.Source = null;
                // A null reference means no controller sits in slot index 0; the same index picks
                // the profile from Global.LoadedProfile below.
                if (Global.getDeviceRef(0) != null)
                {
                    // Made visible first; the unknown-connection branch below may collapse it
                    // again.
                    Controller1.Visibility = System.Windows.Visibility.Visible;

                    // The DS4 path chooses the icon by connection type; the DS3 path below always
                    // uses the DS3 USB icon and never sets a signal image.
                    if (Global.getDeviceRef(0) is DS4Device)
                    {
                        if ((Global.getDeviceRef(0) as DS4Device).ConnectionType == ConnectionType.BT)
                        {
                            Icon1.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/wireless-icon-64.png"));
                            // The signal image is picked by file name from the Signal value. A
                            // Signal of 3 loads Icons/SignalStrength/3.png, so an image must exist
                            // for every value Signal can take. This image is only set on a BT
                            // connection; above, every update clears it first.
                            SignalStrength1.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/SignalStrength/" + (Global.getDeviceRef(0) as DS4Device).Signal + ".png"));
                        }
                        else if ((Global.getDeviceRef(0) as DS4Device).ConnectionType == ConnectionType.SONYWA || (Global.getDeviceRef(0) as DS4Device).ConnectionType == ConnectionType.USB)
                            Icon1.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/usb-icon-64.png"));
                        else
                        {
                            // A connection type other than BT, SONYWA or USB gets the gray icon and the
                            // slot is collapsed. The battery, charge and profile fields below are
                            // still filled in for it.
                            Icon1.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/DS4_C_Gray-icon-64.png"));
                            Controller1.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        // Battery is used directly as the meter value, so the meter's range must
                        // match the scale Battery reports on.
                        BatteryMeter1.Value = (Global.getDeviceRef(0) as DS4Device).Battery;
                        // Thresholds are strict: 31 and above is green, 11 to 30 yellow, 10 and
                        // below red. For example 30 gives yellow and 10 gives red.
                        BatteryMeter1.Foreground = (Global.getDeviceRef(0) as DS4Device).Battery > 30 ? littleLightBrushGreen : (Global.getDeviceRef(0) as DS4Device).Battery > 10 ? littleLightBrushYellow : littleLightBrushRed;
                        // Three cases: charging at 100 or more reads "Fully Charged", charging at
                        // 55 reads "55% Charged", and not charging at 55 reads "55% Remaining". A
                        // full pad that is not charging reads "100% Remaining".
                        ChargeStatus1.Content = (Global.getDeviceRef(0) as DS4Device).Charging ? (Global.getDeviceRef(0) as DS4Device).Battery >= 100 ? "Fully Charged" : (Global.getDeviceRef(0) as DS4Device).Battery + "% Charged" : (Global.getDeviceRef(0) as DS4Device).Battery + "% Remaining";
                        // The profile is read by the same index as the device, so
                        // Global.LoadedProfile must have an entry for every occupied slot.
                        ProfileName1.Content = Global.LoadedProfile[0].Name;
                    }
                    else if (Global.getDeviceRef(0) is DS3Device)
                    {
                        // DS3 pads get a fixed icon whatever their link, and the slot stays
                        // visible; there is no signal image for them, so the one cleared above
                        // stays empty.
                        Icon1.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/DS3-USB-64.png"));
                        BatteryMeter1.Value = (Global.getDeviceRef(0) as DS3Device).Battery;
                        BatteryMeter1.Foreground = (Global.getDeviceRef(0) as DS3Device).Battery > 30 ? littleLightBrushGreen : (Global.getDeviceRef(0) as DS3Device).Battery > 10 ? littleLightBrushYellow : littleLightBrushRed;
                        // Same text rules as the DS4 branch: "Fully Charged" only when charging at
                        // 100 or more.
                        ChargeStatus1.Content = (Global.getDeviceRef(0) as DS3Device).Charging ? (Global.getDeviceRef(0) as DS3Device).Battery >= 100 ? "Fully Charged" : (Global.getDeviceRef(0) as DS3Device).Battery + "% Charged" : (Global.getDeviceRef(0) as DS3Device).Battery + "% Remaining";
                        ProfileName1.Content = Global.LoadedProfile[0].Name;
                    }
                }
                else
                {
                    // An empty slot is collapsed and its meter reset to 0, so a controller that
                    // was unplugged shows no leftover battery or profile.
                    Controller1.Visibility = System.Windows.Visibility.Collapsed;
                    Icon1.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/DS4_C_Gray-icon-64.png"));
                    BatteryMeter1.Value = 0;
                    ChargeStatus1.Content = string.Empty;
                    ProfileName1.Content = string.Empty;
                }

                // Slot index 1 repeats the slot 0 steps against the controls numbered 2.
                SignalStrength2.Source = null;
                if (Global.getDeviceRef(1) != null)
                {
                    Controller2.Visibility = System.Windows.Visibility.Visible;

                    if (Global.getDeviceRef(1) is DS4Device)
                    {
                        if ((Global.getDeviceRef(1) as DS4Device).ConnectionType == ConnectionType.BT)
                        {
                            Icon2.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/wireless-icon-64.png"));
                            // The file name comes from the Signal value of device 1, so the image
                            // set must cover every value Signal can hold.
                            SignalStrength2.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/SignalStrength/" + (Global.getDeviceRef(1) as DS4Device).Signal + ".png"));
                        }
                        else if ((Global.getDeviceRef(1) as DS4Device).ConnectionType == ConnectionType.SONYWA || (Global.getDeviceRef(1) as DS4Device).ConnectionType == ConnectionType.USB)
                            Icon2.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/usb-icon-64.png"));
                        else
                        {
                            Icon2.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/DS4_C_Gray-icon-64.png"));
                            // Collapses the slot even though its battery, charge and profile
                            // fields are still written just below.
                            Controller2.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        BatteryMeter2.Value = (Global.getDeviceRef(1) as DS4Device).Battery;
                        BatteryMeter2.Foreground = (Global.getDeviceRef(1) as DS4Device).Battery > 30 ? littleLightBrushGreen : (Global.getDeviceRef(1) as DS4Device).Battery > 10 ? littleLightBrushYellow : littleLightBrushRed;
                        ChargeStatus2.Content = (Global.getDeviceRef(1) as DS4Device).Charging ? (Global.getDeviceRef(1) as DS4Device).Battery >= 100 ? "Fully Charged" : (Global.getDeviceRef(1) as DS4Device).Battery + "% Charged" : (Global.getDeviceRef(1) as DS4Device).Battery + "% Remaining";
                        // Profile entry 1 belongs to device index 1.
                        ProfileName2.Content = Global.LoadedProfile[1].Name;
                    }
                    else if (Global.getDeviceRef(1) is DS3Device)
                    {
                        Icon2.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/DS3-USB-64.png"));
                        BatteryMeter2.Value = (Global.getDeviceRef(1) as DS3Device).Battery;
                        BatteryMeter2.Foreground = (Global.getDeviceRef(1) as DS3Device).Battery > 30 ? littleLightBrushGreen : (Global.getDeviceRef(1) as DS3Device).Battery > 10 ? littleLightBrushYellow : littleLightBrushRed;
                        // Charge text for a DS3 in slot index 1, built the same way as for slot
                        // index 0.
                        ChargeStatus2.Content = (Global.getDeviceRef(1) as DS3Device).Charging ? (Global.getDeviceRef(1) as DS3Device).Battery >= 100 ? "Fully Charged" : (Global.getDeviceRef(1) as DS3Device).Battery + "% Charged" : (Global.getDeviceRef(1) as DS3Device).Battery + "% Remaining";
                        ProfileName2.Content = Global.LoadedProfile[1].Name;
                    }
                }
                else
                {
                    Controller2.Visibility = System.Windows.Visibility.Collapsed;
                    Icon2.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/DS4_C_Gray-icon-64.png"));
                    BatteryMeter2.Value = 0;
                    ChargeStatus2.Content = string.Empty;
                    ProfileName2.Content = string.Empty;
                }

                // Slot index 2 drives the controls numbered 3, in the same order as the slots
                // above.
                SignalStrength3.Source = null;
                if (Global.getDeviceRef(2) != null)
                {
                    Controller3.Visibility = System.Windows.Visibility.Visible;

                    if (Global.getDeviceRef(2) is DS4Device)
                    {
                        if ((Global.getDeviceRef(2) as DS4Device).ConnectionType == ConnectionType.BT)
                        {
                            Icon3.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/wireless-icon-64.png"));
                            SignalStrength3.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/SignalStrength/" + (Global.getDeviceRef(2) as DS4Device).Signal + ".png"));
                        }
                        else if ((Global.getDeviceRef(2) as DS4Device).ConnectionType == ConnectionType.SONYWA || (Global.getDeviceRef(2) as DS4Device).ConnectionType == ConnectionType.USB)
                            Icon3.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/usb-icon-64.png"));
                        else
                        {
                            Icon3.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/DS4_C_Gray-icon-64.png"));
                            Controller3.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        BatteryMeter3.Value = (Global.getDeviceRef(2) as DS4Device).Battery;
                        BatteryMeter3.Foreground = (Global.getDeviceRef(2) as DS4Device).Battery > 30 ? littleLightBrushGreen : (Global.getDeviceRef(2) as DS4Device).Battery > 10 ? littleLightBrushYellow : littleLightBrushRed;
                        ChargeStatus3.Content = (Global.getDeviceRef(2) as DS4Device).Charging ? (Global.getDeviceRef(2) as DS4Device).Battery >= 100 ? "Fully Charged" : (Global.getDeviceRef(2) as DS4Device).Battery + "% Charged" : (Global.getDeviceRef(2) as DS4Device).Battery + "% Remaining";
                        ProfileName3.Content = Global.LoadedProfile[2].Name;
                    }
                    else if (Global.getDeviceRef(2) is DS3Device)
                    {
                        Icon3.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/DS3-USB-64.png"));
                        BatteryMeter3.Value = (Global.getDeviceRef(2) as DS3Device).Battery;
                        BatteryMeter3.Foreground = (Global.getDeviceRef(2) as DS3Device).Battery > 30 ? littleLightBrushGreen : (Global.getDeviceRef(2) as DS3Device).Battery > 10 ? littleLightBrushYellow : littleLightBrushRed;
                        ChargeStatus3.Content = (Global.getDeviceRef(2) as DS3Device).Charging ? (Global.getDeviceRef(2) as DS3Device).Battery >= 100 ? "Fully Charged" : (Global.getDeviceRef(2) as DS3Device).Battery + "% Charged" : (Global.getDeviceRef(2) as DS3Device).Battery + "% Remaining";
                        ProfileName3.Content = Global.LoadedProfile[2].Name;
                    }
                }
                else
                {
                    Controller3.Visibility = System.Windows.Visibility.Collapsed;
                    Icon3.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/DS4_C_Gray-icon-64.png"));
                    BatteryMeter3.Value = 0;
                    ChargeStatus3.Content = string.Empty;
                    ProfileName3.Content = string.Empty;
                }

                // Slot index 3 drives the controls numbered 4; it is the last slot the page shows,
                // so a device at a higher index never appears here.
                SignalStrength4.Source = null;
                if (Global.getDeviceRef(3) != null)
                {
                    Controller4.Visibility = System.Windows.Visibility.Visible;

                    if (Global.getDeviceRef(3) is DS4Device)
                    {
                        if ((Global.getDeviceRef(3) as DS4Device).ConnectionType == ConnectionType.BT)
                        {
                            Icon4.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/wireless-icon-64.png"));
                            SignalStrength4.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/SignalStrength/" + (Global.getDeviceRef(3) as DS4Device).Signal + ".png"));
                        }
                        else if ((Global.getDeviceRef(3) as DS4Device).ConnectionType == ConnectionType.SONYWA || (Global.getDeviceRef(3) as DS4Device).ConnectionType == ConnectionType.USB)
                            Icon4.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/usb-icon-64.png"));
                        else
                        {
                            Icon4.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/DS4_C_Gray-icon-64.png"));
                            Controller4.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        BatteryMeter4.Value = (Global.getDeviceRef(3) as DS4Device).Battery;
                        BatteryMeter4.Foreground = (Global.getDeviceRef(3) as DS4Device).Battery > 30 ? littleLightBrushGreen : (Global.getDeviceRef(3) as DS4Device).Battery > 10 ? littleLightBrushYellow : littleLightBrushRed;
                        ChargeStatus4.Content = (Global.getDeviceRef(3) as DS4Device).Charging ? (Global.getDeviceRef(3) as DS4Device).Battery >= 100 ? "Fully Charged" : (Global.getDeviceRef(3) as DS4Device).Battery + "% Charged" : (Global.getDeviceRef(3) as DS4Device).Battery + "% Remaining";
                        ProfileName4.Content = Global.LoadedProfile[3].Name;
                    }
                    else if (Global.getDeviceRef(3) is DS3Device)
                    {
                        Icon4.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/DS3-USB-64.png"));
                        BatteryMeter4.Value = (Global.getDeviceRef(3) as DS3Device).Battery;
                        BatteryMeter4.Foreground = (Global.getDeviceRef(3) as DS3Device).Battery > 30 ? littleLightBrushGreen : (Global.getDeviceRef(3) as DS3Device).Battery > 10 ? littleLightBrushYellow : littleLightBrushRed;
                        ChargeStatus4.Content = (Global.getDeviceRef(3) as DS3Device).Charging ? (Global.getDeviceRef(3) as DS3Device).Battery >= 100 ? "Fully Charged" : (Global.getDeviceRef(3) as DS3Device).Battery + "% Charged" : (Global.getDeviceRef(3) as DS3Device).Battery + "% Remaining";
                        ProfileName4.Content = Global.LoadedProfile[3].Name;
                    }
                }
                else
                {
                    // Same reset as the other empty slots; the collapse is done last here, but all
                    // writes finish within this one call on the UI thread.
                    Icon4.Source = new BitmapImage(new Uri("pack://application:,,,/ControllerStates/DS4_C_Gray-icon-64.png"));
                    BatteryMeter4.Value = 0;
                    ChargeStatus4.Content = string.Empty;
                    ProfileName4.Content = string.Empty;
                    Controller4.Visibility = System.Windows.Visibility.Collapsed;
                }

                // All four indexes are read again here, so the label reflects the device list at
                // this point of the call rather than at its start.
                if (Global.getDeviceRef(0) == null && Global.getDeviceRef(1) == null && Global.getDeviceRef(2) == null && Global.getDeviceRef(3) == null)
                    NoControllers.Visibility = System.Windows.Visibility.Visible;
                else
                    NoControllers.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
                ControllerStack.Dispatcher.Invoke(() => { UpdateControllerDisplay(sender, e); });
        }

        /// <summary>
        /// Unloading the page drops the subscription made in the constructor, so a page that is no
        /// longer shown is not kept alive and updated.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.ControllerStatusChange -= UpdateControllerDisplay;
        }

        /// <summary>
        /// The sender must be an Expander named Controller1 to Controller4; its number picks the
        /// frame and the slot index, one lower, passed to ControllerStatus. Each expand builds a
        /// new ControllerStatus page.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Controller1 maps to slot index 0, matching getDeviceRef(0) used in the redraw.
            if ((sender as Expander).Name == "Controller1")
                DetailsFrame1.Navigate(new ControllerStatus(0));
            if ((sender as Expander).Name == "Controller2")
                DetailsFrame2.Navigate(new ControllerStatus(1));
            if ((sender as Expander).Name == "Controller3")
                DetailsFrame3.Navigate(new ControllerStatus(2));
            if ((sender as Expander).Name == "Controller4")
                DetailsFrame4.Navigate(new ControllerStatus(3));
        }

        /// <summary>
        /// Navigating to a null Uri empties the frame, so the details page built on expand is no
        /// longer shown.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            // Names are matched the same way as in Expander_Expanded, so each collapse clears the
            // frame its expand filled.
            if ((sender as Expander).Name == "Controller1")
                DetailsFrame1.Navigate((Uri)null);
            if ((sender as Expander).Name == "Controller2")
                DetailsFrame2.Navigate((Uri)null);
            if ((sender as Expander).Name == "Controller3")
                DetailsFrame3.Navigate((Uri)null);
            if ((sender as Expander).Name == "Controller4")
                DetailsFrame4.Navigate((Uri)null);
        }

        /// <summary>
        /// The first draw happens in the constructor. Loading the page again after an unload takes
        /// the subscription back, once, and draws the changes it missed.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing a handler that is not attached does nothing, so this removal followed by
            // the add leaves exactly one subscription whether or not the constructor's one is
            // still in place.
            Global.ControllerStatusChange -= UpdateControllerDisplay;
            Global.ControllerStatusChange += UpdateControllerDisplay;
            // Catches up on any status changes raised while the page was unloaded and not
            // subscribed.
            UpdateControllerDisplay(this, EventArgs.Empty);
        }
    }
}
