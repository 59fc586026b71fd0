using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using static DS4Control.Macros;

namespace DS4Control
{
    /// <summary>
    /// A controller profile, saved as Profiles/&lt;name&gt;.xml under Global.appdatapath.
    /// </summary>
    public class Profile
    {
        [XmlIgnore]
        public string Name = "";

        /// <summary>
        /// The action of each input, indexed by DS4Controls; null where the input keeps its own.
        /// </summary>
        public keyEvent[] Mappings = new keyEvent[Enum.GetValues(typeof(DS4Controls)).Length];
        public List<Macro> MacroList = new List<Macro>();
        public string LightbarColor = "#FF0000FF";
        public double LeftStickOffset, RightStickOffset;

        private static string FileOf(string name)
        {
            return Path.Combine(Global.appdatapath, "Profiles", name + ".xml");
        }

        public void SaveProfileToXML(string name)
        {
            Name = name;
            Directory.CreateDirectory(Path.GetDirectoryName(FileOf(name)));
            using (StreamWriter writer = new StreamWriter(FileOf(name)))
                new XmlSerializer(typeof(Profile)).Serialize(writer, this);
        }

        /// <summary>
        /// A name with no file gives a new blank profile of that name.
        /// </summary>
        public static Profile Load(string name)
        {
            Profile profile = new Profile();
            if (File.Exists(FileOf(name)))
            {
                using (FileStream reader = File.OpenRead(FileOf(name)))
                    profile = (Profile)new XmlSerializer(typeof(Profile)).Deserialize(reader);
            }
            profile.Name = name;
            return profile;
        }
    }
}
