/*
 * Tests how a camera page's snapshot download and direct picture downloads are saved and
 * announced. Each test starts the app through Host, starts a local CameraServer on a free port,
 * and registers a Receiver for the scan-completed broadcast. It then calls the download entry
 * points and polls until enough broadcasts have arrived. The checks cover the saved file's name
 * and EXIF tags, the broadcast extras, and the error line a page receives when a login fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Content;
using Android.Media;
using Xunit;

namespace AlarmPTZ.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// Keeps every intent it receives, in arrival order, so a test can check the extras of the
        /// first and later broadcasts by index.
        /// </summary>
        class Receiver : BroadcastReceiver
        {
            public readonly List<Intent> Received = new();
            public override void OnReceive(Context context, Intent intent) => Received.Add(intent);
        }

        [Fact]
        public void ASnapshotIsSavedToTheGalleryOnceStorageIsAllowed()
        {
            // The using disposes the camera server when the test ends. The server's port also
            // forms the camera's local address and the snapshot URL.
            using var camera = Host.Camera(out int port);
            var main = Host.Start(Host.Cam(0, "Front:Door", $"127.0.0.1:{port}"));
            Host.Connect("home");
            var scans = new Receiver();
            main.RegisterReceiver(scans, new IntentFilter(Constants.NOTIFICATION_BROADCAST_SCANCOMPLETED));
            // The folder path ends in a slash, so later checks can append a bare file name to it.
            Assert.EndsWith("/sdcard/Pictures/alarmptz/", Download.ImageAlertDir);

            // The test expects this first call to save nothing and to broadcast without a success
            // extra. Only the second, identical call writes the file.
            main.View(0).Page().Download($"http://127.0.0.1:{port}/snapshot.jpg", 90);
            Assert.Empty(Directory.GetFiles(Download.ImageAlertDir));
            main.View(0).Page().Download($"http://127.0.0.1:{port}/snapshot.jpg", 90);

            // Polls for up to 100 × 50 ms, about 5 s, and stops early once two broadcasts have
            // arrived.
            for (int i = 0; i < 100 && scans.Received.Count < 2; i++)
                Thread.Sleep(50);
            var file = Assert.Single(Directory.GetFiles(Download.ImageAlertDir));
            // The camera name "Front:Door" appears in the file name with its colon turned into a
            // space, followed by the camera index 0, a 12-hour timestamp and a counter.
            Assert.Matches(@"/Front Door_0_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d-[AP]M_001\.jpg$", file);
            var exif = new ExifInterface(file);
            // A rotation of 90 is expected to be stored as EXIF orientation 6, which the EXIF
            // standard defines as a 90° turn. Make holds the camera name with the suffix _IO0.
            Assert.Equal(("Front:Door_IO0", "6"), (exif.GetAttribute(ExifInterface.TagMake), exif.GetAttribute(ExifInterface.TagOrientation)));
            Assert.Equal(2, scans.Received.Count);
            Assert.Null(scans.Received[0].GetStringExtra(Constants.BROADCAST_MEDIA_SUCCESS));
            Assert.Equal(file, scans.Received[1].GetStringExtra(Constants.BROADCAST_MEDIA_PATH));
            Assert.Matches(@"^\d+$", scans.Received[1].GetStringExtra(Constants.BROADCAST_MEDIA_SUCCESS));
            Assert.Equal(("Front:Door", main.View(0).uuid), (scans.Received[1].GetStringExtra(Constants.BROADCAST_MEDIA_DESC), scans.Received[1].GetStringExtra(Constants.BROADCAST_MEDIA_TAG)));
        }

        /// <summary>
        /// The camera arguments are null, so the picture is tied to no camera. The test then checks
        /// only the broadcast of the one download that should succeed.
        /// </summary>
        [Fact]
        public void APictureWithoutACameraIsScannedAndItsFailuresAreQuiet()
        {
            using var camera = Host.Camera(out int port);
            var main = Host.Start();
            var scans = new Receiver();
            main.RegisterReceiver(scans, new IntentFilter(Constants.NOTIFICATION_BROADCAST_SCANCOMPLETED));

            // The three calls fetch a page that is not an image, then an image with a wrong
            // password, then a valid image. Only the last one is asserted, and the earlier two
            // only need to return.
            Download.DownloadPicture(main, "page.jpg", new System.Uri($"http://127.0.0.1:{port}/page"), "root", "admin", false, null, null, 0, 0);
            Download.DownloadPicture(main, "denied.jpg", new System.Uri($"http://127.0.0.1:{port}/a.jpg"), "root", "wrong", false, null, null, 0, 0);
            Download.DownloadPicture(main, "profile.jpg", new System.Uri($"http://127.0.0.1:{port}/a.jpg"), "root", "admin", false, null, null, 0, 0);
            // Waits for up to four broadcasts, but goes on after about 5 s even if fewer have
            // arrived.
            for (int i = 0; i < 100 && scans.Received.Count < 4; i++)
                Thread.Sleep(50);
            Assert.Contains(scans.Received, s => s.GetStringExtra(Constants.BROADCAST_MEDIA_PATH) == Download.ImageAlertDir + "profile.jpg"
                && s.GetStringExtra(Constants.BROADCAST_MEDIA_DESC) == "profilMedia");
        }

        [Fact]
        public void AWrongLoginReachesThePage()
        {
            // The server expects the password "secret", but Cam keeps its default "admin", so the
            // snapshot request is refused.
            using var camera = Host.Camera(out int port, password: "secret");
            var main = Host.Start(Host.Cam(0, "Door", $"127.0.0.1:{port}"));
            Host.Connect("home");
            main.RequestPermissions(new[] { "android.permission.WRITE_EXTERNAL_STORAGE" }, 0);

            main.View(0).Page().Download($"http://127.0.0.1:{port}/snapshot.jpg", 0);
            // Sent polls for about 5 s for a downloadReport call whose text contains the HTTP 401
            // status.
            Assert.Contains("(401) Unauthorized", main.View(0).Sent("javascript:downloadReport('Door error: "));
        }
    }
}
