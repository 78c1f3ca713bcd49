using CassyDevice;
using Xunit;

namespace PelvoTia.Tests.Phone
{
    /// <summary>
    /// The start: MainActivity launched by the phone stand-in as the README starts it.
    /// </summary>
    [Collection("UDP 9001")]
    public class StartTests
    {
        /// <summary>
        /// Each case pairs a locale with the device list's heading in that language.
        /// </summary>
        [Theory]
        [InlineData("en-US", "Available devices")]
        [InlineData("de-DE", "Verfügbare Geräte")]
        public void MainPageComesUpAndFindsDevices(string locale, string availableDevices)
        {
            using (var phone = new Phone(locale))
            using (var device = new CassyStandIn(3, 1, "Beside"))
            {
                string screen = phone.Screen();
                Assert.StartsWith("CassyPage", screen);
                foreach (string part in new[] { "Stoppuhr-stop.png", "IconButton #time", "IconButton #share", "CASSYIOsDisplay #cassyios", "MenuLayout #view", "wifi-off.png", "help-off.png" })
                    Assert.Contains(part, screen);
                // The device starts only after the first screen check, so the listing must come
                // from the running search.
                device.Start();
                screen = phone.WaitFor("Beside (Sensor-CASSY 2)");
                Assert.NotNull(screen);
                Assert.Contains(availableDevices, screen);
            }
        }
    }
}
