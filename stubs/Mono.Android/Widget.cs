// Stand-in for the Android host (Mono.Android): the widgets that the app and its layouts use; toasts on the console.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context) { }
        protected AbsoluteLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(Application.Context) { }

        /// <summary>
        /// Children are placed at x and y without the layout's padding and sized by their layout
        /// width and height, unlike Android, which adds padding and uses each child's measured
        /// size.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child.Visibility != ViewStates.Gone && child.LayoutParameters is LayoutParams p)
                    child.Layout(p.X, p.Y, p.X + p.Width, p.Y + p.Height);
            }
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height, int x, int y) : base(width, height)
            {
                X = x;
                Y = y;
            }

            public int X { get; set; }
            public int Y { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public InputTypes InputType { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CheckBox : Button
    {
        public CheckBox(Context context) : base(context) { }
        public bool Checked { get; set; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        /// <summary>
        /// The body is empty, so the bitmap is dropped, unlike Android, which displays it.
        /// </summary>
        public void SetImageBitmap(Bitmap bm) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) => this.text = text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Console.WriteLine("Toast: " + text);
    }
}
