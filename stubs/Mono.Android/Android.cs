// Stand-in for the Android host (Mono.Android): the smaller parts that the app's files call.
using System;
using System.IO;
using System.Linq;
using Android.Content;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        Color(int argb) => this.argb = argb;
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(-1);
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        /// <summary>
        /// Takes the hex digits after the first character as they are, so "#RRGGBB" gets alpha 0
        /// and color names fail. Android makes six digits opaque and accepts names such as "red".
        /// </summary>
        public static Color ParseColor(string colorString) => new Color(unchecked((int)Convert.ToUInt32(colorString.Substring(1), 16)));
        public int ToArgb() => argb;
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public Rect(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom) { }
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    public sealed class Bitmap : Java.Lang.Object { }

    // Not reached when the app runs: no picture is shown in an ImageView.
    public class BitmapFactory : Java.Lang.Object
    {
        public static Bitmap DecodeFile(string pathName, Options opts) => throw new NotSupportedException();

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }

    public class GradientDrawable : Drawable
    {
        /// <summary>
        /// Both setters do nothing in this stub, whereas Android changes the drawable's fill and
        /// border.
        /// </summary>
        public void SetColor(Color argb) { }
        public void SetStroke(int width, Color color) { }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { JellyBean = 16, Lollipop = 21, M = 23 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always API 23 in this stub, whereas Android reports the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
        }
    }

    public sealed class Bundle : Java.Lang.Object { }

    public sealed class CancellationSignal : Java.Lang.Object { }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        public Java.IO.FileDescriptor FileDescriptor { get; }
        public void Close() { }
    }

    // External storage is the folder "sdcard" of the data folder.
    public static class Environment
    {
        public const string DirectoryPictures = "Pictures", MediaMounted = "mounted";
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Context.DataDir, "sdcard", type));
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string uri;
        Uri(string uri) => this.uri = uri;
        public static Uri Parse(string uriString) => new Uri(uriString);
        public string LastPathSegment => uri.Split('/').Last();
        public override string ToString() => uri;
    }

    // The connectivity broadcast: "extraInfo" holds the Wi-Fi network's SSID between double quotes.
    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE", ExtraNoConnectivity = "noConnectivity", ExtraExtraInfo = "extraInfo";
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object
    {
        /// <summary>
        /// The error code and certificate are dropped here, whereas Android keeps them for
        /// GetPrimaryError and Certificate.
        /// </summary>
        public SslError(int error, Java.Security.Cert.X509Certificate certificate, string url) => Url = url;
        public string Url { get; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) => Name = name;
        public string Name { get; }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, TextVariationPassword = 128 }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }

    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);

        static int Write(string priority, string tag, string msg)
        {
            Console.WriteLine($"{priority}/{tag}: {msg}");
            return 0;
        }
    }
}
