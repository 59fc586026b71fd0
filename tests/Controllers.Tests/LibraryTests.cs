/*
 * Round-trip and conversion checks on the shared library. They cover settings saved and loaded by
 * Global, profile XML, how a slot's profile follows the default, reloads after an edit, key
 * captions, RGB/HSV conversion, duplicate file names and XPath lookups with a fallback. Each test
 * works in TestBase's fresh folder, so no test sees another test's files.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DS4Control;
using Xunit;
using static DS4Control.Macros;

namespace Controllers.Tests
{
    public class LibraryTests : TestBase
    {
        [Fact]
        public void SettingsSavedAreLoadedBack()
        {
            // Each setting is set, saved and then changed in memory before Load, so an assertion
            // can pass only if the value came back from the saved settings.
            Global.setStartMinimized(true);
            Global.setUseExclusiveMode(true);
            Global.setDefaultProfile("Racing");
            Global.setAProfile(2, "Shooter");
            Global.CustomShellExec = "shell.exe";
            Global.CustomShellParams = "-x";
            Global.DisconnectControllersOnExit = true;
            Global.Save();

            Global.setStartMinimized(false);
            Global.setUseExclusiveMode(false);
            Global.setDefaultProfile("[Default]");
            Global.setAProfile(2, "[Default]");
            Global.CustomShellExec = "";
            Global.DisconnectControllersOnExit = false;
            Global.Load();

            Assert.True(Global.getStartMinimized());
            Assert.True(Global.getUseExclusiveMode());
            Assert.Equal("Racing", Global.getDefaultProfile());
            // profilePath keeps a file path for the slot, so only the file name without its
            // extension is compared.
            Assert.Equal("Shooter", Path.GetFileNameWithoutExtension(Global.profilePath[2]));
            Assert.Equal("shell.exe", Global.CustomShellExec);
            Assert.Equal("-x", Global.CustomShellParams);
            Assert.True(Global.DisconnectControllersOnExit);
        }

        [Fact]
        public void ProfileIsSavedAndLoadedBack()
        {
            Profile profile = new Profile();
            // Only Cross gets a mapping, and Circle is left unset to check that an unmapped
            // control is still null after loading.
            profile.Mappings[(int)DS4Controls.Cross] = new keyEvent(ActionType.Keyboard, FunctionType.Start, "A", true, true);
            Macro macro = new Macro();
            macro.Commands.Add(new keyEvent(ActionType.Function, FunctionType.Pause, "0.5", false, false));
            macro.Triggers.Add(DS4Controls.L1);
            macro.Exclude.Add(DS4Controls.R1);
            profile.MacroList.Add(macro);
            profile.LightbarColor = "#FF102030";
            // -3.5 and 2.25 are exact in binary floating point, so exact equality holds after the
            // save and load.
            profile.LeftStickOffset = -3.5;
            profile.RightStickOffset = 2.25;
            profile.SaveProfileToXML("Mine");

            Profile loaded = Profile.Load("Mine");

            // The Profile saved was never given a name, yet the loaded one carries "Mine", the
            // name it was saved and loaded under.
            Assert.Equal("Mine", loaded.Name);
            Assert.Equal(ActionType.Keyboard, loaded.Mappings[(int)DS4Controls.Cross].ActionType);
            Assert.Equal("A", loaded.Mappings[(int)DS4Controls.Cross].Value);
            Assert.Null(loaded.Mappings[(int)DS4Controls.Circle]);
            Assert.Equal(FunctionType.Pause, loaded.MacroList[0].Commands[0].FunctionType);
            Assert.Equal("0.5", loaded.MacroList[0].Commands[0].Value);
            Assert.Equal(DS4Controls.L1, Assert.Single(loaded.MacroList[0].Triggers));
            Assert.Equal(DS4Controls.R1, Assert.Single(loaded.MacroList[0].Exclude));
            Assert.Equal("#FF102030", loaded.LightbarColor);
            Assert.Equal(-3.5, loaded.LeftStickOffset);
            Assert.Equal(2.25, loaded.RightStickOffset);
        }

        [Fact]
        public void ProfilesOnTheDefaultFollowItAndAMissingFileGivesABlankProfile()
        {
            Profile saved = new Profile();
            saved.LeftStickOffset = 7;
            saved.SaveProfileToXML("Saved");

            // With both the active and the default profile set to "[Default]", the slot gets a
            // blank profile named "[Default]".
            Global.setDefaultProfile("[Default]");
            Global.setActiveProfile(0, "[Default]");
            Global.LoadProfile(0);
            Assert.Equal("[Default]", Global.LoadedProfile[0].Name);
            Assert.Equal(0, Global.LoadedProfile[0].LeftStickOffset);

            // A slot on "[Auto Sense]" follows the default profile. Changing the default alone
            // reloads the slot, since no LoadProfile call comes before the check, so the offset 7
            // comes from "Saved".
            Global.setActiveProfile(0, "[Auto Sense]");
            Global.setDefaultProfile("Saved");
            Assert.Equal(7, Global.LoadedProfile[0].LeftStickOffset);

            // A name with no file behind it gives a blank profile that keeps that name.
            Global.setActiveProfile(0, "Gone");
            Global.LoadProfile(0);
            Assert.Equal("Gone", Global.LoadedProfile[0].Name);
            Assert.Equal(0, Global.LoadedProfile[0].LeftStickOffset);
        }

        [Fact]
        public void ProfileUpdateReloadsTheSlotsOfThatProfile()
        {
            // Slot 1 names "Edited" directly, slot 3 reaches it through the default, and slot 2
            // uses "Other". Both files are written after the slots were loaded, so every slot
            // starts out blank.
            Global.setActiveProfile(1, "Edited");
            Global.setActiveProfile(2, "Other");
            Global.setActiveProfile(3, "[Default]");
            Global.setDefaultProfile("Edited");
            Global.LoadProfile(1);
            Global.LoadProfile(2);
            Profile edited = new Profile();
            edited.RightStickOffset = 4;
            edited.SaveProfileToXML("Edited");
            Profile other = new Profile();
            other.RightStickOffset = 9;
            other.SaveProfileToXML("Other");
            int raised = 0;
            System.EventHandler counter = (s, e) => raised++;
            Global.ControllerStatusChange += counter;

            // ProfileUpdate reloads slots 1 and 3 with offset 4 and raises ControllerStatusChange
            // once. Slot 2 keeps its old blank load even though "Other" now holds offset 9.
            Global.ProfileUpdate(this, "Edited");
            Global.ControllerStatusChange -= counter;

            Assert.Equal(4, Global.LoadedProfile[1].RightStickOffset);
            Assert.Equal(4, Global.LoadedProfile[3].RightStickOffset);
            Assert.Equal(0, Global.LoadedProfile[2].RightStickOffset);
            Assert.Equal(1, raised);
        }

        /// <summary>
        /// Letters and names such as "PageUp" or "NumPad7" map to the Keys member of that name, and
        /// a digit maps to its D key. "[" maps to OemOpenBrackets, "LShift" to LShiftKey, and an
        /// unknown caption gives Keys.None.
        /// </summary>
        [Theory]
        [InlineData("Q", Keys.Q)]
        [InlineData("7", Keys.D7)]
        [InlineData("[", Keys.OemOpenBrackets)]
        [InlineData("LShift", Keys.LShiftKey)]
        [InlineData("NumPad7", Keys.NumPad7)]
        [InlineData("PageUp", Keys.PageUp)]
        [InlineData("Nothing", Keys.None)]
        public void KeyCaptionsGiveTheirKeys(string caption, Keys key)
        {
            Assert.Equal(key, keyToKeyCode(caption));
        }

        [Fact]
        public void ColorsGoToHsvAndBack()
        {
            double h, s, v;
            // For RGB (200, 100, 50), the maximum is 200 and the minimum 50, so V = 200/255 and S
            // = (200-50)/200 = 0.75. Red is the maximum, so H = 60 × (100-50)/(200-50) = 20
            // degrees.
            ColorConversion.ColorToHSV(System.Drawing.Color.FromArgb(200, 100, 50), out h, out s, out v);

            // The third argument is the number of decimal places compared, while the colour
            // converted back must match byte for byte.
            Assert.Equal(20, h, 3);
            Assert.Equal(0.75, s, 3);
            Assert.Equal(200 / 255d, v, 3);
            System.Drawing.Color back = ColorConversion.ColorFromHSV(h, s, v);
            Assert.Equal(new[] { 200, 100, 50 }, new int[] { back.R, back.G, back.B });
        }

        [Fact]
        public void DuplicationFilenameIsThePathOrTheFirstFreeNumber()
        {
            // With no file at the path, the path itself comes back. Once the file and "(1)" both
            // exist, the first free number, "(2)", is used.
            string path = Path.Combine(folder, "New Profile.xml");
            Assert.Equal(path, FileHandeling.GetDuplicationFilename(path));

            File.WriteAllText(path, "");
            File.WriteAllText(Path.Combine(folder, "New Profile (1).xml"), "");
            Assert.Equal(Path.Combine(folder, "New Profile (2).xml"), FileHandeling.GetDuplicationFilename(path));
        }

        [Fact]
        public void XmlValueIsTheNodeTextOrTheFallback()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<a><b>text</b></a>");

            // An XPath that finds a node gives its text, and one that finds nothing, such as /a/c,
            // gives the fallback.
            Assert.Equal("text", XMLHelper.GetXMLValue(doc, "/a/b", "none"));
            Assert.Equal("none", XMLHelper.GetXMLValue(doc, "/a/c", "none"));
        }
    }
}
