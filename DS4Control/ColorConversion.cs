/*
 * Converts colours between RGB and HSV, and between WPF and System.Drawing colours. The WPF
 * helpers first turn the colour into a System.Drawing one and read its HSV with ColorToHSV.
 * GetBaseColor then rebuilds the colour with ColorFromHSV and converts it back. Hue comes from
 * System.Drawing's GetHue, while saturation and value are computed here from the largest and
 * smallest channel.
 */
using System;

namespace DS4Control
{
    /// <summary>
    /// Colours in HSV (hue 0 to 360, saturation and value 0 to 1), and between WPF's and
    /// System.Drawing's colours.
    /// </summary>
    public static class ColorConversion
    {
        /// <summary>
        /// The colour at full brightness.
        /// </summary>
        public static System.Windows.Media.Color GetBaseColor(System.Windows.Media.Color color)
        {
            // Hue and saturation are kept and value is forced to 1, which scales the largest
            // channel up to 255. For example, (0,64,128) has hue 210 and saturation 1, and comes
            // back as (0,128,255) with alpha 255.
            double h, s, v;
            ColorToHSV(ToWFcolor(color), out h, out s, out v);
            return ToWPFcolor(ColorFromHSV(h, s, 1));
        }

        /// <summary>
        /// The colour's brightness, 0 to 1.
        /// </summary>
        public static double GetBrightness(System.Windows.Media.Color color)
        {
            double h, s, v;
            ColorToHSV(ToWFcolor(color), out h, out s, out v);
            return v;
        }

        public static void ColorToHSV(System.Drawing.Color color, out double hue, out double saturation, out double value)
        {
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            hue = color.GetHue();
            // Saturation is 1 - min/max, so (200,100,50) gives 1 - 50/200 = 0.75. Black (max 0)
            // gives 0 rather than dividing by zero.
            saturation = max == 0 ? 0 : 1d - (1d * min / max);
            // Value is the largest channel on a 0–1 scale, so a channel of 128 gives about 0.5.
            value = max / 255d;
        }

        public static System.Drawing.Color ColorFromHSV(double hue, double saturation, double value)
        {
            // The sector is the floored hue divided by 60. The % 6 makes hue 360 wrap to sector 0,
            // the same as hue 0.
            int sector = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            // This is the position inside the sector. For example, hue 90 gives sector 1 and
            // fraction 0.5.
            double fraction = hue / 60 - Math.Floor(hue / 60);

            // Value is scaled to 0–255 before rounding. Convert.ToInt32 rounds halves to even, so
            // 127.5 becomes 128.
            value = value * 255;
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            int q = Convert.ToInt32(value * (1 - fraction * saturation));
            int t = Convert.ToInt32(value * (1 - (1 - fraction) * saturation));

            // Each sector sets which channel gets the maximum v, which gets the minimum p, and
            // which gets the falling q or rising t. The result's alpha is always 255.
            switch (sector)
            {
                case 0: return System.Drawing.Color.FromArgb(255, v, t, p);
                case 1: return System.Drawing.Color.FromArgb(255, q, v, p);
                case 2: return System.Drawing.Color.FromArgb(255, p, v, t);
                case 3: return System.Drawing.Color.FromArgb(255, p, q, v);
                case 4: return System.Drawing.Color.FromArgb(255, t, p, v);
                default: return System.Drawing.Color.FromArgb(255, v, p, q);
            }
        }

        public static System.Drawing.Color ToWFcolor(System.Windows.Media.Color color)
        {
            // This is a channel-for-channel copy, alpha included.
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static System.Windows.Media.Color ToWPFcolor(System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
