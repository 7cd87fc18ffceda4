// Stand-in for the Android host (Mono.Android): contexts, intents and broadcasts, shared preferences in files
// under the data folder, the media store, assets from the app's Assets folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, SingleTop = 0x20000000 }

    public enum DialogButtonType { Positive = -1, Negative = -2 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;
        public int Which { get; }
    }

    public class Context : Java.Lang.Object
    {
        internal static string DataDir;
        internal static Assembly AppAssembly;
        internal static readonly List<(Context owner, BroadcastReceiver receiver, IntentFilter filter)> Receivers = new();
        internal static readonly HashSet<string> Granted = new();
        static readonly Resources resources = new Resources();
        static readonly Lazy<string> packageName = new(() => (string)XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Attribute("package"));

        public ApplicationInfo ApplicationInfo => new ApplicationInfo { PackageName = packageName.Value };
        public AssetManager Assets { get; } = new AssetManager();
        public Resources Resources => resources;
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Java.IO.File GetDir(string name, FileCreationMode mode)
        {
            var dir = new Java.IO.File(Path.Combine(DataDir, "app_" + name));
            dir.Mkdir();
            return dir;
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(Path.Combine(DataDir, "shared_prefs", name + ".xml"));

        /// <summary>
        /// Only permissions granted through RequestPermissions since the Application was made count
        /// here; Android keeps grants across runs.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers) Receivers.Add((this, receiver, filter));
            // Always null here, whereas Android returns the last matching sticky broadcast, if
            // any.
            return null;
        }

        /// <summary>
        /// Each matching receiver runs on the calling thread before this returns, unlike Android,
        /// which delivers the broadcast later on the receiver's main thread.
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
            BroadcastReceiver[] matching;
            // Matches on action alone, since this filter holds no categories or data.
            lock (Receivers) matching = Receivers.Where(r => r.filter.HasAction(intent.Action)).Select(r => r.receiver).ToArray();
            foreach (var receiver in matching)
                receiver.OnReceive(this, intent);
        }

        // An intent for one of the app's activities reaches the running one (SingleTop) or starts a new one.
        public void StartActivity(Intent intent)
        {
            Log.Info("ActivityManager", $"START {intent.Action} {intent.Component}");
            // Intents without a component are dropped silently, whereas Android resolves them by
            // action or throws ActivityNotFoundException.
            if (intent.Component == null)
                return;
            AppAssembly = intent.Component.Assembly;
            var running = Application.Activities.FirstOrDefault(a => a.GetType() == intent.Component);
            if (running != null && intent.Flags.HasFlag(ActivityFlags.SingleTop))
                running.NewIntent(intent);
            else
                ((Activity)Activator.CreateInstance(intent.Component)).Start(intent);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new();
        public IntentFilter(string action) => actions.Add(action);
        public void AddAction(string action) => actions.Add(action);
        public bool HasAction(string action) => actions.Contains(action);
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, object> extras = new();
        internal Type Component;

        public Intent(string action) => Action = action;
        public Intent(Context packageContext, Type type) => Component = type;
        public string Action { get; set; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags) => SetFlags(Flags | flags);
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, Java.IO.ISerializable value) => Put(name, value);
        public string GetStringExtra(string name) => extras.GetValueOrDefault(name) as string;
        public int GetIntExtra(string name, int defaultValue) => extras.GetValueOrDefault(name) is int value ? value : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.GetValueOrDefault(name) is bool value ? value : defaultValue;
        public Java.IO.ISerializable GetSerializableExtra(string name) => extras.GetValueOrDefault(name) as Java.IO.ISerializable;

        Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    // Android's own file format: <map><string name="k">v</string><boolean name="k" value="true" /></map>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string path;
        readonly Dictionary<string, object> changes = new();
        internal SharedPreferences(string path) => this.path = path;

        /// <summary>
        /// Only boolean elements keep their type. Any other element, such as Android's int or long,
        /// comes back as its text.
        /// </summary>
        Dictionary<string, object> Read() => File.Exists(path)
            ? XElement.Load(path).Elements().ToDictionary(e => (string)e.Attribute("name"), e => e.Name == "boolean" ? (object)(bool)e.Attribute("value") : e.Value)
            : new();

        public bool Contains(string key) => Read().ContainsKey(key);
        /// <summary>
        /// A key holding a boolean gives null here, whereas Android throws ClassCastException.
        /// </summary>
        public string GetString(string key, string defValue) => Read().GetValueOrDefault(key, defValue) as string;
        public bool GetBoolean(string key, bool defValue) => Read().GetValueOrDefault(key) is bool value ? value : defValue;
        public ISharedPreferencesEditor Edit() => new SharedPreferences(path);
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Change(key, value);
        public ISharedPreferencesEditor PutString(string key, string value) => Change(key, value);
        public ISharedPreferencesEditor Remove(string key) => Change(key, null);

        ISharedPreferencesEditor Change(string key, object value)
        {
            changes[key] = value;
            return this;
        }

        public bool Commit()
        {
            var map = Read();
            foreach (var change in changes)
                if (change.Value == null)
                    map.Remove(change.Key);
                else
                    map[change.Key] = change.Value;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XElement("map", map.Select(p => p.Value is bool value
                ? new XElement("boolean", new XAttribute("name", p.Key), new XAttribute("value", value))
                : new XElement("string", new XAttribute("name", p.Key), p.Value))).Save(path);
            // Always true; a failed write throws rather than returning false as on Android.
            return true;
        }
    }

    public sealed class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new();
        public void Put(string key, string value) => Values[key] = value;
        public void Put(string key, int value) => Values[key] = value;
        public void Clear() => Values.Clear();
    }

    // The media store: rows that the media scanner adds, by their content:// uri.
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly Dictionary<string, ContentValues> Media = new();

        public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs)
        {
            lock (Media)
            {
                // Rows match on the exact uri string, and where and selectionArgs are ignored,
                // unlike in Android's media provider.
                if (!Media.TryGetValue(uri.ToString(), out var row))
                    return 0;
                foreach (var value in values.Values)
                    row.Values[value.Key] = value.Value;
                return 1;
            }
        }

        // Not reached when the app runs: it saves its pictures as files and lets the scanner add them.
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values) => throw new NotSupportedException();
        public Stream OpenOutputStream(Android.Net.Uri uri) => throw new NotSupportedException();
        public ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode) => throw new NotSupportedException();
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder, CancellationSignal cancellationSignal) => throw new NotSupportedException();
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName;
    }
}

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }

    // The host's screen: a phone's, in portrait.
    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3 };
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}
