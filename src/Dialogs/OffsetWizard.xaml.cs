/*
 * Measures how far a controller stick's readings are rotated from the intended directions and
 * reports the average as an offset in degrees. A button click runs the test, which reads the first
 * device, shows eight prompt pages in turn, waits for the chosen stick to be pushed near its edge,
 * records that angle, then waits for the stick to return near center before the next prompt. Each
 * recorded angle is compared with its expected direction, and the mean of the signed differences
 * is stored in OffsetAmount and shown on the final page.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DS4Control;
using DS4Library;

namespace InputMapper.Dialogs
{
    /// <summary>
    /// Interaction logic for OffsetWizard.xaml
    /// </summary>
    public partial class OffsetWizard : Window
    {
        /// <summary>
        /// Compared only against "left" and "right" to pick which axes are read.
        /// </summary>
        private string stick;
        /// <summary>
        /// Average signed angle difference in degrees, set when the test completes.
        /// </summary>
        public double OffsetAmount;

        public OffsetWizard(string Stick)
        {
            stick = Stick;
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RunTest();
        }

        /// <summary>
        /// Wraps actual minus expected into the range above −180 up to 180; e.g. expected 0 and
        /// actual 350 gives absValue 350, and since actual is larger the result is 350 − 360 = −10.
        /// </summary>
        private static double GetAngleDifference(double expected, double actual)
        {
            var difference = actual - expected;
            var absValue = Math.Abs(difference);
            if (absValue <= 180)
                return absValue == 180 ? absValue : difference;

            return actual > expected ? absValue - 360 : 360 - absValue;
        }

        private void RunTest()
        {
            DS4Device device = (DS4Device)Global.getDeviceRef(0);
            
            if (device == null)
                return;

            // Expected angles for the eight prompts in order; actual starts with the same values
            // and each entry is overwritten by its measurement.
            double[] expected = { 270, 90, 180, 0, 270, 90, 180, 0 };
            double[] actual = { 270, 90, 180, 0, 270, 90, 180, 0 };
            for (int i = 1; i <= 8; i++)
            {
                Console.WriteLine(i);
                TCPages.SelectedIndex = i;
                
                int X = 0;
                int Y = 0;
                if (stick == "left")
                {
                    // Subtracting 128 treats a raw reading of 128 as the stick's center.
                    X = device.getCurrentState().oLX - 128;
                    Y = device.getCurrentState().oLY - 128;
                }
                if (stick == "right")
                {
                    X = device.getCurrentState().oRX - 128;
                    Y = device.getCurrentState().oRY - 128;
                }

                this.Refresh();

                // Polls every millisecond on the calling thread, refreshing the window, until the
                // distance from center reaches 120.
                while (Math.Sqrt(Math.Pow(Math.Abs(X), 2) + Math.Pow(Math.Abs(Y), 2)) < 120)
                {
                    if (stick == "left")
                    {
                        X = device.getCurrentState().oLX - 128;
                        Y = device.getCurrentState().oLY - 128;
                    }
                    if (stick == "right")
                    {
                        X = device.getCurrentState().oRX - 128;
                        Y = device.getCurrentState().oRY - 128;
                    }
                    Thread.Sleep(1);
                    this.Refresh();
                }

                // Converts Atan2 to degrees and adds 360 to negatives so angles lie in 0 to 360;
                // e.g. X 0, Y −127 gives −90, stored as 270.
                actual[i - 1] = Math.Atan2(Y, X) * (180 / Math.PI) < 0 ? 360 + (Math.Atan2(Y, X) * (180 / Math.PI)) : Math.Atan2(Y, X) * (180 / Math.PI);
                // Waits on the second-to-last page until the stick is back within 10 of center, so
                // one push is not counted for two prompts.
                TCPages.SelectedIndex = TCPages.Items.Count - 2;
                this.Refresh();
                while (Math.Sqrt(Math.Pow(Math.Abs(X), 2) + Math.Pow(Math.Abs(Y), 2)) > 10)
                {
                    if (stick == "left")
                    {
                        X = device.getCurrentState().oLX - 128;
                        Y = device.getCurrentState().oLY - 128;
                    }
                    if (stick == "right")
                    {
                        X = device.getCurrentState().oRX - 128;
                        Y = device.getCurrentState().oRY - 128;
                    }
                    Thread.Sleep(1);
                    this.Refresh();
                }
                // Alpha 0 makes this background fully transparent.
                TCPages.Background = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));

            }

            // Averaging signed differences lets errors in opposite directions cancel.
            double[] angledifs = { GetAngleDifference(expected[0], actual[0]), GetAngleDifference(expected[1], actual[1]), GetAngleDifference(expected[2], actual[2]), GetAngleDifference(expected[3], actual[3]), GetAngleDifference(expected[4], actual[4]), GetAngleDifference(expected[5], actual[5]), GetAngleDifference(expected[6], actual[6]), GetAngleDifference(expected[7], actual[7]) };
            OffsetAmount = angledifs.Average();
            TEFinish.Text = "You have completed the offset wizard. Your offset based on your control input is " + Math.Round(OffsetAmount, 2) + " degrees.";
            // The last page holds the result text.
            TCPages.SelectedIndex = TCPages.Items.Count - 1;
        }
    }
}
