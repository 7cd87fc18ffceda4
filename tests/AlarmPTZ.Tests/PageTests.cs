/*
 * Tests the web view side of each camera: tiling and maximizing, touch routing, request
 * interception, error pages and dialogs, and the JavaScript interface a page calls. Tests drive
 * MainActivity or call the view's WebViewClient, WebChromeClient and "AndroidRefresh" interface
 * directly. Results are read from each view's Loaded list of sent URLs and script calls. The small
 * nested classes only record whether Proceed or Cancel was called.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net.Http;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Xunit;

namespace AlarmPTZ.Tests
{
    public class PageTests
    {
        /// <summary>
        /// Only Method is given a value, which is all the interception test reads.
        /// </summary>
        class PageRequest : IWebResourceRequest
        {
            public string Method { get; init; }
        }

        class SslHandler : SslErrorHandler
        {
            public bool Proceeded;
            /// <summary>
            /// Built on a zero JNI handle with no ownership transfer, and Proceed is overridden, so
            /// the test can see whether the dialog accepted the certificate.
            /// </summary>
            public SslHandler() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer) { }
            public override void Proceed() => Proceeded = true;
        }

        class ConfirmResult : JsResult
        {
            public bool Cancelled;
            public ConfirmResult() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer) { }
            public override void Cancel() => Cancelled = true;
        }

        /// <summary>
        /// A tuple lets one Assert.Equal compare position, size and visibility together.
        /// </summary>
        static (int, int, int, int, ViewStates) Bounds(View view) => (view.Left, view.Top, view.Width, view.Height, view.Visibility);

        /// <summary>
        /// xy holds x,y pairs, and each pair becomes one pointer. For example, four floats give two
        /// pointers, as a pinch needs.
        /// </summary>
        static MotionEvent Touch(long time, MotionEventActions action, params float[] xy) =>
            MotionEvent.Obtain(0, time, action, xy.Length / 2, null, xy.Chunk(2).Select(p => new MotionEvent.PointerCoords { X = p[0], Y = p[1] }).ToArray(),
                MetaKeyStates.None, 1, 1, 0, Edge.None, InputSourceType.Touchscreen, MotionEventFlags.None);

        [Fact]
        public void AMaximizedCameraTakesTheScreenUntilRestored()
        {
            var main = Host.Start(Host.Cam(0, "Entrance"), Host.Cam(1, "Garden"));
            Host.Connect("home");

            main.View(1).Page().Maximize();
            // The maximized view fills the whole 1080×1920 screen while the other view is hidden.
            Assert.Equal((0, 0, 1080, 1920, ViewStates.Visible), Bounds(main.View(1)));
            Assert.Equal(ViewStates.Gone, main.View(0).Visibility);
            Assert.Equal("javascript:logError('Maximize','150')", main.View(1).Loaded.Last());
            main.View(1).Page().Restore();
            // After Restore, the two views share the height again: 1920 / 2 = 960 each, stacked.
            Assert.Equal((0, 0, 1080, 960, ViewStates.Visible), Bounds(main.View(0)));
            Assert.Equal((0, 960, 1080, 960, ViewStates.Visible), Bounds(main.View(1)));
        }

        [Fact]
        public void GesturesReachTheCameraUnderThemOrTheMaximizedOne()
        {
            var main = Host.Start(Host.Cam(0, "Entrance"), Host.Cam(1, "Garden"));
            Host.Connect("home");

            // Two downs 100 ms apart and 5 px apart at y = 1500 fall in the lower tile (960–1920).
            // So only view 1 is expected to get maximize('false').
            main.DispatchTouchEvent(Touch(0, MotionEventActions.Down, 500, 1500));
            main.DispatchTouchEvent(Touch(100, MotionEventActions.Down, 505, 1500));
            Assert.Equal("javascript:maximize('false')", main.View(1).Loaded.Last());
            Assert.DoesNotContain("javascript:maximize('false')", main.View(0).Loaded);

            main.View(1).Page().Maximize();
            // While view 1 is maximized, a touch at y = 500, which lies in view 0's normal tile,
            // still goes to view 1.
            main.DispatchTouchEvent(Touch(1000, MotionEventActions.Down, 500, 500));
            main.DispatchTouchEvent(Touch(1050, MotionEventActions.Move, 520, 490));
            // Moving the finger from (500,500) to (520,490) is expected to produce
            // panImage('-20','10'), the opposite of the movement.
            Assert.Equal("javascript:panImage('-20','10')", main.View(1).Loaded.Last());
            main.DispatchTouchEvent(Touch(1100, MotionEventActions.Move, 400, 500, 600, 500));
            main.DispatchTouchEvent(Touch(1150, MotionEventActions.Move, 300, 500, 700, 500));
            // The two fingers move from 200 px apart to 400 px apart, and ZoomScale('200') is
            // expected.
            Assert.Equal("javascript:ZoomScale('200')", main.View(1).Loaded.Last());
        }

        [Fact]
        public void PreflightRequestsAreAnsweredInTheAppUnlessTheCameraIsGraphToWeb()
        {
            var main = Host.Start(Host.Cam(0, "Door", "127.0.0.1:8080"));
            var view = main.View(0);
            Host.Connect("home");

            var response = view.WebViewClient.ShouldInterceptRequest(view, new PageRequest { Method = "OPTIONS" });
            // The OPTIONS request is answered with status 200. Its allowed origin is the camera's
            // http address, including the port.
            Assert.Equal((200, "http://127.0.0.1:8080"), (response.StatusCode, response.ResponseHeaders["Access-Control-Allow-Origin"]));
            Assert.Null(view.WebViewClient.ShouldInterceptRequest(view, new PageRequest { Method = "GET" }));
            // Changing the camera type on the view turns off the in-app answer for OPTIONS
            // requests as well.
            view.cam.camera = "GraphToWeb";
            Assert.Null(view.WebViewClient.ShouldInterceptRequest(view, new PageRequest { Method = "OPTIONS" }));
        }

        [Fact]
        public void AnUnreachableCameraShowsRetryAndAnUntrustedOneAsks()
        {
            // The server is disposed at once, so the port is free and nothing answers on it.
            Host.Camera(out int port).Dispose();
            var main = Host.Start(Host.Cam(0, "Door", $"127.0.0.1:{port}", "velvivanlocaltest"));
            var view = main.View(0);
            Host.Connect("velvivanlocaltest");

            Assert.Contains($"http://127.0.0.1:{port}", view.Loaded);
            Assert.Contains("<title>AlarmPTZ retry</title>", view.Html);

            var handler = new SslHandler();
            // Pressing Positive on the dialog that follows is expected to call Proceed on the
            // handler.
            view.WebViewClient.OnReceivedSslError(view, handler, new SslError(3, null, "https://cam.lan/"));
            Application.Dialogs.Single().Press(DialogButtonType.Positive);
            Assert.True(handler.Proceeded);

            var confirm = new ConfirmResult();
            view.WebChromeClient.OnJsConfirm(view, view.baseUrl, "Reboot?", confirm);
            // Cancelling the dialog is expected to reach the JsResult as Cancel.
            Application.Dialogs.Single().Cancel();
            Assert.True(confirm.Cancelled);
        }

        [Fact]
        public void ThePageReadsAndCommandsItsCamera()
        {
            var main = Host.Start(Host.Cam(0, "Door"));
            Host.Connect("home");
            var page = main.View(0).Page();

            // The menu is returned as a JSON array of strings.
            Assert.Equal("[\"bAlarmState\",\"On\",\"Off\"]", page.MenuString());
            Assert.Equal(("Door", true, false), (page.GetCamName(), page.getFullScreen(), page.isGraphwebApp()));
            page.SetHeight(100);
            // The expected 300 is the 100 passed in times 3, the density the page received in
            // updateDensity('3').
            Assert.Equal(300, main.View(0).LayoutParameters.Height);
            page.Refresh();
            Assert.Equal(2, main.View(0).Loaded.Count(u => u == "http://cam.lan/Door"));
            // A download started in the view is expected to call the page's download() script
            // rather than fetch the file.
            main.View(0).OnDownloadStart("http://cam.lan/snapshot.jpg", "", "", "image/jpeg", 0);
            Assert.Equal("javascript:download()", main.View(0).Loaded.Last());
        }

        /// <summary>
        /// Cases are layout count, width, height and the expected "left,top,width,height" of each
        /// tile. For example, 3 tiles on 1080×1920 split the longer side into 1920 / 3 = 640 each.
        /// </summary>
        [Theory]
        [InlineData(1, 1080, 1920, "0,0,1080,1920")]
        [InlineData(2, 1080, 1920, "0,0,1080,960 0,960,1080,960")]
        [InlineData(2, 1920, 1080, "0,0,960,1080 960,0,960,1080")]
        [InlineData(3, 1080, 1920, "0,0,1080,640 0,640,1080,640 0,1280,1080,640")]
        [InlineData(3, 1920, 1080, "0,0,640,1080 640,0,640,1080 1280,0,640,1080")]
        public void GridViewSplitsTheLongerSide(int cameras, int width, int height, string tiles)
        {
            var app = Host.NewApp();
            // The layout is tested alone on plain views, with no activity or camera preferences.
            var layout = new WebViewAbsoluteLayout(app);
            for (int i = 0; i < cameras; i++)
                layout.AddView(new View(app));

            layout.Layout(0, 0, width, height);
            Assert.Equal(tiles, string.Join(" ", Enumerable.Range(0, cameras).Select(layout.GetChildAt).Select(v => $"{v.Left},{v.Top},{v.Width},{v.Height}")));
        }
    }
}
