/*
 * Builds the running app for the tests. Start writes the cameras into a temporary data folder as
 * Camera.xml preferences and starts MainActivity. Connect then broadcasts a connectivity change,
 * which the tests expect to trigger page loads. Camera reserves a free loopback port for a
 * CameraServer. The View, Page, Sent and Press extensions reach into a started activity's web
 * views, their JavaScript interface and dialogs. Tests read static Application.Activities and
 * Application.Dialogs, which is why test parallelization is turned off for the assembly.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Net;
using Camera;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlarmPTZ.Tests
{
    // The app as the host joins it: a data folder holding the cameras, MainActivity started through an intent.
    static class Host
    {
        /// <summary>
        /// Each call gets its own new temporary folder, so no preferences carry over between tests.
        /// </summary>
        public static Application NewApp() => new Application(Directory.CreateTempSubdirectory("alarmptz").FullName);

        // a camera's settings as the README writes them; its world address is world.example
        public static string Cam(int nb, string name, string local = "cam.lan", string ssid = "home", string login = "root", string password = "admin", string more = "") =>
            $"<string name='name{nb}'>{name}</string><string name='localIP{nb}'>{local}</string><string name='worldIP{nb}'>world.example</string>" +
            $"<string name='ssid{nb}'>{ssid}</string><string name='login{nb}'>{login}</string><string name='password{nb}'>{password}</string>" +
            $"<boolean name='useConfig{nb}' value='true' />{more}";

        /// <summary>
        /// Each string in cameras is a fragment from Cam. They are concatenated inside one map
        /// element, so indexes must be distinct.
        /// </summary>
        public static MainActivity Start(params string[] cameras)
        {
            var data = Directory.CreateTempSubdirectory("alarmptz").FullName;
            Directory.CreateDirectory(Path.Combine(data, "shared_prefs"));
            File.WriteAllText(Path.Combine(data, "shared_prefs", "Camera.xml"), "<map>" + string.Concat(cameras) + "</map>");
            var app = new Application(data);
            app.StartActivity(new Intent(app, typeof(MainActivity)));
            // Single throws unless exactly one activity exists after the start intent.
            return (MainActivity)Application.Activities.Single();
        }

        /// <summary>
        /// The Wi-Fi name is sent wrapped in double quotes. The no-connectivity extra is the
        /// inverse of connected.
        /// </summary>
        public static void Connect(string ssid, bool connected = true) =>
            Application.Context.SendBroadcast(new Intent(ConnectivityManager.ConnectivityAction)
                .PutExtra(ConnectivityManager.ExtraExtraInfo, $"\"{ssid}\"").PutExtra(ConnectivityManager.ExtraNoConnectivity, !connected));

        public static MelsadexWebView View(this MainActivity main, int index) => (MelsadexWebView)main.layout.GetChildAt(index);

        public static MyJavascriptRefreshInterface Page(this MelsadexWebView view) => (MyJavascriptRefreshInterface)view.Interfaces["AndroidRefresh"];

        /// <summary>
        /// Binds port 0 so the system picks a free loopback port. It reads that port and stops the
        /// listener so the CameraServer can bind the same number.
        /// </summary>
        public static CameraServer Camera(out int port, string login = "root", string password = "admin")
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return new CameraServer(port, login, password);
        }

        // The last URL the view was sent that starts so, waiting up to 5 s for it.
        public static string Sent(this MelsadexWebView view, string start)
        {
            // The sleep sits in the increment clause, so the first check runs at once and each
            // miss waits 50 ms. The lookup runs inside a lock on Loaded and returns the newest
            // matching entry.
            for (int i = 0; i < 100; i++, Thread.Sleep(50))
                lock (view.Loaded)
                    if (view.Loaded.LastOrDefault(u => u.StartsWith(start)) is string url)
                        return url;
            return null;
        }

        /// <summary>
        /// The button type's integer value is the id passed to GetButton.
        /// </summary>
        public static void Press(this AlertDialog dialog, DialogButtonType button) => dialog.GetButton((int)button).PerformClick();
    }
}
