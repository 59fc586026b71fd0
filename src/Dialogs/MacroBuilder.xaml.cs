/*
 * A WPF dialog that edits one Macro: an ordered list of keyEvent entries shown in MacroList, plus
 * a set of trigger and exclude controls shown in TriggerList. Each add, move or delete handler
 * changes MacroList, calls SetIndent to recompute nesting, and usually scrolls to the new or moved
 * entry. Trigger state has no separate field: it lives in each TriggerList item's background
 * colour (transparent, green or red). LoadMacro, the click handler and buildMacro must therefore
 * agree on the exact ARGB values. On OK, buildMacro reads the list and the colours back into a
 * fresh Macro, and the dialog closes with DialogResult true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static DS4Control.Macros;
using DS4Control;
using System.Windows.Media.Animation;
using System;
using static DS4Control.Macros.Macro;


namespace InputMapper.Dialogs
{
    /// <summary>
    /// Interaction logic for MacroBuilder.xaml
    /// </summary>
    public partial class MacroBuilder : Window
    {
        public string MacroString;
        public string TriggerString;
        public keyEvent SelectedAction;

        /// <summary>
        /// Replaced wholesale by LoadMacro and again by buildMacro, so callers should read this
        /// field only after the dialog has closed.
        /// </summary>
        public Macro Macro = new Macro();

        public List<keyEvent> MacroCommands = new List<keyEvent>();
        public List<DS4Controls> MacroTriggers = new List<DS4Controls>();


        /// <summary>
        /// Passing null opens an empty builder; otherwise the given macro's commands and trigger
        /// colours are shown.
        /// </summary>
        public MacroBuilder(Macro loadMacro = null)
        {    
            InitializeComponent();
            
            if (loadMacro != null)
            {
                // Runs after InitializeComponent because it fills MacroList and TriggerList, which
                // exist only once the XAML is loaded.
                LoadMacro(loadMacro);
            }
        }

        /// <summary>
        /// Keeps a reference to the given macro and adds its keyEvent objects themselves to
        /// MacroList. SetIndent therefore writes NestLevel onto those same objects.
        /// </summary>
        private void LoadMacro(Macro loadMacro)
        {
            Macro = loadMacro;
            foreach (var keyEvent in Macro.Commands)
            {
                MacroList.Items.Add(keyEvent);
            }

            SetIndent();

            // Items with no Tag or that are disabled are left untouched; these are the same items
            // buildMacro skips.
            foreach (ListBoxItem trigger in TriggerList.Items)
            {
                if ((trigger.Tag != null) && trigger.IsEnabled)
                {
                    
                    // The Tag text is parsed case-insensitively as a DS4Controls name, and a
                    // control in Triggers is checked before Exclude. A control found in both lists
                    // is shown green, as a trigger.
                    if (Macro.Triggers.Contains((DS4Controls)Enum.Parse(typeof(DS4Controls), trigger.Tag.ToString(), true)))
                    {
                        // Alpha 100 green must match buildMacro and the click cycler exactly, or
                        // the trigger is lost when the macro is rebuilt.
                        trigger.Background = new SolidColorBrush(Color.FromArgb(100, 0, 255, 0));
                    }
                    else if (Macro.Exclude.Contains((DS4Controls)Enum.Parse(typeof(DS4Controls), trigger.Tag.ToString(), true)))
                    {
                        trigger.Background = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
                    }
                }
            }

            TriggerList.Focus();
        }

        /// <summary>
        /// Recomputes NestLevel for every entry from list order, so it must run again after any add,
        /// move or delete. A Release-only entry or a LoopBegin closes a level before it is drawn, and a
        /// Press-only entry or a LoopEnd opens one after it. Example: Press A, Press B, Release B,
        /// Release A gives levels 0, 1, 1, 0.
        /// </summary>
        private void SetIndent()
        {
            // Running depth: Press-only entries and LoopEnd raise it for the entries that follow.
            int nesting = 0;

            foreach (var x in MacroList.Items)
            {
                var i = (keyEvent)x;   

                //reset indent of loop
                if (i.ActionType == ActionType.Function && i.FunctionType == FunctionType.LoopBegin)
                    nesting--;

                // Entries with both flags true or both false, such as a pause or a
                // press-and-release tap, neither open nor close a level.
                if (i.Press == false && i.Release == true)
                    nesting--;

                // Clamping stops an unmatched Release from pushing later levels negative. For
                // example, Release A, Press B, Release B gives -1 clamped to 0, then 0, then 0.
                nesting = nesting < 0 ? 0 : nesting;
                i.NestLevel = nesting;

                if (i.ActionType == ActionType.Function && i.FunctionType == FunctionType.LoopEnd)
                    nesting++;

                if (i.Press == true && i.Release == false)
                    nesting++;

            }
            // NestLevel is changed on objects that are already in the list, so the items are
            // refreshed to redraw them at the new levels.
            MacroList.Items.Refresh();
        }

        public void buildMacro()
        {
            // Starts from a fresh Macro, so commands and triggers that were loaded but later
            // removed in the dialog do not carry over.
            Macro = new Macro();
            MacroString = null;
            
            // Command order is the current MacroList order, including any moves made in the
            // dialog.
            Macro.Commands = MacroList.Items.OfType<keyEvent>().ToList();

            foreach (var x in TriggerList.Items)
            {
                var i = x as ListBoxItem;
                if (i.IsEnabled) {
                    // The colour is the only record of state: green becomes a trigger, red an
                    // exclusion, and any other colour leaves the control out.
                    if (((i.Background as System.Windows.Media.SolidColorBrush).Color == Color.FromArgb(100, 0, 255, 0)))
                    {
                        Macro.Triggers.Add((DS4Controls)Enum.Parse(typeof(DS4Controls), i.Tag.ToString(), true));
                    }
                    else if(((i.Background as System.Windows.Media.SolidColorBrush).Color == Color.FromArgb(100, 255, 0, 0)))
                    {
                        Macro.Exclude.Add((DS4Controls)Enum.Parse(typeof(DS4Controls), i.Tag.ToString(), true));
                    }
                }
            }
        }

        private void ControllerButton(object sender, RoutedEventArgs e)
        {
            // The button's Name is stored as the key. The PressType combo text sets the flags:
            // "Press and Release" sets both, "Press" sets only press, and "Release" sets only
            // release.
            MacroList.Items.Add(new keyEvent(ActionType.Controller, 0, (sender as Button).Name,
                ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Press and Release") || ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Press"),
                ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Press and Release") || ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Release")));

            SetIndent();

            if (MacroList.Items.Count > 0)
                MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);
        }

        private void KeyboardKey(object sender, RoutedEventArgs e)
        {
            // The same key code is stored either way; only ActionType tells Keyboard apart from DirectInput.
            if (!Scancode.IsChecked.Value)
            {
                // The button's visible text is turned into a key code by Macros.keyToKeyCode, and
                // that code is stored as a string.
                MacroList.Items.Add(new keyEvent(ActionType.Keyboard, 0, Macros.keyToKeyCode((sender as Button).Content.ToString()).ToString(),
                    ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Press and Release") || ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Press"),
                    ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Press and Release") || ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Release")));
            }
            else
            {
                MacroList.Items.Add(new keyEvent(ActionType.DirectInput, 0, Macros.keyToKeyCode((sender as Button).Content.ToString()).ToString(),
                    ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Press and Release") || ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Press"),
                    ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Press and Release") || ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Release")));
            }

            SetIndent();

            if (MacroList.Items.Count > 0)
                MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);
        }

        private void MouseButton(object sender, RoutedEventArgs e)
        {
            MacroList.Items.Add(new keyEvent(ActionType.Mouse, 0, (sender as Button).Name,
                ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Press and Release") || ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Press"),
                ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Press and Release") || ((PressType.SelectedItem as ComboBoxItem).Content.ToString() == "Release")));

            SetIndent();

            if (MacroList.Items.Count > 0)
                MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The new Action entry starts as "Unbound", is press-and-release, and is also kept in
            // SelectedAction.
            MacroList.Items.Add(SelectedAction = new keyEvent(ActionType.Action, 0, "Unbound", true, true));

            if (MacroList.Items.Count > 0)
                MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);

            SetIndent();
        }

        private void BNOK_Click(object sender, RoutedEventArgs e)
        {
            this.buildMacro();
            this.DialogResult = true;
            Close();
        }

        private void BNRepeat_Click(object sender, RoutedEventArgs e)
        {
            // Adds nothing to the list; it only re-indents and scrolls to the last entry.
            SetIndent();

            if (MacroList.Items.Count > 0)
                MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);
        }


        private void BNPause_Click(object sender, RoutedEventArgs e)
        {
            // 0.10 is the starting value passed to the pause dialog.
            var form = new SetPauseTime(0.10);
            form.ShowDialog();

            // A null DialogResult counts as accepted here, so only an explicit false cancels the
            // add. The same rule applies in the other sub-dialog handlers.
            if (form.DialogResult ?? true)
            {
                // The delay is stored as text, and both flags are false, so a pause never changes
                // nesting.
                MacroList.Items.Add(new keyEvent(ActionType.Function, FunctionType.Pause, form.DelayTime.ToString(), false, false));

                SetIndent();

                if (MacroList.Items.Count > 0)
                    MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);
            }
        }

        private void BNWaitForRelease_Click(object sender, RoutedEventArgs e)
        {
            // Both flags are false, so this marker sits at the current level without opening or
            // closing one.
            MacroList.Items.Add(new keyEvent(ActionType.Function, FunctionType.WaitForRelease, null, false, false));

            SetIndent();

            if (MacroList.Items.Count > 0)
                MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);
        }

        private void MacroEventDelete_Click(object sender, RoutedEventArgs e)
        {
            // Each row's delete button carries its keyEvent in Tag, and that object is removed by
            // reference.
            var keyEvent = (sender as Button).Tag as keyEvent;
            // Removing a press-only or release-only entry changes the pairing of the rest, so
            // the remaining entries are re-indented.
            MacroList.Items.Remove(keyEvent);
            SetIndent();
        }

        private void MacroEventMoveUp_Click(object sender, RoutedEventArgs e)
        {
            var keyEvent = (sender as Button).Tag as keyEvent;
            // Swaps the entry with its predecessor by removing it and reinserting it one slot
            // earlier. For example, index 2 moves to index 1. The first entry, and a Tag not found
            // (IndexOf gives -1), do nothing.
            var index = MacroList.Items.IndexOf(keyEvent);

            if (index > 0)
            {
                var tmp = MacroList.Items[index];
                MacroList.Items.RemoveAt(index);
                MacroList.Items.Insert(index-1, tmp);

                SetIndent();
                MacroList.ScrollIntoView(tmp);
            }
        }


        private void MacroEventMoveDown_Click(object sender, RoutedEventArgs e)
        {
            var keyEvent = (sender as Button).Tag as keyEvent;
            var index = MacroList.Items.IndexOf(keyEvent);

            // With 5 entries, index 3 moves to 4, while index 4 stays put because 5 is not less
            // than 5.
            if ((index + 1) < MacroList.Items.Count)
            {
                var tmp = MacroList.Items[index];
                MacroList.Items.RemoveAt(index);
                MacroList.Items.Insert((index + 1), tmp);

                SetIndent();
                MacroList.ScrollIntoView(tmp);
            }
        }

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = (ListBoxItem)sender;

            // Each click cycles transparent to green (trigger), green to red (exclude), and any
            // other colour back to transparent. Only transparent with alpha 0 starts the cycle.
            if ((item.Background as System.Windows.Media.SolidColorBrush).Color == Color.FromArgb(0, 255, 255, 255))
            {
                item.Background = new SolidColorBrush(Color.FromArgb(100, 0, 255, 0));
            }
            else if ((item.Background as System.Windows.Media.SolidColorBrush).Color == Color.FromArgb(100, 0, 255, 0))
            {
                item.Background = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
            }
            else
            {
                item.Background = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
            }
        }

        private void FNAdjustAxis_Click(object sender, RoutedEventArgs e)
        {
            var form = new AdjustAxis(null);
            form.ShowDialog();

            if (form.DialogResult ?? true)
            {
                // The sub-dialog builds the complete keyEvent itself, and it is added as given.
                MacroList.Items.Add(form.Function);

                SetIndent();

                if (MacroList.Items.Count > 0)
                    MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);
            }
        }

        private void FNChangeLightbarColor_Click(object sender, RoutedEventArgs e)
        {
            var form = new AdjustLightbarColor(null);
            form.ShowDialog();

            if (form.DialogResult ?? true)
            {
                MacroList.Items.Add(form.Function);
                SetIndent();

                if (MacroList.Items.Count > 0)
                    MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);
            }
        }

        private void FNChangeLightbarMode_Click(object sender, RoutedEventArgs e)
        {
            var form = new AdjustLightbarMode(null);
            form.ShowDialog();

            if (form.DialogResult ?? true)
            {
                MacroList.Items.Add(form.Function);
                SetIndent();

                if (MacroList.Items.Count > 0)
                    MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);
            }
        }

        private void FNSwitchProfile_Click(object sender, RoutedEventArgs e)
        {
            var form = new SelectProfile(null);
            form.ShowDialog();

            if (form.DialogResult ?? true)
            {
                // The selected profile is stored as the entry's text, with both flags true, so no
                // nesting level changes.
                MacroList.Items.Add(new keyEvent(ActionType.Function, FunctionType.ProfileChange, form.SelectedProfile, true, true));

                SetIndent();

                if (MacroList.Items.Count > 0)
                    MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);
            }
        }

        private void BNWaitForRetrigger_Click(object sender, RoutedEventArgs e)
        {
            // Like WaitForRelease, this is a flagless marker that leaves nesting unchanged.
            MacroList.Items.Add(new keyEvent(ActionType.Function, FunctionType.WaitForRetrigger, null, false, false));

            SetIndent();

            if (MacroList.Items.Count > 0)
                MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);

        }

        /// <summary>
        /// Unlike KeyboardKey, the button's Tag is used directly as the key code without
        /// keyToKeyCode, and PressType is ignored: the entry is always press-and-release.
        /// </summary>
        private void AddVirtualKey(object sender, RoutedEventArgs e)
        {
            //we add virtual key tags as our macro key codes
            MacroList.Items.Add(new keyEvent(ActionType.Keyboard, 0, (sender as Button).Tag.ToString(), true, true));
            SetIndent();

            if (MacroList.Items.Count > 0)
                MacroList.ScrollIntoView(MacroList.Items[MacroList.Items.Count - 1]);
        }
    }
}
