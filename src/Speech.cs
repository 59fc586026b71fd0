/*
 * Sets up speech recognition for three color words. The constructor builds a grammar with the
 * single choice red, green or blue, loads it into a SpeechRecognizer, and registers a handler that
 * shows each recognized phrase in a message box.
 */
using System;
using System.Windows;
using System.Speech.Recognition;
using System.Speech.Synthesis;

namespace InputMapper
{
    public class Speech
    {
        public Speech()
        {
            SpeechRecognizer Recognizer = new SpeechRecognizer();

            //Create and load a grammar.   
            Choices colors = new Choices();
            colors.Add(new string[] { "red", "green", "blue" });

            GrammarBuilder gb = new GrammarBuilder();
            gb.Append(colors);

            Grammar g = new Grammar(gb);
            Recognizer.LoadGrammar(g);

            // Register a handler for the SpeechRecognized event.  
            Recognizer.SpeechRecognized += new EventHandler<SpeechRecognizedEventArgs>(Recognizer_SpeechRecognized);
        }

        /// <summary>
        /// Raised for each phrase matched against the color grammar.
        /// </summary>
        void Recognizer_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            MessageBox.Show("Speech recognized: " + e.Result.Text);
        }
    }
}
