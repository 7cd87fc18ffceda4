/*
 * Hosts one camera's web page and drives it from native code. Most methods reach the page by
 * loading "javascript:" URLs that call page functions such as alarm, lockview or logError. The
 * page calls back through the "AndroidRefresh" interface and the custom client. Calls that need
 * the page wait on bPageLoaded, which pageFinished sets before replaying a pending alarm. The view
 * also forwards touches to its parent, runs alarm requests, asks for credentials, and saves
 * snapshots through Download.DownloadPicture, receiving their errors as Download.IOSignal.
 */
using Android.Content;
using Java.Util;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System;
using System.Linq;
using System.Timers;
using AlarmDevice;
using Android.App;
using Android.Media;
using System.Xml.Serialization;
using System.IO;

namespace AlarmPTZ
{
    /// <summary>
    /// Java-side class name under which this view is registered.
    /// </summary>
    [Register("alarmb510.MelsadexWebView")]
    public class MelsadexWebView : WebView, IDownloadListener, Download.IOSignal
    {
        /// <summary>
        /// Counts Authorize calls; the count appears in the dialog text.
        /// </summary>
        int Count = 0;
        /// <summary>
        /// Background colors that show whether touches go to the parent or to the page.
        /// </summary>
        private static Color colorTouchParent = Color.ParseColor("#FFBCEC89");
        private static Color colorTouchClient = Color.ParseColor("#FFE26666");
        /// <summary>
        /// Sequence number appended to snapshot file names. It cycles 1 to 999 and then 0, so files
        /// saved within the same second get distinct names.
        /// </summary>
        private int notSameTime;
        private bool bLocal;
        public String baseUrl => cam.getUrl(bLocal, true);
        /// <summary>
        /// Read-only in practice: the setter throws NotSupportedException.
        /// </summary>
        public string name {
            get => cam.name;
            set => throw new NotSupportedException();
        }
        public string uuid { get => cam.uuid.ToString(); }
        /// <summary>
        /// Camera whose address, credentials, name and network settings the view's calls use;
        /// UpdateCam replaces it.
        /// </summary>
        public IOSignal cam;
        private Request request;
        private int rank = 0;
        private bool bConnected = false;
        /// <summary>
        /// False until pageFinished runs. While false, layout scaling, touch-mode and alarm updates
        /// are not sent to the page; alarm values are stored instead.
        /// </summary>
        private bool bPageLoaded = false;
        private bool bAlarmState;
        private int alarmCount;
        private MelsadexWebViewClient webClient;
        /// <summary>
        /// True routes touches to the parent view; toggleTouchEvent switches it.
        /// </summary>
        private bool bTouchParent = true;

        /// <summary>
        /// The client needs the view itself, so it is created here. initCameraView applies the
        /// settings, and the JavaScript interface is exposed to page scripts as AndroidRefresh.
        /// </summary>
        public MelsadexWebView(MainActivity mainActivity, IOSignal thecam, bool bLocal, int rank): base(mainActivity)
        {
            this.rank = rank;
            this.cam = thecam;
            this.bLocal = bLocal;
            this.webClient = new MelsadexWebViewClient(mainActivity, this);
            this.SetWebViewClient(webClient);
            initCameraView();
            this.AddJavascriptInterface(new MyJavascriptRefreshInterface(mainActivity, this), "AndroidRefresh");
        }

        string getUrl(bool bBase)
        {
            return cam.getUrl(bLocal, bBase);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            ActivityVerification.LogDebug("Webview OnSizeChanged", $"W:{w} H:{h}");
            base.OnSizeChanged(w, h, oldw, oldh);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            ActivityVerification.LogDebug("Webview OnLayout", $"Changed:{changed} Left:{l} Top:{t}Right:{r}Bottom:{b}");
            if (bPageLoaded)
            {
                // Tells the page to rescale its image after each layout: "covers" when the
                // camera's bFlow is set, otherwise "contains".
                var setlink = $"javascript:scaleImage('{(cam.bFlow ? "covers" : "contains")}');";
                this.LoadUrl(setlink);
            }
            base.OnLayout(changed, l, t, r, b);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            ActivityVerification.LogDebug("Webview OnMeasure", $"W:{widthMeasureSpec} H:{heightMeasureSpec}");
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        internal void initCameraView()
        {
            this.Settings.JavaScriptEnabled = true;
            this.Settings.DomStorageEnabled = true;
            this.Settings.AllowFileAccess = true;
            // From JellyBean on, file URLs may not read other files or other origins, while
            // general file access stays enabled.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                this.Settings.AllowFileAccessFromFileURLs = false;
                this.Settings.AllowUniversalAccessFromFileURLs = false;
            }
            SetWebChromeClient(new LogWebClient());
            ActivityVerification.LogDebug("Settings", "LoadWith:" + this.Settings.LoadWithOverviewMode.ToString() + " UseWide:" + this.Settings.UseWideViewPort.ToString());
            // The initial scale is a percentage, so density 2.0 gives 200, i.e. 200 percent.
            this.SetInitialScale((int)(100 * MainActivity.density));
            this.SetPadding(20, 20, 20, 20);
            this.SetBackgroundColor(Color.Blue);
            // Add this WebView to the registered list of available handlers that can act on ACTION_DOWNLOAD intents.
            this.SetDownloadListener(this);

            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                // From Lollipop on, a secure page may also load insecure content.
                this.Settings.MixedContentMode = MixedContentHandling.AlwaysAllow;
            }
        }

        /// <summary>
        /// Reloads the page, clearing the client's bRemember flag and putting the camera name in
        /// the user agent. Content comes either straight from the camera URL or, when isVelviVan is
        /// true, from the bundled asset. The asset is loaded with the camera URL as its base, so
        /// its relative requests resolve against the camera.
        /// </summary>
        public void loadCameraContent()
        {
            webClient.bRemember = false;
            Settings.UserAgentString = $"android :{cam.name}";

            var page = "html/ptz.html";
            if (page.StartsWith("/"))
            {
                LoadUrl(getUrl(true) + page);
            }
            else
            {
                if (!isVelviVan() )
                {
                    LoadUrl(getUrl(false) + cam.url);
                }
                else
                {
                    try
                    {
                        // Loading html from assets
                        Android.Content.Res.AssetManager assets = Android.App.Application.Context.Assets;

                        // Reads the whole asset into page, replacing the path with the HTML text
                        // itself.
                        using (StreamReader sr = new StreamReader(assets.Open(page)))
                        {
                            page = sr.ReadToEnd();
                        }

                        // Load html using data
                        this.LoadDataWithBaseURL(getUrl(false), page, null, null, null);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// In parent mode the event goes to the parent view and false is returned, so the WebView
        /// does not handle it. Returning false from a down event ends delivery of that gesture to
        /// this view.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if(bTouchParent)
            {
                ((View)Parent).OnTouchEvent(e);
                return false;
            }
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Full screen means touches go to the parent. The background color shows the mode, and
        /// once the page is loaded it is told through lockview.
        /// </summary>
        internal void toggleTouchEvent(bool bFullScreen)
        {
            bTouchParent = bFullScreen;
            this.SetBackgroundColor(bTouchParent ? colorTouchParent: colorTouchClient);
            if (bPageLoaded)
            {
                string setlink = "javascript:lockview('" + bFullScreen.ToString() + "')";
                this.LoadUrl(setlink);
            }
        }

        internal void doubleTap(bool bSelected)
        {
            if (bSelected)
            {
                this.LoadUrl("javascript:Rotate()");
            }
            else
            {
                this.LoadUrl("javascript:maximize('false')");
            }
        }

        /// <summary>
        /// Creates and starts a request only when none exists; GetNewInstance may return null,
        /// leaving none. With a request already running, the page just gets "Init Ok" with status
        /// 200.
        /// </summary>
        internal void startAlarmRequest(bool bCheck)
        {
            if(request == null)
            {
                request = Request.GetNewInstance(Context, false, cam, bLocal, bCheck);
                if (request != null)
                {
                    request.Start();
                }
            }
            else
            {
                messageReport("Init Ok", 200);
            }
        }

        /// <summary>
        /// Stops and drops the request. When none exists, the page gets "Init Ok" with status -200.
        /// </summary>
        internal void stopAlarmRequest()
        {
            if (request != null)
            {
                request.stopAlarm();
                request = null;
            }
            else
            {
                messageReport("Init Ok", -200);
            }
        }

        /// <summary>
        /// Single quotes are escaped because the text goes inside a single-quoted JavaScript
        /// string: "can't" becomes "can\'t". A null message yields an empty string.
        /// </summary>
        internal void errorReport(string error, int statuscode)
        {
            var errorext = error?.Replace("'", "\\'");
            string setlink = $"javascript:logError('{errorext}','{statuscode}')";
            this.LoadUrl(setlink);
        }

        internal void messageReport(string error, int statuscode)
        {
            var errorext = error?.Replace("'", "\\'");
            string setlink = $"javascript:messageReport('{errorext}','{statuscode}')";
            this.LoadUrl(setlink);
        }

        /// <summary>
        /// Receives download errors, because the explicit Download.IOSignal.errorReport routes here
        /// rather than to logError.
        /// </summary>
        internal void downloadReport(string error, int statuscode)
        {
            var errorext = error?.Replace("'", "\\'");
            string setlink = $"javascript:downloadReport('{errorext}','{statuscode}')";
            this.LoadUrl(setlink);
        }

        /// <summary>
        /// Before the page is loaded, the state is stored and pageFinished sends it later; only a
        /// true alarm is replayed.
        /// </summary>
        internal void alarm(bool bAlarm, int count)
        {
            if (bPageLoaded)
            {
                string setlink = $"javascript:alarm('{bAlarm.ToString()}','{count}')";
                this.LoadUrl(setlink);
            }
            else
            {
                bAlarmState = bAlarm;
                alarmCount = count;
            }

        }

        internal void panImage(float distanceX, float distanceY)
        {
            string setlink = $"javascript:panImage('{distanceX}','{distanceY}')";
            this.LoadUrl(setlink);
        }

        internal void Zoom(int scale)
        {
            string setlink = "javascript:ZoomScale('" + scale + "')";
            this.LoadUrl(setlink);
        }

        /// <summary>
        /// Treats x and y as screen coordinates. Subtracting the view's screen position minus Left
        /// moves them into the parent's coordinates, which are then checked strictly against Left
        /// to Right and Top to Bottom. With the parent at screen x 100, Left 50 and Right 250, a
        /// touch at screen x 200 becomes 100 and is inside.
        /// </summary>
        internal bool isInside(float x, float y)
        {
            int[] myLocation = new int[2];
            GetLocationOnScreen(myLocation);
            x -= myLocation[0] - Left;
            y -= myLocation[1] - Top;

            if (x > Left && x < Right && y > Top && y < Bottom)
                return true;

            return false;
        }

        internal void focus(bool bfocus)
        {
            string setlink = "javascript:focus('" + bfocus.ToString() + "')";
            this.LoadUrl(setlink);
        }

        /// <summary>
        /// Detaches the custom client before blanking the page, so the blank load does not reach
        /// its callbacks.
        /// </summary>
        internal void Stop()
        {
            SetWebViewClient(null);
            ClearCache(true);
            LoadUrl("about:blank");
            this.FreeMemory();
        }

        internal bool isMaximized(UUID uuid)
        {
            return cam.uuid.Equals(uuid);
        }

        /// <summary>
        /// Marks the page as not loaded, so page calls wait until the new camera's page finishes;
        /// loading it is left to the caller.
        /// </summary>
        internal void UpdateCam(IOSignal cam)
        {
            this.cam = cam;
            bPageLoaded = false;
        }

        public void Refresh(Context context)
        {
            Toast.MakeText(context, $"Camera {cam.getNumber()}:Refreshing", ToastLength.Short).Show();
            loadCameraContent();
        }

        internal string info()
        {
            return $"{cam.name} {Visibility} {Height}";
        }

        /// <summary>
        /// Shows a non-cancelable dialog prefilled with the camera's login and password. OK stores
        /// the entered values in the camera, saves them when Remember is checked, and reloads the
        /// page. Cancel does nothing.
        /// </summary>
        public void Authorize(Context context)
        {
            Count += 1;
            Toast.MakeText(context, $"Camera {cam.getNumber()}:Authorize", ToastLength.Short).Show();
            LayoutInflater factory = LayoutInflater.From(Context);
            View view = factory.Inflate(Resource.Layout.authenticate_pwd_accept, null);
            AlertDialog.Builder dlg = new AlertDialog.Builder(Context);
            TextView info = view.FindViewById<TextView>(Resource.Id.AccessURI);
            info.Text = $"The server {getUrl(false)} is asking for your user name and password({Count}). The server reports that it is from {cam.camera}";

            EditText login = view.FindViewById<EditText>(Resource.Id.DlgLoginText);
            login.Text = cam.login;
            EditText password = view.FindViewById<EditText>(Resource.Id.DlgPasswordText);
            password.Text = cam.password;

            dlg.SetView(view);
            dlg.SetCancelable(false)
                .SetPositiveButton("OK", (b, c) =>
                {
                    cam.login = login.Text;
                    cam.password = password.Text;

                    CheckBox cb = view.FindViewById<CheckBox>(Resource.Id.chkRemember);
                    if (cb.Checked)
                        cam.save(this.Context, cam.fullclassname);


                    Refresh(context);
                })
                .SetNegativeButton("Cancel", (b, c) =>
                {
                });
            dlg.Create().Show();
        }

        /// <summary>
        /// Converts a height in density-independent pixels to pixels: 200 at density 2.0 gives 400.
        /// </summary>
        internal void setHeight(int height)
        {
            var finalheight = (int)(height * MainActivity.density);
            ActivityVerification.LogDebug(cam.name, $"LayoutParams change {LayoutParameters.Height} to {finalheight} calculated view {this.Height} view content {ContentHeight}");
            this.LayoutParameters.Height = finalheight;
        }

        internal void setParameter()
        {
            // The name sent to the page ends in " L " for a local connection and " W " otherwise.
            var net = bLocal? " L " : " W ";
            var url = $"javascript:setParameter('{cam.name}{net}','{cam.fullclassname}','{cam.getNumber()}')";
            this.LoadUrl(url);
        }

        /// <summary>
        /// A loopback camera URL counts as connected even without a network. The page is reloaded
        /// when the network's locality differs from bLocal or no page is loaded yet. Otherwise only
        /// the alarm request is started, if not already running.
        /// </summary>
        public void changeConnection(Context context, bool bConnected, string wifiSsid)
        {
            var bMatchSsid = AlarmDevice.Settings.CheckLocalSsi(cam.ssid, wifiSsid);
            var uri = new Uri(getUrl(true));
            this.bConnected = bConnected || uri.IsLoopback;
            if (bLocal != bMatchSsid || !bPageLoaded)
            {
                bLocal = bMatchSsid;
                this.Refresh(context);
            }
            else
            {
                startAlarmRequest(true);
            }
        }

        /// <summary>
        /// Ignores the requested URL and asks the page to run its download function instead.
        /// </summary>
        public void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
        {
            download(url);
        }

        /// <summary>
        /// Saves a snapshot from url. From Android M on, without write permission it opens
        /// MainActivity with the permission name as action and returns without downloading.
        /// </summary>
        public void DownloadStart(string url, int rotation)
        {
            var target = "android.permission.WRITE_EXTERNAL_STORAGE";
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (Context.CheckSelfPermission(target) != Android.Content.PM.Permission.Granted)
                {
                    var intent = new Intent(Context, typeof(MainActivity));
                    intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.NewTask);
                    intent.SetAction(target);
                    Context.StartActivity(intent);
                    return;
                }
            }

            Uri uri = new Uri(url);
            var name = cam.name;
            // Characters not allowed in file names are replaced with spaces, so "Front/Door"
            // becomes "Front Door".
            var illegalChars = "|\\?*<\":>+[]/'";
            foreach (char c in illegalChars)
            {
                name = name.Replace(c, ' ');
            }
            notSameTime++;
            if (notSameTime >= 1000)
            {
                notSameTime = 0;
            }

            // The name joins camera, rank, a 12-hour time stamp with AM or PM, and the three-digit
            // sequence, e.g. "Front Door_2_<date>_<time>-PM_007.jpg". The download uses Basic
            // authentication and no preview view, and this view receives its errors.
            var filename = name + "_" + rank + "_" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + "_" + notSameTime.ToString("000") + ".jpg";
            Download.DownloadPicture(Context, filename, uri, cam.login, cam.password, false, null, this, 0, rotation);
        }

        public void download(String url)
        {
            string setlink = "javascript:download()";
            this.LoadUrl(setlink);
        }


        /// <summary>
        /// Called once the page has loaded. It sends the view size and touch mode, shows the
        /// no-wifi image when not connected, and replays a pending alarm.
        /// </summary>
        internal void pageFinished()
        {
            bPageLoaded = true;
            var setlink = $"javascript:PageFinishedScale('{Width}','{Height}','{bTouchParent.ToString()}')";
            this.LoadUrl(setlink);
            if (!bConnected)
            {
                setlink = "javascript:imageError(\"nowifi.jpg\")";
                this.LoadUrl(setlink);
            }
            if(bAlarmState)
            {
                alarm(bAlarmState, alarmCount);
            }
        }

        void Download.IOSignal.errorReport(string message, int code)
        {
            downloadReport(message, code);
        }

        /// <summary>
        /// Every alarm input gets the camera name as description and black as theme.
        /// </summary>
        public string getDescription(int alarm, bool v)
        {
            return cam.name;

        }

        public int getTheme(int alarm)
        {
            return Color.Black.ToArgb();
        }

        internal bool isGraphToWeb()
        {
            return cam.camera.Contains("GraphToWeb");
        }

        /// <summary>
        /// True for every camera except one whose ssid equals the local test value.
        /// </summary>
        internal bool isVelviVan()
        {
            return cam.ssid != "velvivanlocaltest";

        }

        /// <summary>
        /// Draws a white fill with a one-pixel stroke, using the older setter before JellyBean and
        /// the Background property afterwards.
        /// </summary>
        internal void setBorder(Color color)
        {
            GradientDrawable drawable = new GradientDrawable();
            drawable.SetColor(Color.White);
            drawable.SetStroke(1, color);
            if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBean)
            {
                SetBackgroundDrawable(drawable);
            }
            else
            {
                Background = drawable;
            }
        }
    }
}
