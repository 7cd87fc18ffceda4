using Android.Webkit;
using Xunit;

namespace AlarmPTZ.Tests
{
    public class AlarmTests
    {
        public AlarmTests()
        {
            // xUnit builds a new instance for each test, so this sets Request.period before every
            // one of them.
            Request.period = 100;
        }

        [Fact]
        public void AnAlarmInputReachesThePageUntilToggledOff()
        {
            using var camera = Host.Camera(out int port);
            var main = Host.Start(Host.Cam(0, "Door", $"127.0.0.1:{port}"));
            Host.Connect("home");
            var view = main.View(0);

            view.Page().ToggleAlarmOn();
            Assert.NotNull(view.Sent("javascript:messageReport('Init Ok','200')"));
            camera.Alarm = "1";
            Assert.NotNull(view.Sent("javascript:alarm('True','1')"));
            view.Page().ToggleAlarmOff();
            Assert.Equal("javascript:messageReport('Init Ok','-200')", view.Sent("javascript:messageReport"));
        }

        [Fact]
        public void AnAlarmClearedBeforeThePageLoadsIsNotShown()
        {
            var main = Host.Start(Host.Cam(0, "Door"));
            // Both alarm calls come before Host.Connect, and the second clears the first, so no
            // alarm script may reach the page.
            main.View(0).alarm(true, 1);
            main.View(0).alarm(false, 2);
            Host.Connect("home");
            Assert.Null(main.View(0).Sent("javascript:alarm"));
        }

        [Fact]
        public void AWrongPasswordReachesThePageAs401()
        {
            // The camera gets a password that the Cam entry lacks, so the page is told 401.
            using var camera = Host.Camera(out int port, password: "secret");
            var main = Host.Start(Host.Cam(0, "Door", $"127.0.0.1:{port}"));
            Host.Connect("home");

            main.View(0).Page().ToggleAlarmOn();
            Assert.Equal("javascript:messageReport('Unauthorized','401')", main.View(0).Sent("javascript:messageReport"));
            main.Finish();
        }

        [Fact]
        public void ANewConnectionResumesTheAlarmOnlyWhereThePageLeftItOn()
        {
            using var camera = Host.Camera(out int port);
            var main = Host.Start(Host.Cam(0, "Door", $"127.0.0.1:{port}"));
            var view = main.View(0);
            Host.Connect("home");

            // The stub CookieManager keys cookies by host alone, so the /Door path plays no part
            // in which cookie is read.
            CookieManager.Instance.SetCookie($"http://127.0.0.1:{port}/Door", "bAlarmState=Off");
            Host.Connect("home");
            // Proving that no report comes needs time to pass first: 300 ms is three of the 100 ms
            // periods set in the constructor.
            System.Threading.Thread.Sleep(300);
            Assert.Null(view.Sent("javascript:messageReport"));

            CookieManager.Instance.SetCookie($"http://127.0.0.1:{port}/Door", "bAlarmState=On");
            Host.Connect("home");
            Assert.NotNull(view.Sent("javascript:messageReport('Init Ok','200')"));
            main.Finish();
        }
    }
}
