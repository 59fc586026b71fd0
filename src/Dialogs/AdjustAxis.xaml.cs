using System.Windows;
using static DS4Control.Macros;

namespace InputMapper.Dialogs
{
    /// <summary>
    /// Interaction logic for AdjustAxis.xaml: a macro step that sets one of the controller's axes
    /// to a value, as "axis=value".
    /// </summary>
    public partial class AdjustAxis : Window
    {
        public keyEvent Function;

        public AdjustAxis(keyEvent function)
        {
            InitializeComponent();
            Function = function;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Function = new keyEvent(ActionType.Function, FunctionType.AdjustAxis, Axis.Text + "=" + AxisValue.Value, false, false);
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
