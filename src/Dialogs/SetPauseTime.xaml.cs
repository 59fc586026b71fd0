using System.Windows;

namespace InputMapper.Dialogs
{
    /// <summary>
    /// Interaction logic for SetPauseTime.xaml: the length of a macro's pause.
    /// </summary>
    public partial class SetPauseTime : Window
    {
        public double DelayTime;

        public SetPauseTime(double seconds)
        {
            InitializeComponent();
            DelayTime = seconds;
            Seconds.Text = seconds.ToString();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // A text that is not a number keeps the dialog open.
            if (!double.TryParse(Seconds.Text, out DelayTime))
                return;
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
