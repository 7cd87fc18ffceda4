/*
 * Tests the activity's life cycle: the first connectivity report tiles and loads the cameras, an
 * offline report shows the no-Wi-Fi image, a restart drops cameras that were turned off, and
 * finishing the activity sends a final script to the remaining pages.
 */
using System.Linq;
using Android.Content;
using Xunit;

namespace AlarmPTZ.Tests
{
    public class StartTests
    {
        [Fact]
        public void TwoCamerasAreTiledAndLoadedOnTheFirstConnectivityReport()
        {
            var main = Host.Start(Host.Cam(0, "Entrance"), Host.Cam(1, "Garden"));
            Host.Connect("office");

            Assert.Equal(2, main.layout.ChildCount);
            foreach (var (view, top) in new[] { (main.View(0), 0), (main.View(1), 960) })
            {
                Assert.Equal((0, top, 1080, 960), (view.Left, view.Top, view.Width, view.Height));
                // Each page is expected to get exactly three entries in order: the world URL for
                // the "office" Wi-Fi, the density, then the page size and scale.
                Assert.Equal(new[] { $"http://world.example/{view.name}", "javascript:updateDensity('3')", "javascript:PageFinishedScale('1080','960','True')" }, view.Loaded);
                Assert.Contains("<title>AlarmPTZ camera</title>", view.Html);
            }
        }

        [Fact]
        public void OfflinePageShowsNoWifi()
        {
            var main = Host.Start(Host.Cam(0, "Entrance"));
            // The report says there is no connection, so the page gets an error image instead of a
            // camera URL.
            Host.Connect("office", connected: false);

            Assert.Equal("javascript:imageError(\"nowifi.jpg\")", main.View(0).Loaded.Last());
        }

        [Fact]
        public void CamerasSwitchedOffAreRemovedAndRequestsStopWithTheActivity()
        {
            var main = Host.Start(Host.Cam(0, "Entrance"), Host.Cam(1, "Garden"));
            Host.Connect("office");
            var garden = main.View(1);
            // Turns off camera 1's useConfig in the saved settings before the activity is started
            // again.
            var cam = new IOSignal(main, 1) { useConfig = false };
            cam.save(main, cam.fullclassname);

            // The SingleTop restart reaches the running activity, which is expected to drop
            // Garden. Entrance then fills the full 1080×1920.
            main.StartActivity(new Intent(main, typeof(MainActivity)).AddFlags(ActivityFlags.SingleTop));
            Assert.Equal(1, main.layout.ChildCount);
            Assert.Equal(("Entrance", 0, 0, 1080, 1920), (main.View(0).name, main.View(0).Left, main.View(0).Top, main.View(0).Width, main.View(0).Height));
            // The removed view is expected to be sent about:blank.
            Assert.Equal("about:blank", garden.Loaded.Last());

            main.Finish();
            // After Finish, the remaining page is expected to get messageReport as its last entry.
            Assert.Equal("javascript:messageReport('Init Ok','-200')", main.View(0).Loaded.Last());
        }
    }
}
