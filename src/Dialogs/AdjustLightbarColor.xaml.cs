/*
 * Lets the user pick a colour in LightbarColorSelector and shows it in Swatch. On OK, Function is
 * replaced with a LightbarColor function step holding the colour's text. Cancel leaves the step
 * that was passed in.
 */
using System.Windows;
using System.Windows.Media;
using static DS4Control.Macros;

namespace InputMapper.Dialogs
{
    /// <summary>
    /// Interaction logic for AdjustLightbarColor.xaml: a macro step that sets the lightbar colour.
    /// </summary>
    public partial class AdjustLightbarColor : Window
    {
        public keyEvent Function;
        /// <summary>
        /// The colour starts as blue, whatever the passed step holds.
        /// </summary>
        private Color color = Colors.Blue;

        public AdjustLightbarColor(keyEvent function)
        {
            InitializeComponent();
            Function = function;
            Swatch.Background = new SolidColorBrush(color);
        }

        private void Choose_Click(object sender, RoutedEventArgs e)
        {
            // The selector opens on the current colour, which is replaced only if it returns true.
            LightbarColorSelector selector = new LightbarColorSelector(color) { Owner = this };
            if (selector.ShowDialog() == true)
            {
                color = selector.SelectedColor;
                Swatch.Background = new SolidColorBrush(color);
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Color.ToString gives "#AARRGGBB", so blue is stored as "#FF0000FF". Press and
            // Release are false, so the step lists with no Press or Release prefix.
            Function = new keyEvent(ActionType.Function, FunctionType.LightbarColor, color.ToString(), false, false);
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
