/*
 * Edits one controller profile in memory. The constructor loads it by name, and each dialog that
 * changes something writes into the loaded DS4Control.Profile and then rebuilds the whole view
 * with ShowProfile. Nothing is written out until Save, which saves under the same name and then
 * calls Global.ProfileUpdate. The tests show that call reloading the slots that use that profile.
 * Each dialog is owned by the page's window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DS4Control;
using InputMapper.Dialogs;

namespace InputMapper.Pages
{
    /// <summary>
    /// Interaction logic for Profile.xaml: the profile editor.
    /// </summary>
    public partial class Profile : Page
    {
        /// <summary>
        /// The profile is loaded under this name and Save writes it back under the same name.
        /// </summary>
        private string name;
        private DS4Control.Profile profile;

        public Profile(string name)
        {
            InitializeComponent();
            this.name = name;
            profile = DS4Control.Profile.Load(name);
            ProfileName.Content = name;
            ShowProfile();
        }

        private void ShowProfile()
        {
            // Clearing comes first because ShowProfile runs again after every edit, and without it
            // the rows would pile up on each rebuild.
            MappingList.Children.Clear();
            // Builds one row per DS4Controls value, and the row's Tag keeps that value for
            // Mapping_Click. Mappings is indexed by the enum's int value, and a null entry is
            // shown as "Default".
            foreach (DS4Controls control in Enum.GetValues(typeof(DS4Controls)))
            {
                Button row = new Button();
                row.Tag = control;
                row.HorizontalContentAlignment = HorizontalAlignment.Left;
                row.Content = control + ": " + (profile.Mappings[(int)control] == null ? "Default" : profile.Mappings[(int)control].ToString());
                row.Click += Mapping_Click;
                MappingList.Children.Add(row);
            }

            // The colour is kept as a string such as "#FF102030" and is parsed again on every
            // rebuild.
            LightbarColor.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(profile.LightbarColor));
            // The offsets are shown rounded to two decimals, so 2.254 appears as 2.25, while the
            // profile keeps the full value.
            LeftOffset.Content = "Left stick: " + Math.Round(profile.LeftStickOffset, 2) + " degrees";
            RightOffset.Content = "Right stick: " + Math.Round(profile.RightStickOffset, 2) + " degrees";

            MacroList.Items.Clear();
            // Each macro is listed as its triggers joined by " + " and its command count, so
            // triggers L1 and R1 with 3 commands show as "L1 + R1 (3 steps)".
            foreach (Macros.Macro macro in profile.MacroList)
                MacroList.Items.Add(string.Join(" + ", macro.Triggers) + " (" + macro.Commands.Count + " steps)");
        }

        private void Mapping_Click(object sender, RoutedEventArgs e)
        {
            Mapping dialog = new Mapping { Owner = Window.GetWindow(this) };
            // ShowDialog returns bool?, and a result of false or null leaves the mapping as it
            // was.
            if (dialog.ShowDialog() == true)
            {
                profile.Mappings[(int)(DS4Controls)(sender as Button).Tag] = dialog.SelectedAction;
                ShowProfile();
            }
        }

        private void LightbarColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The dialog opens on the current colour, and the chosen colour is stored back through
            // Color.ToString, which gives the "#AARRGGBB" form.
            LightbarColorSelector dialog = new LightbarColorSelector((Color)ColorConverter.ConvertFromString(profile.LightbarColor)) { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() == true)
            {
                profile.LightbarColor = dialog.SelectedColor.ToString();
                ShowProfile();
            }
        }

        private void BNOffset_Click(object sender, RoutedEventArgs e)
        {
            string stick = (sender as Button).Tag.ToString();
            OffsetWizard dialog = new OffsetWizard(stick) { Owner = Window.GetWindow(this) };
            dialog.ShowDialog();
            // The tag "left" picks the left stick, and any other tag writes the right stick's
            // offset.
            if (stick == "left")
                profile.LeftStickOffset = dialog.OffsetAmount;
            else
                profile.RightStickOffset = dialog.OffsetAmount;
            ShowProfile();
        }

        private void BNNewMacro_Click(object sender, RoutedEventArgs e)
        {
            MacroBuilder dialog = new MacroBuilder { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() == true)
            {
                profile.MacroList.Add(dialog.Macro);
                ShowProfile();
            }
        }

        private void BNEditMacro_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected. Otherwise it matches
            // profile.MacroList, because ShowProfile adds the list items in the same order.
            int index = MacroList.SelectedIndex;
            if (index < 0)
                return;
            MacroBuilder dialog = new MacroBuilder(profile.MacroList[index]) { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() == true)
            {
                // The edited macro replaces the one at the same position, so the macro order is
                // kept.
                profile.MacroList[index] = dialog.Macro;
                ShowProfile();
            }
        }

        private void BNSave_Click(object sender, RoutedEventArgs e)
        {
            // Writing comes before notifying, so any reload started by ProfileUpdate reads the new
            // file.
            profile.SaveProfileToXML(name);
            Global.ProfileUpdate(this, name);
        }
    }
}
