/*
 * Hosts one page at a time in MainFrame, starting at Home, under the shared background brush, and
 * starts minimized when the stored setting asks for it. The navigation buttons pick the page to
 * show by their Tag.
 */
using System.Windows;
using System.Windows.Controls;
using DS4Control;

namespace InputMapper
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Background = Global.BGBrush;
            if (Global.getStartMinimized())
                WindowState = WindowState.Minimized;
            MainFrame.Navigate(new Pages.Home());
        }

        /// <summary>
        /// Each page is created when it is navigated to.
        /// </summary>
        private void Navigate_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag text picks the page, and any tag not listed here falls through to
            // Home.
            switch ((sender as Button).Tag.ToString())
            {
                case "Profiles": MainFrame.Navigate(new Pages.Profiles()); break;
                case "Settings": MainFrame.Navigate(new Pages.Settings()); break;
                case "Log": MainFrame.Navigate(new Pages.Log()); break;
                case "Login": MainFrame.Navigate(new Pages.Login()); break;
                case "Donations": MainFrame.Navigate(new Pages.Donations()); break;
                case "Feed": MainFrame.Navigate(new Pages.Feed()); break;
                default: MainFrame.Navigate(new Pages.Home()); break;
            }
        }
    }
}
