/*
 * On OK, replaces Function with a LightbarMode function step whose value is Mode's text. Cancel
 * keeps the step that was passed in.
 */
using System.Windows;
using static DS4Control.Macros;

namespace InputMapper.Dialogs
{
    /// <summary>
    /// Interaction logic for AdjustLightbarMode.xaml: a macro step that sets the lightbar mode.
    /// </summary>
    public partial class AdjustLightbarMode : Window
    {
        public keyEvent Function;

        public AdjustLightbarMode(keyEvent function)
        {
            InitializeComponent();
            Function = function;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Press and Release are both false, so keyEvent.ToString shows the step with no Press
            // or Release prefix.
            Function = new keyEvent(ActionType.Function, FunctionType.LightbarMode, Mode.Text, false, false);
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
