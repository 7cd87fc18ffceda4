/*
 * Tests the two ways a camera login is asked for. In the first, a server demands credentials the
 * saved camera lacks: the login is filled with "root", a challenge dialog appears, and after a
 * refresh the user types credentials that are remembered. In the second, a camera saved with no
 * login shows a separate login dialog as its page loads, and the typed credentials are saved.
 */
using System.Linq;
using AlarmDevice;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Widget;
using Xunit;

namespace AlarmPTZ.Tests
{
    public class LoginTests
    {
        [Fact]
        public void TheCameraChallengeTriesRootThenAsksTheUser()
        {
            using var camera = Host.Camera(out int port, "user", "secret");
            // The login and password are empty in the saved settings, while the server accepts
            // only user/secret.
            var main = Host.Start(Host.Cam(0, "Door", $"127.0.0.1:{port}", "velvivanlocaltest", login: "", password: ""));
            var view = main.View(0);
            Host.Connect("velvivanlocaltest");

            // An empty saved login is expected to read back as "root".
            Assert.Equal("root", new camParam(main, 0).login);
            var dialog = Application.Dialogs.Single();
            dialog.Press(DialogButtonType.Negative);
            Assert.Empty(Application.Dialogs);
            // The page must not finish after the dialog is refused. Sent waits its full 5 s before
            // returning null here.
            Assert.Null(view.Sent("javascript:PageFinishedScale"));

            // Refreshing the page is expected to raise the challenge dialog again.
            view.Refresh(main);
            dialog = Application.Dialogs.Single();
            Assert.Contains("from AlarmPTZ camera", dialog.FindViewById<TextView>(Resource.Id.host).Text);
            var password = dialog.FindViewById<EditText>(Resource.Id.password);
            // A long click on the logo is expected to show the password field in plain text.
            dialog.FindViewById<TextView>(Resource.Id.logo).PerformLongClick();
            Assert.False(password.InputType.HasFlag(InputTypes.TextVariationPassword));
            dialog.FindViewById<EditText>(Resource.Id.login).Text = "user";
            password.Text = "secret";
            dialog.FindViewById<CheckBox>(Resource.Id.remember_chkbox).Checked = true;
            dialog.Press(DialogButtonType.Positive);

            // Checking remember is what makes the typed credentials read back from a new camParam.
            Assert.Equal(("user", "secret"), (new camParam(main, 0).login, new camParam(main, 0).password));
            Assert.NotNull(view.Sent("javascript:PageFinishedScale"));
        }

        [Fact]
        public void ACameraWithoutLoginAsksForItWhenItsPageIsLoaded()
        {
            var main = Host.Start(Host.Cam(0, "Door", login: ""));
            Host.Connect("home");

            var dialog = Application.Dialogs.Single();
            // This dialog uses different view ids from the challenge dialog in the other test.
            dialog.FindViewById<EditText>(Resource.Id.DlgLoginText).Text = "user";
            dialog.FindViewById<EditText>(Resource.Id.DlgPasswordText).Text = "secret";
            dialog.FindViewById<CheckBox>(Resource.Id.chkRemember).Checked = true;
            dialog.Press(DialogButtonType.Positive);

            Assert.Equal(("user", "secret"), (new camParam(main, 0).login, new camParam(main, 0).password));
            // Two loads of the page URL are expected: one before the dialog is answered and one
            // after.
            Assert.Equal(2, main.View(0).Loaded.Count(u => u == "http://cam.lan/Door"));
            Assert.Empty(Application.Dialogs);
        }
    }
}
