/*
 * Checks how Start takes controllers from the device layer's connected list. It covers which slot
 * each device lands in, the profile each slot loads, the exclusive flag passed down and the
 * controller report. Each test connects stub devices with DS4Devices.Connect before Start, on top
 * of the empty state TestBase leaves.
 */
using System.Linq;
using System.Xml.Linq;
using DS4Control;
using DS4Library;
using Xunit;

namespace Controllers.Tests
{
    public class ControllerTests : TestBase
    {
        [Fact]
        public void StartFillsTheSlotsWithTheirProfilesAndStopEmptiesThem()
        {
            Profile racing = new Profile();
            racing.LeftStickOffset = 5;
            racing.SaveProfileToXML("Racing");
            // Slot 0 has no active profile, and the offset check below shows it takes "Racing",
            // the profile set with setAProfile. Slot 1's "Missing" has no file, yet a profile with
            // that name is still loaded.
            Global.setAProfile(0, "Racing");
            Global.setActiveProfile(0, null);
            Global.setActiveProfile(1, "Missing");
            DS4Device ds4 = new DS4Device();
            DS3Device ds3 = new DS3Device();
            DS4Devices.Connect(ds4);
            DS4Devices.Connect(ds3);
            int raised = 0;
            System.EventHandler counter = (s, e) => raised++;
            Global.ControllerStatusChange += counter;

            Global.getControlRef().Start();

            // Devices fill the slots in the order they were connected, whether DS4 or DS3, so with
            // two devices slot 2 stays empty.
            Assert.Same(ds4, Global.getDeviceRef(0));
            Assert.Same(ds3, Global.getDeviceRef(1));
            Assert.Null(Global.getDeviceRef(2));
            Assert.Equal(5, Global.LoadedProfile[0].LeftStickOffset);
            Assert.Equal("Missing", Global.LoadedProfile[1].Name);
            // Start raised the event once for both controllers, and Stop raises it once more,
            // which makes 2 at the end.
            Assert.Equal(1, raised);

            Global.getControlRef().Stop();
            Global.ControllerStatusChange -= counter;

            Assert.Null(Global.getDeviceRef(0));
            Assert.Null(Global.getDeviceRef(1));
            Assert.Equal(2, raised);
        }

        [Fact]
        public void ExclusiveModeReachesTheDeviceLayer()
        {
            Global.setUseExclusiveMode(true);
            Global.getControlRef().Start();
            // Start hands the exclusive setting to findControllers, where the stub records it.
            // Starting a second time shows the setting is read anew on each Start.
            Assert.True(DS4Devices.isExclusiveMode);

            Global.setUseExclusiveMode(false);
            Global.getControlRef().Start();
            Assert.False(DS4Devices.isExclusiveMode);
        }

        [Fact]
        public void ControllerInfoListsTheConnectedControllers()
        {
            Global.setActiveProfile(1, "Pad");
            DS4Devices.Connect(new DS4Device { ConnectionType = ConnectionType.BT, Battery = 80, Charging = true });
            DS4Devices.Connect(new DS3Device { Battery = 40 });
            Global.getControlRef().Start();

            XElement info = XElement.Parse(Global.GetControllerInfoXML());

            // There is one Controller element per device, in connection order. Charging is written
            // in lower case as "true", and slot 1's Profile is its active name, "Pad".
            Assert.Equal(2, info.Elements("Controller").Count());
            XElement first = info.Element("Controller");
            Assert.Equal("DS4", first.Element("Type").Value);
            Assert.Equal("BT", first.Element("Connection").Value);
            Assert.Equal("80", first.Element("Battery").Value);
            Assert.Equal("true", first.Element("Charging").Value);
            XElement second = (XElement)first.NextNode;
            Assert.Equal("DS3", second.Element("Type").Value);
            Assert.Equal("Pad", second.Element("Profile").Value);
        }
    }
}
