/*
 * Tests saved camera settings: reordering and deleting saved cameras, choosing between the local
 * and world address from the current Wi-Fi, and matching a camera's Wi-Fi name to a quoted SSID.
 * The first test writes four cameras straight into the Camera preferences. Order is read back by
 * building a camParam for each index.
 */
using System.Linq;
using AlarmDevice;
using Android.Content;
using Xunit;

namespace AlarmPTZ.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void MoveAndDeleteReorderTheSavedCameras()
        {
            var app = Host.NewApp();
            var preferences = app.GetSharedPreferences("Camera", FileCreationMode.Private);
            // Saves A, B, C and D at indexes 0 to 3.
            foreach (var (name, nb) in new[] { "A", "B", "C", "D" }.Select((name, nb) => (name, nb)))
                new IOSignal(app, nb) { name = name }.save(preferences, nb);
            var uuidA = new camParam(app, 0).uuid;
            string order() => string.Concat(Enumerable.Range(0, camParam.GetNumberOfCamera(app)).Select(nb => new camParam(app, nb).name));

            // The entry at 3 (D) is taken out and put in at 1, so ABCD becomes ADBC. The second
            // move turns ADBC into DBAC.
            IOSignal.Move(app, 3, 1);
            Assert.Equal("ADBC", order());
            IOSignal.Move(app, 0, 2);
            Assert.Equal("DBAC", order());
            // The uuid moves with its camera, so A keeps its uuid at its new index.
            Assert.Equal(uuidA, new camParam(app, 2).uuid);
            // Deleting index 1 (B) moves later cameras up: DBAC becomes DAC. Deleting index 2 then
            // removes C.
            IOSignal.Delete(app, 1);
            Assert.Equal("DAC", order());
            IOSignal.Delete(app, 2);
            Assert.Equal("DA", order());
        }

        [Fact]
        public void TheCameraLoadsThroughItsLocalAddressOnItsOwnWifiOnly()
        {
            // The extra httpsG0 flag is expected to make the world address use https.
            var main = Host.Start(Host.Cam(0, "Door", more: "<boolean name='httpsG0' value='true' />"));
            var view = main.View(0);

            Host.Connect("home");
            // On the camera's own Wi-Fi ("home") the local address is loaded. On another Wi-Fi the
            // world address is loaded.
            Assert.Equal("http://cam.lan/Door", view.Loaded.Last(u => u.StartsWith("http")));
            Host.Connect("office");
            Assert.Equal("https://world.example/Door", view.Loaded.Last(u => u.StartsWith("http")));
            var count = view.Loaded.Count;
            // A repeated report for the same Wi-Fi must not reload anything, so the count of sent
            // URLs stays the same.
            Host.Connect("office");
            Assert.Equal(count, view.Loaded.Count);
        }

        [Theory]
        [InlineData("home", "\"home\"", true)]
        [InlineData("home", "\"office\"", false)]
        [InlineData("home", null, false)]
        [InlineData("", "\"\"", false)]
        public void CheckLocalSsiMatchesTheQuotedWifiName(string camSsid, string wifiSsid, bool local)
        {
            // The Wi-Fi name arrives in quotes. A null name, or an empty camera SSID even against
            // a quoted empty name, gives false.
            Assert.Equal(local, Settings.CheckLocalSsi(camSsid, wifiSsid));
        }
    }
}
