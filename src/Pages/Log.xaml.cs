/*
 * Displays the shared debug log in a list, filtered by a minimum level taken from the FilterLevel
 * selection index. SetFilterLevel refills the list from Global.DebugLog and subscribes NewEntry to
 * Global.WriteToLog. NewEntry then appends matching entries as they arrive, marshalling to the UI
 * thread when called from elsewhere. The handler is removed when the page unloads or once the
 * program is shutting down. Two buttons export the whole unfiltered log to a file or copy it to
 * the clipboard, optionally wrapped for forum posting.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using DS4Control;

namespace InputMapper.Pages
{
    /// <summary>
    /// Interaction logic for Log.xaml
    /// </summary>
    public partial class Log : Page
    {
        public Log()
        {
            InitializeComponent();
            SetFilterLevel(1);
        }

        public void NewEntry(object sender, WriteToLogEventArgs e)
        {
            // During shutdown the handler detaches itself and drops the entry instead of touching
            // the UI.
            if(Global.ShuttingDown)
            {
                Global.WriteToLog -= NewEntry;
                return;
            }

            if (LogList.Dispatcher.CheckAccess())
            {
                // The selection index serves as the threshold, so index 2 shows entries of level 2
                // and above, the same rule SetFilterLevel applies.
                if (e.LogData.Level >= FilterLevel.SelectedIndex)
                {
                    LogList.Items.Add(e.LogData);
                    if (LogList.Items.Count > 0)
                        LogList.ScrollIntoView(LogList.Items[LogList.Items.Count - 1]);
                }
            }
            else
            {
                // BeginInvoke queues the call without waiting, so the logging thread is not
                // blocked. The queued call re-enters NewEntry on the UI thread and repeats the
                // shutdown check.
                LogList.Dispatcher.BeginInvoke((Action)(() =>
                {
                    NewEntry(sender,e);
                }));
                
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.WriteToLog -= NewEntry;
        }

        void SetFilterLevel(int level)
        {
            if (LogList != null)
            {
                // Removing the handler before adding it at the end keeps exactly one NewEntry
                // subscription however often the filter changes; removing an unsubscribed handler
                // does nothing.
                Global.WriteToLog -= NewEntry;
                LogList.Items.Clear();
                foreach (LogEntry i in Global.DebugLog)
                {
                    if (i.Level >= level)
                    {
                        LogList.Items.Add(i);
                    }
                }
                if (LogList.Items.Count > 0)
                    LogList.ScrollIntoView(LogList.Items[LogList.Items.Count - 1]);
                Global.WriteToLog += NewEntry;
            }
        }

        private void FilterLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetFilterLevel(FilterLevel.SelectedIndex);
        }

        private void BNExportLog_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog oDialog = new System.Windows.Forms.SaveFileDialog();
            oDialog.Filter = "Log files (*.log)|*.log";
            oDialog.FilterIndex = 0;

            oDialog.RestoreDirectory = true;
            if (oDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Exports every entry whatever the filter is set to, one line per entry, using
                // each entry's ToString.
                using (StreamWriter outputFile = new StreamWriter(oDialog.FileName))
                {
                    foreach (LogEntry i in Global.DebugLog)
                    {
                        outputFile.WriteLine(i);
                    }
                }
                Trace.TraceInformation("Log saved to " + oDialog.FileName);
            }
        }

        private void BNCopyLog_Click(object sender, RoutedEventArgs e)
        {
            // Joins all entries, unfiltered, one per line.
            string log = String.Join(Environment.NewLine, Global.DebugLog);
            if(MessageBox.Show(@"If you are copying the log for forum use we can format it for you so it can be pasted directly into the forum reply" + Environment.NewLine + Environment.NewLine + "Do you wish to format the copied log?","Format for forum use?",MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Choosing Yes wraps the text in forum spoiler and code tags.
                log = "[spoiler][code]" + Environment.NewLine + log + Environment.NewLine + "[/code][/spoiler]";
            }
            Clipboard.SetText(log);
            Trace.TraceInformation("Log coppied to clipboard");
        }
    }
}
