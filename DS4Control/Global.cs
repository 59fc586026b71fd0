/*
 * Keeps the program's settings and each slot's profile state in static fields, saves them to and
 * loads them from Settings.xml under appdatapath, and builds XML text about settings, profiles and
 * connected controllers. A slot's profile name comes from activeProfile when that is set, and
 * otherwise from the file name in profilePath. LoadProfile turns that name into the Profile in
 * LoadedProfile, mapping "[Default]" and "[Auto Sense]" to defaultProfile. Device state lives in
 * the single ControlService. ControllerStatusChanged and AddLogEntry pass changes on to
 * subscribers through the two events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using DS4Library;
using Microsoft.Win32;

namespace DS4Control
{
    /// <summary>
    /// The program's settings, the profiles of the 4 controller slots, the connected devices and
    /// the log.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Holds Settings.xml and the Profiles folder.
        /// </summary>
        public static string appdatapath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Controllers");

        /// <summary>
        /// Only checkForUpdates starts true. These initial values match the fallbacks that Load
        /// uses.
        /// </summary>
        private static bool startMinimized, useExclusiveMode, checkForUpdates = true;
        private static string defaultProfile = "[Default]";
        private static string bgColor = "#FFFFFFFF";
        /// <summary>
        /// App runs CustomShellExec with CustomShellParams only when started with -shell and
        /// CustomShellExec is not empty.
        /// </summary>
        public static string CustomShellExec = "", CustomShellParams = "", MenuType = "", Theme = "";
        public static bool DisconnectControllersOnExit;
        // Not saved.
        public static bool notifyInfo, notifyWarning, notifyHException;

        /// <summary>
        /// Each slot's chosen profile, as the path of its file (or "[Default]").
        /// </summary>
        public static string[] profilePath = { "[Default]", "[Default]", "[Default]", "[Default]" };
        /// <summary>
        /// A null entry means the slot's name is taken from profilePath. Load resets every entry to
        /// null so that freshly read paths take effect.
        /// </summary>
        private static string[] activeProfile = new string[4];
        /// <summary>
        /// Every slot starts with a blank Profile, so ProfileUpdate and GetControllerInfoXML can
        /// read Name before any profile is loaded.
        /// </summary>
        public static Profile[] LoadedProfile = { new Profile(), new Profile(), new Profile(), new Profile() };

        /// <summary>
        /// This is the one ControlService, reached through getControlRef and getDeviceRef.
        /// </summary>
        private static readonly ControlService control = new ControlService();
        public static event EventHandler ControllerStatusChange;

        public static List<LogEntry> DebugLog = new List<LogEntry>();
        public static event EventHandler<WriteToLogEventArgs> WriteToLog;
        public static bool ShuttingDown;

        public static User ActiveUser;
        public static Game ActiveGame;

        public static void setStartMinimized(bool value) { startMinimized = value; }
        public static bool getStartMinimized() { return startMinimized; }
        public static void setUseExclusiveMode(bool value) { useExclusiveMode = value; }
        public static bool getUseExclusiveMode() { return useExclusiveMode; }
        public static void setCheckForUpdates(bool value) { checkForUpdates = value; }
        /// <summary>
        /// The slots on "[Default]" or "[Auto Sense]" load the new default at once.
        /// </summary>
        public static void setDefaultProfile(string name)
        {
            // The field is set before the loop, so each LoadProfile call below already maps to the
            // new name.
            defaultProfile = name;
            for (int slot = 0; slot < LoadedProfile.Length; slot++)
            {
                // A profilePath of "[Default]" has no extension, so getActiveProfile returns it
                // unchanged and this test matches.
                if (getActiveProfile(slot) == "[Default]" || getActiveProfile(slot) == "[Auto Sense]")
                    LoadProfile(slot);
            }
        }

        public static string getDefaultProfile() { return defaultProfile; }

        /// <summary>
        /// The colour is kept as text, so that this class holds no WPF object.
        /// </summary>
        public static System.Windows.Media.Brush BGBrush
        {
            // The stored text is parsed on each read, so every read returns a new brush.
            // "#FFFFFFFF" gives opaque white.
            get { return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(bgColor)); }
            // Any brush other than a SolidColorBrush fails the cast. Color.ToString gives
            // "#AARRGGBB", which the getter parses back.
            set { bgColor = ((System.Windows.Media.SolidColorBrush)value).Color.ToString(); }
        }

        public static string getApplicationFolder()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        private const string RunKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        private static string RunCommand
        {
            // This is the quoted path of the entry assembly. StartWithWindows compares registry
            // values with this exact string.
            get { return "\"" + Assembly.GetEntryAssembly().Location + "\""; }
        }

        /// <summary>
        /// Whether a value under the per-user Run key starts this program, whatever its name.
        /// </summary>
        public static bool StartWithWindows
        {
            get
            {
                // The key is opened read-only. A missing key reads as false.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey, false))
                    return key != null && key.GetValueNames().Any(n => key.GetValue(n) as string == RunCommand);
            }
            set
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    // Every value holding this command is deleted, whatever its name. Turning the
                    // setting on therefore leaves exactly one such value, and turning it off
                    // leaves none.
                    foreach (string name in key.GetValueNames().Where(n => key.GetValue(n) as string == RunCommand))
                        key.DeleteValue(name, false);
                    if (value)
                        key.SetValue(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location), RunCommand);
                }
            }
        }

        private static string SettingsFile
        {
            get { return Path.Combine(appdatapath, "Settings.xml"); }
        }

        public static string GetSettingsXML()
        {
            // Controller1 to Controller4 come from profilePath in slot order. Load reads back the
            // same element names and parses the booleans that XElement writes.
            return new XElement("Settings",
                new XElement("StartMinimized", startMinimized),
                new XElement("UseExclusiveMode", useExclusiveMode),
                new XElement("CheckForUpdates", checkForUpdates),
                new XElement("DefaultProfile", defaultProfile),
                profilePath.Select((path, slot) => new XElement("Controller" + (slot + 1), path)),
                new XElement("CustomShellExec", CustomShellExec),
                new XElement("CustomShellParams", CustomShellParams),
                new XElement("MenuType", MenuType),
                new XElement("Theme", Theme),
                new XElement("BGColor", bgColor),
                new XElement("DisconnectControllersOnExit", DisconnectControllersOnExit)).ToString();
        }

        public static void Save()
        {
            // Creating the folder first lets the first save succeed when appdatapath does not yet
            // exist.
            Directory.CreateDirectory(appdatapath);
            File.WriteAllText(SettingsFile, GetSettingsXML());
        }

        public static void Load()
        {
            // With no settings file, the in-memory values are kept as they are.
            if (!File.Exists(SettingsFile))
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(SettingsFile);
            // A missing element falls back to the same default as the field. Text that is present
            // but not a boolean makes bool.Parse throw.
            startMinimized = bool.Parse(XMLHelper.GetXMLValue(doc, "/Settings/StartMinimized", "false"));
            useExclusiveMode = bool.Parse(XMLHelper.GetXMLValue(doc, "/Settings/UseExclusiveMode", "false"));
            checkForUpdates = bool.Parse(XMLHelper.GetXMLValue(doc, "/Settings/CheckForUpdates", "true"));
            defaultProfile = XMLHelper.GetXMLValue(doc, "/Settings/DefaultProfile", "[Default]");
            for (int slot = 0; slot < profilePath.Length; slot++)
            {
                profilePath[slot] = XMLHelper.GetXMLValue(doc, "/Settings/Controller" + (slot + 1), "[Default]");
                activeProfile[slot] = null;
            }
            CustomShellExec = XMLHelper.GetXMLValue(doc, "/Settings/CustomShellExec", "");
            CustomShellParams = XMLHelper.GetXMLValue(doc, "/Settings/CustomShellParams", "");
            MenuType = XMLHelper.GetXMLValue(doc, "/Settings/MenuType", "");
            Theme = XMLHelper.GetXMLValue(doc, "/Settings/Theme", "");
            bgColor = XMLHelper.GetXMLValue(doc, "/Settings/BGColor", "#FFFFFFFF");
            DisconnectControllersOnExit = bool.Parse(XMLHelper.GetXMLValue(doc, "/Settings/DisconnectControllersOnExit", "false"));
        }

        public static void setAProfile(int slot, string name)
        {
            // The full path is stored. For example, "Racing" becomes
            // appdatapath\Profiles\Racing.xml, which getActiveProfile reduces back to "Racing".
            profilePath[slot] = Path.Combine(appdatapath, "Profiles", name + ".xml");
        }

        public static void setActiveProfile(int slot, string name)
        {
            // This name overrides the one taken from profilePath until Load clears it.
            activeProfile[slot] = name;
        }

        private static string getActiveProfile(int slot)
        {
            // With no active name and a path of ...\Profiles\Racing.xml, this returns "Racing".
            return activeProfile[slot] ?? Path.GetFileNameWithoutExtension(profilePath[slot]);
        }

        /// <summary>
        /// "[Default]" and "[Auto Sense]" load the default profile.
        /// </summary>
        public static void LoadProfile(int slot)
        {
            string name = getActiveProfile(slot);
            if (name == "[Default]" || name == "[Auto Sense]")
                name = defaultProfile;
            // Profile.Load returns a blank profile of that name when no file exists, so the slot
            // is never left null.
            LoadedProfile[slot] = Profile.Load(name);
        }

        /// <summary>
        /// Reloads the slots on that profile, chosen or as the default, and tells Home.
        /// </summary>
        public static void ProfileUpdate(object sender, string name)
        {
            for (int slot = 0; slot < LoadedProfile.Length; slot++)
            {
                // Matching on the loaded profile's name as well also reloads slots on "[Default]"
                // whose default is this profile.
                if (getActiveProfile(slot) == name || LoadedProfile[slot].Name == name)
                    LoadProfile(slot);
            }
            // The event is raised once, after all slots have been checked.
            ControllerStatusChanged(sender);
        }

        public static string GetProfilesXML()
        {
            string dir = Path.Combine(appdatapath, "Profiles");
            // If there is no Profiles folder, no Profile elements are written, but the four
            // Controller elements still are.
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml") : new string[0];
            return new XElement("Profiles",
                files.Select(file => new XElement("Profile", Path.GetFileNameWithoutExtension(file))),
                profilePath.Select((path, slot) => new XElement("Controller", new XAttribute("slot", slot + 1), Path.GetFileNameWithoutExtension(path)))).ToString();
        }

        public static ControlService getControlRef()
        {
            return control;
        }

        /// <summary>
        /// The slot's DS4Device or DS3Device, or null.
        /// </summary>
        public static object getDeviceRef(int slot)
        {
            // A slot outside 0–3 throws IndexOutOfRangeException.
            return control.Devices[slot];
        }

        public static void ControllerStatusChanged(object sender)
        {
            ControllerStatusChange?.Invoke(sender, EventArgs.Empty);
        }

        public static string GetControllerInfoXML()
        {
            var controllers = new XElement("Controllers");
            for (int slot = 0; slot < 4; slot++)
            {
                object device = getDeviceRef(slot);
                DS4Device ds4 = device as DS4Device;
                DS3Device ds3 = device as DS3Device;
                // Empty slots and devices of any other type are left out of the XML.
                if (ds4 == null && ds3 == null)
                    continue;
                controllers.Add(new XElement("Controller", new XAttribute("slot", slot + 1),
                    new XElement("Type", ds4 != null ? "DS4" : "DS3"),
                    new XElement("Connection", ds4 != null ? ds4.ConnectionType.ToString() : "USB"),
                    new XElement("Battery", ds4 != null ? ds4.Battery : ds3.Battery),
                    new XElement("Charging", ds4 != null ? ds4.Charging : ds3.Charging),
                    new XElement("Profile", LoadedProfile[slot].Name)));
            }
            return controllers.ToString();
        }

        internal static void AddLogEntry(LogEntry entry)
        {
            // The lock covers only the append. The event is raised outside it, on the caller's
            // thread.
            lock (DebugLog)
                DebugLog.Add(entry);
            WriteToLog?.Invoke(null, new WriteToLogEventArgs(entry));
        }
    }

    public class Game
    {
        public string ID;
    }
}
