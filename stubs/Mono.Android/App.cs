// Stand-in for the Android host (Mono.Android): the application, its activities and dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    // The host: made on a data folder (shared preferences, external storage); it keeps the running
    // activities and the dialogs shown, so that a launcher or a test can act as the user.
    public class Application : Context
    {
        public static readonly List<Activity> Activities = new();
        public static readonly List<AlertDialog> Dialogs = new();

        public Application(string dataDir)
        {
            DataDir = dataDir;
            Context = this;
            Activities.Clear();
            Dialogs.Clear();
            Receivers.Clear();
            Granted.Clear();
        }

        public static Context Context { get; private set; }
    }

    public class Activity : Context
    {
        View content;

        public Intent Intent { get; private set; }
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnDestroy() { }
        /// <summary>
        /// Runs the action at once on the calling thread, unlike Android, which posts it to the UI
        /// thread when called from another thread.
        /// </summary>
        public void RunOnUiThread(Action action) => action();
        public virtual bool DispatchTouchEvent(MotionEvent ev) => content != null && content.DispatchTouchEvent(ev);

        public void SetContentView(View view)
        {
            content = view;
            view.Root = true;
        }

        // The user answers Allow.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // No dialog appears and no OnRequestPermissionsResult call follows, as they would on
            // Android.
            foreach (var permission in permissions)
            {
                Granted.Add(permission);
                Log.Info("PermissionController", permission + " granted");
            }
        }

        public void Finish()
        {
            Application.Activities.Remove(this);
            // OnDestroy runs at once, without the OnPause and OnStop that Android calls first.
            OnDestroy();
            lock (Receivers)
                Receivers.RemoveAll(r => r.owner == this);
        }

        // Created, resumed, then laid out on the whole screen.
        internal void Start(Intent intent)
        {
            Intent = intent;
            Application.Activities.Add(this);
            OnCreate(null);
            // No OnStart runs between these, unlike in Android's lifecycle.
            OnResume();
            content?.Layout(0, 0, Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels);
        }

        internal void NewIntent(Intent intent)
        {
            OnNewIntent(intent);
            // OnNewIntent runs without a pause first, whereas Android pauses the activity before
            // delivering the intent.
            OnResume();
        }
    }

    public class AlertDialog : Java.Lang.Object
    {
        readonly Context context;
        readonly Dictionary<int, Button> buttons = new();
        string title, message;
        View view;

        AlertDialog(Context context) => this.context = context;
        public void SetTitle(string title) => this.title = title;
        public void SetMessage(string message) => this.message = message;
        public void SetView(View view) => this.view = view;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Positive, text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Negative, text, handler);
        public Button GetButton(int whichButton) => buttons.GetValueOrDefault(whichButton);
        public T FindViewById<T>(int id) where T : View => view?.FindViewById<T>(id);
        public void Dismiss() => Application.Dialogs.Remove(this);
        public event EventHandler CancelEvent;

        // the back key or a touch outside the dialog
        public void Cancel()
        {
            Dismiss();
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            Application.Dialogs.Add(this);
            Console.WriteLine($"Dialog: {title} {message} [{string.Join("] [", buttons.Values.Select(b => b.Text))}]");
        }

        void AddButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Button(context) { Text = text };
            button.Click += (sender, e) =>
            {
                Dismiss();
                handler?.Invoke(this, new DialogClickEventArgs((int)which));
            };
            buttons[(int)which] = button;
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;
            public Builder(Context context) => dialog = new AlertDialog(context);
            public AlertDialog Create() => dialog;
            /// <summary>
            /// Ignored here, whereas on Android a non-cancelable dialog ignores the back key and
            /// outside touches.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;

            public Builder SetMessage(string message)
            {
                dialog.SetMessage(message);
                return this;
            }

            public Builder SetView(View view)
            {
                dialog.SetView(view);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton(text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton2(text, handler);
                return this;
            }
        }
    }
}
