/*
 * Saves camera snapshots to shared storage and registers them with the media library. Init picks a
 * Pictures subfolder from the last segment of the package name. DownloadPicture then fetches a URL
 * asynchronously, with Basic or Digest credentials, into that folder. The handler built by
 * filecomplete checks the result through downloadedOK, records throughput, can show a downscaled
 * preview, writes the EXIF make and orientation, and hands the file to MediaScannerClient. Errors
 * go back to the caller through the nested IOSignal interface's errorReport.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AlarmDevice;
using Java.IO;
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Timers;
using Environment = Android.OS.Environment;

namespace AlarmPTZ
{
    class Download
    {
        /// <summary>
        /// Set by the file-download handler as Content-Length bytes divided by elapsed
        /// milliseconds, which is roughly kilobytes per second: 500000 bytes in 2000 ms gives 250.
        /// </summary>
        private static int kbytesPerSecond;
        /// <summary>
        /// Ends in a slash once Init has run. DownloadPicture prefixes every file name with it, so
        /// before Init file names stay relative.
        /// </summary>
        internal static string ImageAlertDir = "";
        internal static string ImageAlertSubDir = "AlarmZsnapshot";

        internal static void Init(Context context)
        {
            // Takes the text after the last dot of the package name, so "a.b.camera" yields
            // "camera". A name without a dot gives index -1, and the whole name is kept.
            int index = context.ApplicationInfo.PackageName.LastIndexOf(".");
            ImageAlertSubDir = context.ApplicationInfo.PackageName.Substring(index + 1);
            ImageAlertDir = GetDirectory(context, ImageAlertSubDir, false);
        }

        /// <summary>
        /// Returns a folder path ending in "/". With bPrivate it is the app's private directory;
        /// otherwise it is a subfolder of the public Pictures directory, created if absent. When
        /// Pictures cannot be found or created, the result is just "/".
        /// </summary>
        internal static string GetDirectory(Context context, string subdir, bool bPrivate)
        {

            string root;
            if (bPrivate)
            {// need <uses-permission  android:name="android.permission.READ_INTERNAL_STORAGE" />
                //          <uses-permission  android:name="android.permission.WRITE_INTERNAL_STORAGE"
                root = context.GetDir(subdir, FileCreationMode.Private).Path;
            }
            else
            {//  uses-permission android:name="android.permission.READ_EXTERNAL_STORAGE" />
             // uses-permission android:name="android.permission.WRITE_EXTERNAL_STORAGE" />
             // file:///storage/emulated/0/DCIM/AlarmZsnapshot/.jpg

                Java.IO.File picturesDir = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures);
                string cardRet = Environment.ExternalStorageState;
                ActivityVerification.LogDebug("InitDirectory :", picturesDir.Path + "-->" + cardRet);
                // Creates Pictures if absent, then rereads the storage state so the failure branch
                // below judges the state after the attempt.
                if (!picturesDir.Exists())
                    picturesDir.Mkdir();
                cardRet = Environment.ExternalStorageState;
                if (picturesDir.Exists())
                {
                    Java.IO.File alarmzdir = new Java.IO.File(picturesDir, subdir);
                    if (!alarmzdir.Exists())
                    {
                        alarmzdir.SetReadable(true);
                        alarmzdir.SetWritable(true);
                        alarmzdir.Mkdir();
                    }
                    root = alarmzdir.Path;
                }
                else
                {
                    // The user is sent to the memory card settings screen only when storage is not
                    // mounted. NewTask lets the activity start from a context that is not an
                    // activity.
                    if (!Environment.MediaMounted.Equals(cardRet))
                    {
                        Intent cardsetting = new Intent("android.settings.MEMORY_CARD_SETTINGS");
                        cardsetting.SetFlags(ActivityFlags.NewTask);
                        context.StartActivity(cardsetting);

                    }
                    ActivityVerification.LogDebug("InitDirectory :", picturesDir.Path + "-->" + cardRet);
                    // An empty root becomes "/" after the slash is appended below, so callers get
                    // "/" rather than an empty string on failure.
                    root = "";
                }
            }
            root += "/";
            return root;
        }

        /// <summary>
        /// Starts an asynchronous download of uri into ImageAlertDir plus filename and returns
        /// without waiting; the filecomplete handler deals with the result. The image, io, alarm
        /// and rotation arguments are only passed through to that handler.
        /// </summary>
        internal static void DownloadPicture(Context context, string filename, Uri uri, string userID, string password, bool digest, ImageView image, IOSignal io, int alarm, int rotation)
        {
            using (var webClient = new WebClient())
            {
                // when you need to authenticate   
                var crd = new CredentialCache();
                // The credentials are registered only for this exact uri and only under the one
                // scheme chosen by digest.
                if (digest)
                {
                    crd.Add(uri, "Digest", new NetworkCredential(userID, password));
                }
                else
                {
                    crd.Add(uri, "Basic", new NetworkCredential(userID, password));
                }
                webClient.Credentials = crd;

                //Cache Image
                webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                webClient.Headers.Add("Cache-Control", "no-cache");

                try
                {
                    filename = ImageAlertDir + filename;
                    // The handler is attached before DownloadFileAsync so the completion event
                    // cannot fire without it. DateTime.Now here is the start time used for the
                    // throughput figure.
                    webClient.DownloadFileCompleted += filecomplete(context, filename, image, DateTime.Now, io, alarm, rotation);
                    webClient.DownloadFileAsync(uri, filename);
                }
                catch (WebException ex)
                {
                    using (WebResponse response = ex.Response)
                    using (Stream data = response?.GetResponseStream())
                    {
                        var text = $"Download failed {(io != null ? io.name : filename)}:" + DateTime.Now.ToString("hh:mm:ss") + ex.Message;
                        io?.errorReport(text, 0);
                    }
                    webClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a handler for byte-array downloads. On success it inserts a MediaStore row with
        /// description, display name and orientation, and writes the bytes through the content
        /// resolver. It then stamps EXIF through the Uri overload of addFileToGallery, reads back
        /// the Data column for the real file path and scans that path. Without io, the description
        /// is "profilMedia" and the theme is black.
        /// </summary>
        private static DownloadDataCompletedEventHandler dataCompleted(Context context, string filename, ImageView image, DateTime start, IOSignal io, int alarm, int rotation)
        {
            return (sender, e) =>
            {
                var webClient = (WebClient)sender;
                if (downloadedOK(e, filename, io))
                {
                    var description = io?.getDescription(alarm, true) ?? "profilMedia";

                    ContentResolver contentResolver = context.ContentResolver;
                    ContentValues values = new ContentValues();
                    values.Put(MediaStore.Images.Media.InterfaceConsts.Description, description);
                    values.Put(MediaStore.Images.Media.InterfaceConsts.DisplayName, filename);
                    values.Put(MediaStore.Images.Media.InterfaceConsts.Orientation, rotation);
                    Android.Net.Uri imageUri = MediaStore.Images.Media.ExternalContentUri;
                    Android.Net.Uri newImageUri = contentResolver.Insert(imageUri, values);
                    Stream output = contentResolver.OpenOutputStream(newImageUri);
                    output.Write(e.Result, 0, e.Result.Length);
                    output.Close();

                    addFileToGallery(context, newImageUri, rotation, io, alarm);
                    values.Clear();
                    contentResolver.Update(newImageUri, values, null, null);
                    var theme = io?.getTheme(alarm) ?? Color.Black.ToArgb();

                    string[] projection = { MediaStore.Images.Media.InterfaceConsts.Data, MediaStore.Images.Media.InterfaceConsts.Orientation };
                    // Queries only the new row, so MoveToFirst lands on it and its Data column
                    // gives the on-disk path that the scanner needs.
                    ICursor cursor = context.ContentResolver.Query(newImageUri, projection, null, null, null, null);
                    cursor.MoveToFirst();
                    var dataIndex = cursor.GetColumnIndex(projection[0]);
                    string dataFile = cursor.GetString(dataIndex);
                    cursor.Close();

                    MediaScannerClient scanner = new MediaScannerClient(context, dataFile, io?.uuid, description, theme);

                    scanner.Scanfile();


                }
                webClient.Dispose();
            };
        }

        /// <summary>
        /// Builds the completion handler that DownloadPicture attaches. The lambda captures the
        /// arguments, so each download keeps its own file name, start time and target view.
        /// </summary>
        private static System.ComponentModel.AsyncCompletedEventHandler filecomplete(Context context, string filename, ImageView image, DateTime start, IOSignal io, int alarm, int rotation)
        {
            return (sender, e) =>
            {
                var webClient = (WebClient)sender;
                if (downloadedOK(e, filename, io))
                {
                    // Throughput is computed only when the server sent a numeric Content-Length
                    // and some time has elapsed, so a zero duration never divides.
                    if (long.TryParse(webClient.ResponseHeaders.Get("Content-Length"), out long bytesreceived))
                    {
                        var ms = (DateTime.Now - start).TotalMilliseconds;
                        if (ms > 0)
                        {
                            kbytesPerSecond = (int)(bytesreceived / ms);
                        }
                    }

                    if (image != null)
                    {
                        int viewWidth = context.Resources.DisplayMetrics.WidthPixels;

                        // The first decode, with InJustDecodeBounds set, reads only the image
                        // size. The sample size is the integer ratio to the screen width: a 4000
                        // px wide image on a 1080 px screen gives 3. Images no wider than the
                        // screen keep the default.
                        BitmapFactory.Options opts = new BitmapFactory.Options() { InJustDecodeBounds = true };
                        Bitmap resizedBMap = BitmapFactory.DecodeFile(filename, opts);
                        if (opts.OutWidth > viewWidth)
                            opts.InSampleSize = opts.OutWidth / viewWidth;

                        opts.InJustDecodeBounds = false;
                        resizedBMap = BitmapFactory.DecodeFile(filename, opts);
                        image.SetImageBitmap(resizedBMap);
                    }

                    // EXIF tagging and media scanning run even when no preview view was given.
                    addFileToGallery(context, filename, rotation, io, alarm);

                }
                webClient.Dispose();
            };
        }

        /// <summary>
        /// Returns true only when the download was neither cancelled nor failed. Otherwise it sends
        /// io, if any, a message naming io or the file, preferring the inner exception's message
        /// for errors, and writes a log line.
        /// </summary>
        public static bool downloadedOK(System.ComponentModel.AsyncCompletedEventArgs e, string filename, IOSignal io)
        {
            if (e.Cancelled)
            {
                var message = $"{ io?.name ?? filename} cancelled";
                io?.errorReport(message, 0);
                Log.Info("Download File Candelled", "" + filename);
            }
            else if (e.Error != null)
            {
                var message = $"{ io?.name ?? filename} error: ";
                if (e.Error.InnerException != null)
                {
                    io?.errorReport(message + e.Error.InnerException.Message, 0);
                }
                else
                {
                    io?.errorReport(message + e.Error.Message, 0);
                }
                Log.Info("Download File", e.Error.ToString());
            }
            else
                return true;
            return false;
        }

        /// <summary>
        /// Stamps EXIF tags into content addressed by a MediaStore Uri. The content is opened
        /// read-write because SaveAttributes rewrites it through the descriptor. The descriptor is
        /// synced and closed in finally, on success and on error alike.
        /// </summary>
        public static void addFileToGallery(Context context, Android.Net.Uri uri, int rotation, IOSignal io, int alarm)
        {
            ParcelFileDescriptor parcelFD = null;
            try
            {
                parcelFD = context.ContentResolver.OpenFileDescriptor(uri, "rw");
                ExifInterface imageFile = new ExifInterface(parcelFD.FileDescriptor);
                // The EXIF make is the signal name plus "_IO" and the alarm number, e.g.
                // "Cam1_IO0", or "profilMedia" without io.
                var tagmake = io != null ? $"{io.name}_IO{alarm}" : "profilMedia";
                var description = io?.getDescription(alarm, true) ?? "profilMedia";
                var theme = io?.getTheme(alarm) ?? Color.Black.ToArgb();
                if (!SetExifAttribute(imageFile, rotation, tagmake, description, theme))
                    io?.errorReport($"{tagmake} not a JPEG", 0);
            }
            catch
            {

            }
            finally
            {
                if (parcelFD != null)
                {
                    parcelFD.FileDescriptor.Sync();
                    parcelFD.Close();
                }
            }
        }

        /// <summary>
        /// Path-based counterpart used after file downloads. It tags the file, reports a save
        /// failure as "not a JPEG", then scans it so galleries list it and the scan-completed
        /// broadcast goes out. The tag passed to the scanner is io's uuid, not the EXIF make.
        /// </summary>
        public static void addFileToGallery(Context context, string filepath, int rotation, IOSignal io, int alarm)
        {
            ExifInterface imageFile = new ExifInterface(filepath);
            var tagmake = io != null ? $"{io.name}_IO{alarm}" : "profilMedia";
            var description = io?.getDescription(alarm, true) ?? "profilMedia";
            var theme = io?.getTheme(alarm) ?? Color.Black.ToArgb();
            if (!SetExifAttribute(imageFile, rotation, tagmake, description, theme))
                io?.errorReport($"{tagmake} not a JPEG", 0);

            MediaScannerClient scanner = new MediaScannerClient(context, filepath, io?.uuid, description, theme);
            scanner.Scanfile();
        }

        /// <summary>
        /// Writes the make and orientation tags and saves them. It returns false instead of
        /// throwing when SaveAttributes fails, and callers report that as a non-JPEG file.
        /// </summary>
        public static bool SetExifAttribute(ExifInterface imgExif, int rotation, string tagmake, string description, int color)
        {
            imgExif.SetAttribute(ExifInterface.TagMake, tagmake);
            var angle = getExifRotation(rotation);
            // The EXIF orientation is stored as the enum's numeric value in text form.
            imgExif.SetAttribute(ExifInterface.TagOrientation, $"{(int)angle}");
            try
            {
                imgExif.SaveAttributes();
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps degrees to an EXIF orientation. Only exactly 90, 180 and 270 rotate; any other
        /// value, including 0, -90 or 360, gives Normal.
        /// </summary>
        public static Android.Media.Orientation getExifRotation(int anglerotation)
        {
            switch (anglerotation)
            {
                case 90:
                    return Android.Media.Orientation.Rotate90;
                case 180:
                    return Android.Media.Orientation.Rotate180;
                case 270:
                    return Android.Media.Orientation.Rotate270;
                default:
                    return Android.Media.Orientation.Normal;
            }
        }

        /// <summary>
        /// Callback through which download code names its source and reports errors. It also
        /// supplies the description, theme and uuid used for EXIF and scan broadcasts; alarm
        /// selects which input's description and theme are meant.
        /// </summary>
        internal interface IOSignal
        {
            string name { get; set; }
            string uuid { get; }

            void errorReport(string message, int code);
            string getDescription(int alarm, bool v);
            int getTheme(int alarm);

        }

    }
}
