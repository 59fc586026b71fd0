using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace DS4Control
{
    /// <summary>
    /// The inputs of a controller, which a profile maps and which trigger macros.
    /// </summary>
    public enum DS4Controls
    {
        Cross, Circle, Square, Triangle, L1, R1, L2, R2, L3, R3,
        LXNeg, LXPos, LYNeg, LYPos, RXNeg, RXPos, RYNeg, RYPos,
        DpadUp, DpadDown, DpadLeft, DpadRight, Share, Options, PS, Touchpad
    }

    public static class Macros
    {
        /// <summary>
        /// Keyboard is a key sent by key code, DirectInput a key sent by scancode.
        /// </summary>
        public enum ActionType { Controller, Keyboard, DirectInput, Mouse, None, Action, Function }

        public enum FunctionType { Start = 0, Toggle, Pause, WaitForRelease, WaitForRetrigger, LoopBegin, LoopEnd, ProfileChange, AdjustAxis, LightbarColor, LightbarMode }

        /// <summary>
        /// One action: a key, button or mouse event, or a function with its value.
        /// </summary>
        public class keyEvent
        {
            public ActionType ActionType { get; set; }
            public FunctionType FunctionType { get; set; }
            public string Value { get; set; }
            public bool Press { get; set; }
            public bool Release { get; set; }

            [XmlIgnore]
            public int NestLevel { get; set; }

            public keyEvent()
            {
            }

            public keyEvent(ActionType actionType, FunctionType functionType, string value, bool press, bool release)
            {
                ActionType = actionType;
                FunctionType = functionType;
                Value = value;
                Press = press;
                Release = release;
            }

            /// <summary>
            /// The text of a macro's list, indented by NestLevel.
            /// </summary>
            public string Text
            {
                get { return new string(' ', NestLevel * 4) + ToString(); }
            }

            public override string ToString()
            {
                string what = ActionType == ActionType.Function ? FunctionType + " " + Value : ActionType + " " + Value;
                return (Press && !Release ? "Press " : !Press && Release ? "Release " : "") + what.TrimEnd();
            }
        }

        public class Macro
        {
            public List<keyEvent> Commands = new List<keyEvent>();
            public List<DS4Controls> Triggers = new List<DS4Controls>();
            public List<DS4Controls> Exclude = new List<DS4Controls>();
        }

        private static readonly Dictionary<string, Keys> captions = new Dictionary<string, Keys>
        {
            { "Esc", Keys.Escape }, { "`", Keys.Oemtilde }, { "-", Keys.OemMinus }, { "=", Keys.Oemplus },
            { "Backspace", Keys.Back }, { "[", Keys.OemOpenBrackets }, { "]", Keys.OemCloseBrackets },
            { "\\", Keys.OemPipe }, { ";", Keys.OemSemicolon }, { "'", Keys.OemQuotes }, { ",", Keys.Oemcomma },
            { ".", Keys.OemPeriod }, { "/", Keys.OemQuestion }, { "LShift", Keys.LShiftKey }, { "RShift", Keys.RShiftKey },
            { "LCtrl", Keys.LControlKey }, { "RCtrl", Keys.RControlKey }, { "LAlt", Keys.LMenu }, { "RAlt", Keys.RMenu },
            { "NumPadEnter", Keys.Enter }
        };

        /// <summary>
        /// The key of a key caption of the Mapping and MacroBuilder dialogs; Keys.None for an
        /// unknown caption.
        /// </summary>
        public static Keys keyToKeyCode(string caption)
        {
            Keys key;
            if (captions.TryGetValue(caption, out key))
                return key;
            if (caption.Length == 1 && char.IsDigit(caption[0]))
                caption = "D" + caption;
            if (!char.IsDigit(caption[0]) && Enum.TryParse(caption, out key))
                return key;
            return Keys.None;
        }
    }
}
