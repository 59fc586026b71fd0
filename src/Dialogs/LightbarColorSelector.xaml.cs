/*
 * Lets the user pick an opaque lightbar colour in a modal dialog with red, green and blue sliders,
 * a brightness slider or a grid of swatches, and leaves it in SelectedColor for the caller. The
 * RGB handler rebuilds the colour, refreshes the preview and syncs the brightness slider. The
 * brightness handler rebuilds RGB from the stored hue and saturation, and the brightnessMoving
 * flag stops the two handlers from overwriting each other's state.
 */
using DS4Control;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace InputMapper.Dialogs
{
    /// <summary>
    /// Interaction logic for LightbarColorSelector.xaml
    /// </summary>
    public partial class LightbarColorSelector : Window
    {
        public System.Windows.Media.Color SelectedColor;

        // The hue and saturation of the last colour set with R, G, B or a swatch. Brightness
        // alone leaves them, so a colour dimmed to black comes back when brightness rises again.
        private double hue, saturation;
        private bool brightnessMoving;

        public LightbarColorSelector(System.Windows.Media.Color? color = null)
        {
            InitializeComponent();

            BuildColorBoxes();
            if (color.HasValue)
            {
                SLR.Value = color.Value.R;
                SLG.Value = color.Value.G;
                SLB.Value = color.Value.B;
                // Set after the sliders so the result is exactly the passed colour, whatever the
                // handlers computed from the separate writes.
                SelectedColor = color.Value;
            }
        }

        private void SliderMoved(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // FromRgb gives alpha 255, so the colour is opaque once a slider moves.
            SelectedColor = System.Windows.Media.Color.FromRgb((byte)SLR.Value, (byte)SLG.Value, (byte)SLB.Value);

            ColorLayer.Background = new SolidColorBrush(ColorConversion.GetBaseColor(SelectedColor));
            ColorLayer.Opacity = ColorConversion.GetBrightness(SelectedColor);
            
            // Setting this slider fires BrightnessSliderMoved, which writes R, G and B back and
            // re-enters this handler; while it writes them, hue, saturation and brightness stay as set.
            if (!brightnessMoving)
            {
                double v;
                ColorConversion.ColorToHSV(ColorConversion.ToWFcolor(SelectedColor), out hue, out saturation, out v);
                // Convert.ToByte rounds to the nearest value: v = 0.5 gives 127.5, which becomes
                // 128.
                SLBrightness.Value = Convert.ToByte(v * 255);
            }
        }

        private void ColorBoxClick(object sender, MouseButtonEventArgs e)
        {
            // Only Borders built by AddBox carry this handler, each with a SolidColorBrush
            // background, so these casts hold.
            SLR.Value = (((sender as Border).Background) as SolidColorBrush).Color.R;
            SLG.Value = (((sender as Border).Background) as SolidColorBrush).Color.G;
            SLB.Value = (((sender as Border).Background) as SolidColorBrush).Color.B;

            SelectedColor = (((sender as Border).Background) as SolidColorBrush).Color;
        }

        /// <summary>
        /// Walks the edges of the RGB cube in steps of 17. Since 255 = 15 × 17, each of the 15 runs
        /// adds 15 boxes and lands exactly on 0 or 255, giving 225 swatches. A box is added before
        /// each step, so a run's end value becomes the next run's first box: the first loop adds
        /// blue 255 down to 17, and the second starts at (0,0,0).
        /// </summary>
        private void BuildColorBoxes()
        {
            //R,G,B values are from 0 to 255
            //I incrementally increase and decrease these values to make the color picker.
            int inc = 17; //the amount to inc or dec

            int r = 0, g = 0, b = 255;

            for (; b > 0; b -= inc)
                AddBox(r, g, b);
            for (; r < 255; r += inc)
                AddBox(r, g, b);
            for (; g < 255; g += inc)
                AddBox(r, g, b);
            for (; r > 0; r -= inc)
                AddBox(r, g, b);
            for (; b < 255; b += inc)
                AddBox(r, g, b);
            for (; g > 0; g -= inc)
                AddBox(r, g, b);
            for (; r < 255; r += inc)
                AddBox(r, g, b);
            // Both channels start at 255 and fall together, so both conditions fail on the same
            // step, at (0,0,0).
            for (; r > 0 && b > 0; r -= inc, b -= inc)
                AddBox(r, g, b);
            for (; r < 255 && g < 255; r += inc, g += inc)
                AddBox(r, g, b);
            for (; b < 255; b += inc)
                AddBox(r, g, b);
            for (; r > 0; r -= inc)
                AddBox(r, g, b);
            for (; g > 0 && b > 0; g -= inc, b -= inc)
                AddBox(r, g, b);
            for (; g < 255; g += inc)
                AddBox(r, g, b);
            for (; r < 255 && b < 255; r += inc, b += inc)
                AddBox(r, g, b);
            for (; g > 0 && b > 0; g -= inc, b -= inc)
                AddBox(r, g, b);

        }

        /// <summary>
        /// Each box is 20 by 20 with a 1 px margin, so it takes 22 by 22 in ColorPicker; the byte
        /// casts hold because the callers keep channels within 0 to 255.
        /// </summary>
        private void AddBox(int R, int G, int B)
        {
            Border box = new Border();
            box.Width = box.Height = 20;
            box.BorderThickness = new Thickness(1);
            box.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            box.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)R, (byte)G, (byte)B));
            box.Margin = new Thickness(1);
            box.MouseDown += ColorBoxClick;

            ColorPicker.Children.Add(box);
        }

        private void BrightnessSliderMoved(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            double v = SLBrightness.Value / 255;
            var c = ColorConversion.ToWPFcolor(ColorConversion.ColorFromHSV(hue, saturation, v));

            // Without the flag, each single R, G or B write would recompute hue and saturation
            // from a part-written colour and move this slider again.
            brightnessMoving = true;
            SLR.Value = c.R;
            SLG.Value = c.G;
            SLB.Value = c.B;
            brightnessMoving = false;
        }

        private void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // SelectedColor is not restored, so it may differ from the colour passed in; only the
            // false result marks it as discarded.
            DialogResult = false;
            Close();
        }
    }
}
