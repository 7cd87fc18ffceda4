/*
 * Lays out one web view per camera with useConfig set, either as a grid that fills the layout or
 * with one view maximized over the whole area. UpdateWebView matches children to cameras and then
 * tiles them with GridView, and a size change rebuilds the full-area layout and tiles again.
 * Maximize and Restore swap one child between its grid slot and the full area, sharing
 * fullScreenMelsadexWebView, oldLayout and fullLayout. The remaining methods forward touches,
 * alarms, messages and connection changes to the matching children.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AlarmDevice;

namespace AlarmPTZ
{
    public class WebViewAbsoluteLayout : AbsoluteLayout
    {
        /// <summary>
        /// The maximized child, or null while the grid is shown.
        /// </summary>
        MelsadexWebView fullScreenMelsadexWebView = null;

        /// <summary>
        /// Covers the whole layout from the origin. It is built on each size change and stays null
        /// until the first one.
        /// </summary>
        private Android.Views.ViewGroup.LayoutParams fullLayout;
        /// <summary>
        /// The grid slot of the maximized child, put back by Restore.
        /// </summary>
        private Android.Views.ViewGroup.LayoutParams oldLayout = null;

        /// <summary>
        /// Reuses existing children in order, adds views for extra cameras and removes leftovers.
        /// For example, with cameras 0, 2 and 3 enabled and two children, child 0 takes camera 0,
        /// child 1 takes camera 2, and a new view is added for camera 3.
        /// </summary>
        internal void UpdateWebView(MainActivity mainActivity, Java.Util.UUID uuidMaximize, bool bFullScreen)
        {
            int NumberOfCamera = camParam.GetNumberOfCamera(Context);
            MelsadexWebView myMelsadexWebView = null;
            fullScreenMelsadexWebView = null;

            int countChild = 0;
            for (int i = 0; i < NumberOfCamera; i++)
            {
                IOSignal iocam = new IOSignal(Context, i);
                if (iocam.useConfig)
                {
                    if (countChild < ChildCount)
                    {
                        myMelsadexWebView = (MelsadexWebView)GetChildAt(countChild);
                        myMelsadexWebView.UpdateCam(iocam);
                    }
                    else
                    {
                        myMelsadexWebView = new MelsadexWebView(mainActivity, iocam, false, i);
                        AddView(myMelsadexWebView);
                    }

                    // Only the maximized view takes its touch setting from bFullScreen. Every
                    // other view gets touch enabled.
                    if (myMelsadexWebView.isMaximized(uuidMaximize))
                    {
                        fullScreenMelsadexWebView = myMelsadexWebView;
                        fullScreenMelsadexWebView.toggleTouchEvent(bFullScreen);
                    }
                    else myMelsadexWebView.toggleTouchEvent(true);
                    countChild++;
                }
            }

            // WebView timers apply to every WebView, so resuming them on one view is enough.
            if (myMelsadexWebView != null)
                myMelsadexWebView.ResumeTimers();

            // Each leftover view is stopped before removal. Removing at countChild each time
            // shifts the next one into that index.
            while (ChildCount > countChild)
            {
                myMelsadexWebView = (MelsadexWebView)GetChildAt(countChild);
                myMelsadexWebView.Stop();

                RemoveViewAt(countChild);
            }
            int index = 0;
            GridView(new Rect(0, 0, Width, Height), ref index, ChildCount);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            ActivityVerification.LogDebug("OnLayout", "W:" + (right - left) + " H:" + (bottom - top));
            base.OnLayout(changed, left, top, right, bottom);

        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            ActivityVerification.LogDebug("OnSizeChanged", "W:" + w + " H:" + h);
            int index = 0;
            // Rebuilt before tiling, so a maximized child picks up the new full size in GridView.
            fullLayout = new LayoutParams(Width, Height, 0, 0);
            GridView(new Rect(0, 0, w, h), ref index, ChildCount);
            base.OnSizeChanged(w, h, oldw, oldh);
        }

        internal void Restore(MelsadexWebView cameraView)
        {
            // All children are shown again before the maximized one returns to its saved slot.
            for (int i = 0; i < ChildCount; i++)
            {
                GetChildAt(i).Visibility = ViewStates.Visible;
            }

            if (fullScreenMelsadexWebView != null)
            {
                fullScreenMelsadexWebView.LayoutParameters = oldLayout;
                fullScreenMelsadexWebView.toggleTouchEvent(true);
                if (ChildCount == 1)
                    executeJavaScript("javascript:scaleImage();");
                fullScreenMelsadexWebView = null;
            }

        }

        internal void Maximize(MelsadexWebView cameraView, bool bFullScreenState)
        {
            for (int i = 0; i < ChildCount; i++)
            {

                var v = (MelsadexWebView)GetChildAt(i);

                // The other views are set to Gone, while FreeMemory is called on every child, the
                // target included.
                if (v != cameraView)
                {
                    v.Visibility = ViewStates.Gone;
                }
                v.FreeMemory();
            }
            // The saved slot is taken only when the maximized view changes. Maximizing the same
            // view twice therefore does not overwrite oldLayout with the full layout.
            if (fullScreenMelsadexWebView != cameraView)
            {
                oldLayout = cameraView.LayoutParameters;
                fullScreenMelsadexWebView = cameraView;
                fullScreenMelsadexWebView.LayoutParameters = fullLayout;
                cameraView.toggleTouchEvent(bFullScreenState);
            }
            cameraView.errorReport("Maximize", 150);
        }

        public void MaximizeDoubleTap(MotionEvent e, bool bSelected)
        {
            // While a view is maximized it gets the double tap wherever it lands. Otherwise the
            // first child containing the point gets it.
            if (fullScreenMelsadexWebView != null)
            {
                fullScreenMelsadexWebView.doubleTap(bSelected);
                return;
            };
            for (int i = 0; i < ChildCount; i++)
            {
                var v = (MelsadexWebView)GetChildAt(i);
                if (v.isInside(e.GetX(), e.GetY()))
                {
                    v.doubleTap(bSelected);
                    return;
                }
            }
        }
        /// <summary>
        /// Splits the rect in two across its longer side, with areas in proportion to the counts,
        /// and recurses until one child per rect. For 5 children in 1000x600, a cut at x 400 puts 2
        /// children on the left as two 400x300 tiles. The right gets 3, split at x 600 into a
        /// 200x600 tile and a 400x600 part cut at y 300. Children take the tiles in index order.
        /// </summary>
        private void GridView(Rect rect, ref int index, int nb)
        {
            if (nb > 1)
            {
                int first = nb / 2;
                int second = nb - first;
                if (rect.Width() < rect.Height())
                {
                    Rect firstRect = new Rect(rect);
                    // Integer math: multiplying before dividing keeps the split proportional, for
                    // example 600*2/5 = 240.
                    firstRect.Bottom = rect.Top + rect.Height() * first / nb;

                    GridView(firstRect, ref index, first);
                    Rect secondRect = new Rect(rect);
                    secondRect.Top = firstRect.Bottom;
                    GridView(secondRect, ref index, second);
                }
                else
                {
                    Rect firstRect = new Rect(rect);
                    firstRect.Right = rect.Left + rect.Width() * first / nb;
                    GridView(firstRect, ref index, first);
                    Rect secondRect = new Rect(rect);
                    secondRect.Left = firstRect.Right;
                    GridView(secondRect, ref index, second);
                }

            }
            else if (nb > 0)
            {
                var v = GetChildAt(index);
                var layout = new LayoutParams(rect.Width(), rect.Height(), rect.Left, rect.Top);

                // The maximized child remembers its freshly computed slot for Restore and keeps
                // the full-area layout once that layout exists.
                if (fullScreenMelsadexWebView == v)
                {
                    oldLayout = layout;
                    v.Visibility = ViewStates.Visible;
                    if (fullLayout != null)
                        v.LayoutParameters = fullLayout;
                }
                else
                {

                    v.LayoutParameters = layout;
                    // While a child is maximized, all others stay hidden.
                    v.Visibility = fullScreenMelsadexWebView != null ? ViewStates.Gone : ViewStates.Visible;
                }

                index++;
            }
        }

        public WebViewAbsoluteLayout(Android.Content.Context context) : base(context)
        {
            this.SetBackgroundColor(Android.Graphics.Color.ParseColor("#ffe26666"));

        }

        public WebViewAbsoluteLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {

        }

        public WebViewAbsoluteLayout(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {

        }

        public WebViewAbsoluteLayout(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected WebViewAbsoluteLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal void executeJavaScript(string javascript)
        {
            if (fullScreenMelsadexWebView != null)
                fullScreenMelsadexWebView.LoadUrl(javascript);
        }

        internal string uuidMax()
        {
            // Returns "" when nothing is maximized.
            if (fullScreenMelsadexWebView == null) return "";
            return fullScreenMelsadexWebView.cam.uuid.ToString();
        }

        internal void RequestLayout(bool bFullScreenState)
        {
            if (fullScreenMelsadexWebView != null)
                fullScreenMelsadexWebView.toggleTouchEvent(bFullScreenState);
            RequestLayout();
        }

        internal void StopRequest()
        {
            for (int i = 0; i < ChildCount; i++)
                ((MelsadexWebView)GetChildAt(i)).stopAlarmRequest();
        }

        internal void changeConnection(bool bConnection, string wifiSsid)
        {
            for (int i = 0; i < ChildCount; i++)
                ((MelsadexWebView)GetChildAt(i)).changeConnection(Context, bConnection, wifiSsid);
        }

        internal bool sendMessage(Android.Content.Intent intent)
        {
            // Returns false only when the intent has no ALARM id. Otherwise it returns true, even
            // if no child matches.
            var uuid = (Java.Util.UUID)intent.GetSerializableExtra("ALARM");
            if (uuid == null) return false;
            for (int i = 0; i < ChildCount; i++)
            {
                var v = (MelsadexWebView)GetChildAt(i);
                // Every child whose camera has this id gets the intent, not only the first.
                if (v.cam.uuid.Equals(uuid))
                {
                    var message = intent.GetStringExtra("MESSAGE");
                    if (intent.Action == "ALARM")
                    {
                        // The alarm is raised only when MESSAGE is "1", and the count defaults to
                        // 1 when the extra is missing.
                        int count = intent.GetIntExtra("ALARM_COUNT", 1);
                        if (message == "1")
                            v.alarm(true, count);
                    }
                    else if (intent.Action == "MESSAGE")
                    {
                        // The status code defaults to 0 when absent.
                        var code = intent.GetIntExtra(Request.STATUSCODE, 0);
                        v.messageReport(message, code);
                    }
                }
            }
            return true;

        }
    }

}
