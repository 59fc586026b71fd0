/*
 * Shows monthly donation figures read from a remote XML status document, and opens external
 * donation pages when the donate buttons are clicked. The constructor loads the figures once,
 * after InitializeComponent has created the labels and progress bar. CalculateDonations moves
 * itself onto the UI thread if needed, parses five values and writes them into the labels and the
 * goal bar. The four donate handlers run the same account check before opening their page: an
 * absent user or a Basic account is asked to confirm, and Cancel stops the page from opening.
 */
using System;
using System.Windows.Controls;
using DS4Control;
using System.Xml;
using System.Windows;
using System.Globalization;
using System.Diagnostics;

namespace InputMapper.Pages
{
    /// <summary>
    /// Interaction logic for Donations.xaml
    /// </summary>
    public partial class Donations : Page
    {
        public Donations()
        {
            InitializeComponent();
            CalculateDonations();
        }
        private void CalculateDonations()
        {
            // Controls may only be touched from their dispatcher thread. When this is called from
            // another thread, the else branch re-enters the method synchronously through Invoke,
            // so the work below runs on the UI thread.
            if (GoalProgress.Dispatcher.CheckAccess())
            {
                try
                {
                    XmlDocument APIData = new XmlDocument();
                    // Load fetches and parses the document in one blocking call. A network or
                    // parse failure throws into the empty catch, so no label or bar value is set.
                    APIData.Load("http://controller-tool.example/ds4wCore.php?function=PayPalStatus");

                    // A missing node falls back to the invariant text of zero. Parsing with the
                    // invariant culture expects a period as the decimal separator whatever the
                    // user's locale is. A value that is present but not numeric throws before any
                    // label is written.
                    double raised = Double.Parse(XMLHelper.GetXMLValue(APIData, "/PayPalStatus/Donations", (0.0f).ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
                    double goal = Double.Parse(XMLHelper.GetXMLValue(APIData, "/PayPalStatus/Goal", (0.0f).ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
                    int DonationCounter = Int32.Parse(XMLHelper.GetXMLValue(APIData, "/PayPalStatus/DonationCount", (0).ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
                    double maxDonation = Double.Parse(XMLHelper.GetXMLValue(APIData, "/PayPalStatus/MaxDonation", (0.0f).ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
                    double averageDonation = Double.Parse(XMLHelper.GetXMLValue(APIData, "/PayPalStatus/AverageDonation", (0.0f).ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

                    // ToString("0.00") uses the current culture, so the shown separator follows
                    // the user's locale even though parsing did not. For example, 12.5 is shown as
                    // 12.50.
                    Goal.Content = "This months goal: $" + goal.ToString("0.00");
                    Raised.Content = "Raised this month: $" + raised.ToString("0.00");
                    DonationCount.Content = "Number of donations this month: " + DonationCounter.ToString();
                    MaxDonation.Content = "Highest donation received this month: $" + maxDonation.ToString("0.00");
                    AverageDonation.Content = "Average donation this month: $" + averageDonation.ToString("0.00");
                    GoalProgress.Maximum = goal;
                    // Raised is clamped to the goal. With goal 100 and raised 130 the bar is full
                    // at 100, while the Raised label still reads 130.00.
                    GoalProgress.Value = raised > goal ? goal : raised;
                }
                catch { } //We just won't set the values then.
            }
            else
            {
                GoalProgress.Dispatcher.Invoke((Action)(() =>
                {
                    CalculateDonations();
                }));

            }
        }
        private void Donate2_Click(object sender, RoutedEventArgs e)
        {
            // Starting at OK means a logged-in user above the Basic level skips the prompt and
            // goes straight to the donation page.
            MessageBoxResult result = MessageBoxResult.OK;
            // An absent user or a Basic account gets an OK/Cancel prompt saying that ads are
            // removed automatically only when the account exists before donating. Cancel leaves
            // result unequal to OK, so nothing opens.
            if (Global.ActiveUser == null || Global.ActiveUser.AccountLevel == AccountLevel.Basic)
            {
                result = MessageBox.Show("It appears that you are not currently logged in to a RENDALIA account, In order to have ads automatically removed you must have an active RENDALIA account prior to donating, otherwise you will have to send us an email or message to have the account manually upgraded.", "Not currently logged in", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            }
            // Only the hosted button in this address differs between the four donate handlers.
            if (result == MessageBoxResult.OK)
                Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=DONATE_2_BUTTON_ID");
        }
        private void Donate5_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBoxResult.OK;
            if (Global.ActiveUser == null || Global.ActiveUser.AccountLevel == AccountLevel.Basic)
            {
                result = MessageBox.Show("It appears that you are not currently logged in to a RENDALIA account, In order to have ads automatically removed you must have an active RENDALIA account prior to donating, otherwise you will have to send us an email or message to have the account manually upgraded.", "Not currently logged in", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            }
            if (result == MessageBoxResult.OK)
                Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=DONATE_5_BUTTON_ID");
        }
        private void Donate10_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBoxResult.OK;
            if (Global.ActiveUser == null || Global.ActiveUser.AccountLevel == AccountLevel.Basic)
            {
                result = MessageBox.Show("It appears that you are not currently logged in to a RENDALIA account, In order to have ads automatically removed you must have an active RENDALIA account prior to donating, otherwise you will have to send us an email or message to have the account manually upgraded.", "Not currently logged in", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            }
            if (result == MessageBoxResult.OK)
                Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=DONATE_10_BUTTON_ID");
        }
        /// <summary>
        /// This is the custom-amount variant, with the same login check as the fixed amounts.
        /// </summary>
        private void DonateC_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBoxResult.OK;
            if (Global.ActiveUser == null || Global.ActiveUser.AccountLevel == AccountLevel.Basic)
            {
                result = MessageBox.Show("It appears that you are not currently logged in to a RENDALIA account, In order to have ads automatically removed you must have an active RENDALIA account prior to donating, otherwise you will have to send us an email or message to have the account manually upgraded.", "Not currently logged in", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            }
            if (result == MessageBoxResult.OK)
                Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=DONATE_CUSTOM_BUTTON_ID");
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the general donation page without the account check the donate handlers
            // perform.
            Process.Start("http://controller-tool.example/donate");
        }
    }
}
