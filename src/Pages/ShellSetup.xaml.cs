namespace InputMapper.Pages
{
    /// <summary>
    /// Interaction logic for ShellSetup.xaml
    /// </summary>
    public partial class ShellSetup : System.Windows.Controls.Page
    {
        /// <summary>
        /// The page has only an empty grid; construction just loads its XAML.
        /// </summary>
        public ShellSetup()
        {
            InitializeComponent();
        }
    }
}
