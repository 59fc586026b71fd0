// Stand-in for Updater.exe, the separate updater program that the Settings page's "Configure
// updater" button starts with "/configure". The updater is not part of this program: this one only
// says so and names the arguments it was started with.
using System.Windows.Forms;

namespace Updater
{
    static class Program
    {
        static void Main(string[] args)
        {
            MessageBox.Show("This stands in for the updater, which is not part of this program.\n" +
                "Started with: " + (args.Length == 0 ? "(no arguments)" : string.Join(" ", args)),
                "Updater");
        }
    }
}
