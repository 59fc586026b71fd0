/*
 * Signs the user in through UAC.Login with the entered name and password. On failure, UAC's
 * response message is shown; on success, Global.Save is called. Two links open the account
 * registration and password reset pages.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using DS4Control;
using System.Diagnostics;

namespace InputMapper.Pages
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : Page
    {
        public Login()
        {
            InitializeComponent();         
        }

        private void BNLogin_Click(object sender, RoutedEventArgs e)
        {
            AuthenticationResponse result = UAC.Login(Username.Text, Password.Password);
            // The response is a flag set, so success is tested with HasFlag rather than with
            // equality.
            if (!result.HasFlag(AuthenticationResponse.Success))
            {
                TBMessage.Text = UAC.ResponseMessage();
            }
            else
            {
                Global.Save();
            }
        }

        private void LNCreateAccount_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://controller-tool.example/component/users/?view=registration");
        }

        private void LNForgotLogin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://controller-tool.example/component/users/?view=reset");
        }
    }
}
