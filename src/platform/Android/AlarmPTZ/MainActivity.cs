/*
 * Hosts every camera web view in one WebViewAbsoluteLayout and routes Android events to it.
 * Connectivity changes and the ALARM and MESSAGE broadcasts that Request sends go to the layout.
 * Gestures on the layout act on the view whose uuid equals layout.uuidMax(). OnResume rebuilds the
 * views around that uuid each time the activity comes forward, and OnDestroy calls
 * layout.StopRequest before the base teardown. Receiver wraps a lambda, so each registration needs
 * no subclass of its own.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Util;

namespace AlarmPTZ
{
    [Register("alarmb510.MainActivity")]
    public class MainActivity : Activity
    {
        /// <summary>
        /// Stays 1 until OnCreate reads the display. It is static, so every instance shares it and
        /// each OnCreate overwrites it.
        /// </summary>
        public static float density = 1;
        internal WebViewAbsoluteLayout layout;
        private GestureDetector gestureDetector;
        private ScaleGestureDetector scaleDetector;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            density = Resources.DisplayMetrics.Density;
            Download.Init(this);
            layout = new WebViewAbsoluteLayout(this);
            SetContentView(layout);

            // touches that no camera page takes: double tap, scroll and pinch
            var gestures = new GestureListener(this);
            gestureDetector = new GestureDetector(this, gestures);
            scaleDetector = new ScaleGestureDetector(this, gestures);
            layout.Touch += (sender, e) =>
            {
                scaleDetector.OnTouchEvent(e.Event);
                gestureDetector.OnTouchEvent(e.Event);
            };

            // A missing ExtraNoConnectivity reads as false, which means connected. The extra info
            // is passed on as is, double quotes around a Wi-Fi SSID included.
            RegisterReceiver(new Receiver(intent => layout.changeConnection(!intent.GetBooleanExtra(ConnectivityManager.ExtraNoConnectivity, false),
                intent.GetStringExtra(ConnectivityManager.ExtraExtraInfo))), new IntentFilter(ConnectivityManager.ConnectivityAction));
            var alarmFilter = new IntentFilter("ALARM");
            alarmFilter.AddAction("MESSAGE");
            // One filter covers both actions that Request.send uses, so every alarm and status
            // update reaches layout.sendMessage.
            RegisterReceiver(new Receiver(intent => layout.sendMessage(intent)), alarmFilter);
        }

        protected override void OnResume()
        {
            base.OnResume();
            var uuid = layout.uuidMax();
            // uuidMax gives "" when nothing is maximized, which becomes null here. Any other value
            // must parse as a UUID.
            layout.UpdateWebView(this, uuid == "" ? null : UUID.FromString(uuid), true);
        }

        // MelsadexWebView.DownloadStart asks for the storage permission through this activity
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent.Action == "android.permission.WRITE_EXTERNAL_STORAGE")
                RequestPermissions(new[] { intent.Action }, 0);
        }

        protected override void OnDestroy()
        {
            layout.StopRequest();
            base.OnDestroy();
        }

        public void Maximize(MelsadexWebView view)
        {
            layout.Maximize(view, true);
        }

        public void Restore(MelsadexWebView view)
        {
            layout.Restore(view);
        }

        /// <summary>
        /// Scans the children and returns the one whose uuid equals uuidMax(). It returns null when
        /// no child matches.
        /// </summary>
        private MelsadexWebView maximized()
        {
            for (int i = 0; i < layout.ChildCount; i++)
                if (layout.GetChildAt(i) is MelsadexWebView view && view.uuid == layout.uuidMax())
                    return view;
            return null;
        }

        class Receiver : BroadcastReceiver
        {
            private readonly Action<Intent> receive;

            public Receiver(Action<Intent> receive)
            {
                this.receive = receive;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                receive(intent);
            }
        }

        class GestureListener : GestureDetector.SimpleOnGestureListener, ScaleGestureDetector.IOnScaleGestureListener
        {
            private readonly MainActivity activity;

            public GestureListener(MainActivity activity)
            {
                this.activity = activity;
            }

            public override bool OnDoubleTap(MotionEvent e)
            {
                // Tells the layout whether some view is already maximized.
                activity.layout.MaximizeDoubleTap(e, activity.maximized() != null);
                return true;
            }

            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                // Scrolling pans only a maximized view. Otherwise nothing happens, but the event
                // is still reported as handled.
                activity.maximized()?.panImage(distanceX, distanceY);
                return true;
            }

            public bool OnScale(ScaleGestureDetector detector)
            {
                // ScaleFactor is the ratio since the previous scale event: 1.05 gives Zoom(105),
                // and 0.999 truncates to 99.
                activity.maximized()?.Zoom((int)(detector.ScaleFactor * 100));
                return true;
            }

            public bool OnScaleBegin(ScaleGestureDetector detector)
            {
                // Returning true keeps the detector sending OnScale for the rest of this pinch.
                return true;
            }

            public void OnScaleEnd(ScaleGestureDetector detector)
            {
            }
        }
    }
}
