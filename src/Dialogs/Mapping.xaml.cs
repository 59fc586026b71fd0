/*
 * A WPF dialog for picking a binding: each click handler builds a keyEvent from the clicked
 * button, stores it in SelectedAction, sets DialogResult to true and closes. The caller opens the
 * window modally and reads SelectedAction once it returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using static DS4Control.Macros;

namespace InputMapper.Dialogs
{
    public partial class Mapping : System.Windows.Window
    {
        /// <summary>
        /// Set only by the click handlers below, just before the window closes.
        /// </summary>
        public keyEvent SelectedAction;

        public Mapping()
        {
            InitializeComponent();
        }

        private void ControllerButton(object sender, RoutedEventArgs e)
        {
            // The toggle checkbox chooses Toggle or Start, and the button's XAML Name becomes the
            // target, so renaming a button changes the binding.
            SelectedAction = new keyEvent(ActionType.Controller, CBButtonToggle.IsChecked == true ? FunctionType.Toggle : FunctionType.Start, (sender as Button).Name, true, true);
            // This makes ShowDialog return true to the caller.
            DialogResult = true;
            Close();
        }

        private void KeyboardKey(object sender, RoutedEventArgs e)
        {
            // The key code comes from the button's caption; a checked Scancode box binds it as
            // DirectInput rather than Keyboard.
            if (!(bool)Scancode.IsChecked)
                SelectedAction = new keyEvent(ActionType.Keyboard, FunctionType.Start, keyToKeyCode((sender as Button).Content.ToString()).ToString(), true, true);
            else
                SelectedAction = new keyEvent(ActionType.DirectInput, FunctionType.Start, keyToKeyCode((sender as Button).Content.ToString()).ToString(), true, true);
            DialogResult = true;
            Close();
        }

        private void MouseButton(object sender, RoutedEventArgs e)
        {
            SelectedAction = new keyEvent(ActionType.Mouse, FunctionType.Start, (sender as Button).Name, true, true);
            DialogResult = true;
            Close();
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Unbinding is stored as ActionType.None with the text "Unbound".
            SelectedAction = new keyEvent(ActionType.None, FunctionType.Start, "Unbound", true, true);
            DialogResult = true;
            Close();
        }

        private void MouseMovement_Click(object sender, RoutedEventArgs e)
        {
            SelectedAction = new keyEvent(ActionType.Mouse, FunctionType.Start, (sender as Button).Name, true, true);
            DialogResult = true;
            Close();
        }

        private void AddVirtualKey(object sender, RoutedEventArgs e)
        {
            // The key is read from the button's Tag, not its Name or caption.
            SelectedAction = new keyEvent(ActionType.Keyboard, FunctionType.Start, (sender as Button).Tag.ToString(), true, true);
            DialogResult = true;
            Close();
        }

        
    }
}
