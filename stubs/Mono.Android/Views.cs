// Stand-in for the Android host (Mono.Android): views with bounds, children and a layout pass, touch dispatch,
// the gesture detectors, and the layout inflater that builds views from the app's layout XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Widget;
using Java.Lang;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public interface IViewParent { }

    public class View : Java.Lang.Object
    {
        static bool layingOut;
        internal bool Root;
        ViewStates visibility;
        ViewGroup.LayoutParams layoutParameters;

        public View(Context context) => Context = context;
        public Context Context { get; }
        public int Id { get; set; }
        public IViewParent Parent { get; internal set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public Drawable Background { get; set; }
        public event EventHandler Click;
        public event EventHandler LongClick;
        public event EventHandler<TouchEventArgs> Touch;

        public ViewStates Visibility
        {
            get => visibility;
            set
            {
                visibility = value;
                RequestLayout();
            }
        }

        public ViewGroup.LayoutParams LayoutParameters
        {
            get => layoutParameters;
            set
            {
                layoutParameters = value;
                RequestLayout();
            }
        }

        /// <summary>
        /// Background is left unchanged here, where Android replaces it with a ColorDrawable of the
        /// color.
        /// </summary>
        public void SetBackgroundColor(Color color) { }
        public void SetBackgroundDrawable(Drawable d) => Background = d;
        /// <summary>
        /// Padding is ignored and not stored, unlike Android.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        public T FindViewById<T>(int id) where T : View => (T)Find(id);
        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>
        /// The action runs at once on the calling thread, before Post returns; Android queues it to
        /// run later on the UI thread.
        /// </summary>
        public bool Post(IRunnable action)
        {
            action.Run();
            return true;
        }

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool PerformLongClick()
        {
            LongClick?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void GetLocationOnScreen(int[] location)
        {
            location[0] = Left;
            location[1] = Top;
            for (var parent = Parent as View; parent != null; parent = parent.Parent as View)
            {
                location[0] += parent.Left;
                location[1] += parent.Top;
            }
        }

        public void Layout(int l, int t, int r, int b)
        {
            bool outer = !layingOut, changed = l != Left || t != Top || r != Right || b != Bottom;
            int oldw = Width, oldh = Height;
            layingOut = true;
            (Left, Top, Right, Bottom) = (l, t, r, b);
            if (Width != oldw || Height != oldh)
                OnSizeChanged(Width, Height, oldw, oldh);
            OnLayout(changed, l, t, r, b);
            if (outer)
                layingOut = false;
        }

        // The layout pass runs again from the activity's content view, unless one is running.
        public virtual void RequestLayout()
        {
            if (Parent is View parent)
                parent.RequestLayout();
            else if (Root && !layingOut)
                Layout(Left, Top, Right, Bottom);
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// With a Touch handler attached, OnTouchEvent is skipped even when the handler sets
        /// Handled to false; Android then falls back to OnTouchEvent.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch == null)
                return OnTouchEvent(e);
            var args = new TouchEventArgs(true, e);
            Touch(this, args);
            return args.Handled;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new();

        protected ViewGroup(Context context) : base(context) { }
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index < children.Count ? children[index] : null;
        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
            RequestLayout();
        }

        public void RemoveViewAt(int index)
        {
            children[index].Parent = null;
            children.RemoveAt(index);
            RequestLayout();
        }

        // The topmost visible child under the touch gets it first; then this view.
        public override bool DispatchTouchEvent(MotionEvent e) =>
            children.AsEnumerable().Reverse().Any(c => c.Visibility == ViewStates.Visible
                && e.GetX() >= c.Left && e.GetX() < c.Right && e.GetY() >= c.Top && e.GetY() < c.Bottom && c.DispatchTouchEvent(e))
            || base.DispatchTouchEvent(e);

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }
    public enum MetaKeyStates { None = 0 }
    public enum Edge { None = 0 }
    public enum InputSourceType { Touchscreen = 4098 }
    public enum MotionEventFlags { None = 0 }

    public sealed class MotionEvent : Java.Lang.Object
    {
        PointerCoords[] pointers;

        public MotionEventActions Action { get; private set; }
        public long EventTime { get; private set; }
        public int PointerCount => pointers.Length;
        public float GetX() => GetX(0);
        public float GetY() => GetY(0);
        public float GetX(int pointerIndex) => pointers[pointerIndex].X;
        public float GetY(int pointerIndex) => pointers[pointerIndex].Y;

        /// <summary>
        /// Only the action, the event time and the first pointerCount coordinates are kept; the
        /// other arguments are ignored.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, int pointerCount, int[] pointerIds, PointerCoords[] pointerCoords,
            MetaKeyStates metaState, float xPrecision, float yPrecision, int deviceId, Edge edgeFlags, InputSourceType source, MotionEventFlags flags) =>
            new MotionEvent { Action = action, EventTime = eventTime, pointers = pointerCoords.Take(pointerCount).ToArray() };

        public sealed class PointerCoords : Java.Lang.Object
        {
            public float X { get; set; }
            public float Y { get; set; }
        }
    }

    // A second touch down within 300 ms near the first is a double tap; a move after a touch down is a scroll.
    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener listener;
        MotionEvent down, last;

        public GestureDetector(Context context, IOnGestureListener listener) => this.listener = listener;

        public bool OnTouchEvent(MotionEvent ev)
        {
            if (ev.Action == MotionEventActions.Down)
            {
                bool doubleTap = down != null && ev.EventTime - down.EventTime < 300 && Math.Abs(ev.GetX() - down.GetX()) + Math.Abs(ev.GetY() - down.GetY()) < 100;
                down = last = ev;
                return doubleTap && ((IOnDoubleTapListener)listener).OnDoubleTap(ev);
            }
            // Any move scrolls here, however small, while Android waits until the pointer has left
            // the touch slop.
            if (ev.Action != MotionEventActions.Move || last == null || ev.PointerCount > 1)
                return false;
            bool handled = listener.OnScroll(down, ev, last.GetX() - ev.GetX(), last.GetY() - ev.GetY());
            last = ev;
            return handled;
        }

        public interface IOnGestureListener
        {
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
        }

        public interface IOnDoubleTapListener
        {
            bool OnDoubleTap(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual bool OnDoubleTap(MotionEvent e) => false;
        }
    }

    // Two pointers moving apart or together: the scale factor is their distance over the one before;
    // a scale begins when the second pointer comes down and ends when it goes up.
    public class ScaleGestureDetector : Java.Lang.Object
    {
        readonly IOnScaleGestureListener listener;
        float span;
        bool inProgress;

        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) => this.listener = listener;
        public float ScaleFactor { get; private set; } = 1;

        public bool OnTouchEvent(MotionEvent ev)
        {
            if (ev.PointerCount < 2)
            {
                if (inProgress)
                    listener.OnScaleEnd(this);
                span = 0;
                inProgress = false;
                return false;
            }
            float current = MathF.Sqrt(MathF.Pow(ev.GetX(0) - ev.GetX(1), 2) + MathF.Pow(ev.GetY(0) - ev.GetY(1), 2));
            bool handled = false;
            if (span == 0)
                inProgress = listener.OnScaleBegin(this);
            else if (inProgress)
            {
                ScaleFactor = current / span;
                handled = listener.OnScale(this);
            }
            span = current;
            return handled;
        }

        public interface IOnScaleGestureListener
        {
            bool OnScale(ScaleGestureDetector detector);
            bool OnScaleBegin(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Context context;

        LayoutInflater(Context context) => this.context = context;
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        // Resources/layout/<name>.xml, where name is the app's Resource.Layout field of that id.
        public View Inflate(int resource, ViewGroup root)
        {
            var ids = Context.AppAssembly.GetTypes().First(t => t.Name == "Resource");
            var name = ids.GetNestedType("Layout").GetFields().First(f => (int)f.GetValue(null) == resource).Name;
            return Build(XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml")), ids.GetNestedType("Id"));
        }

        View Build(XElement element, Type ids)
        {
            // Only id, text and a textPassword inputType are read, and sizes and all other
            // attributes are ignored; each tag must name a class in Android.Widget.
            var view = (View)Activator.CreateInstance(Type.GetType("Android.Widget." + element.Name.LocalName), context);
            var id = (string)element.Attribute(android + "id");
            if (id != null)
                view.Id = (int)ids.GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
            if (view is TextView text)
            {
                text.Text = (string)element.Attribute(android + "text");
                if ((string)element.Attribute(android + "inputType") == "textPassword")
                    text.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
            }
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Build(child, ids));
            return view;
        }
    }
}
