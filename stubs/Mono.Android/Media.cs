// Stand-in for the Android host (Mono.Android): the EXIF attributes of JPEG files, the media scanner and the media store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Content;
using Android.Provider;

namespace Android.Media
{
    public enum Orientation { Normal = 1, Rotate180 = 3, Rotate90 = 6, Rotate270 = 8 }

    // The attributes live in an APP1 "Exif" segment: a little-endian TIFF header and one IFD, written right after the JPEG's start.
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagMake = "Make", TagOrientation = "Orientation";
        const ushort orientation = 0x0112;
        static readonly Dictionary<string, ushort> tags = new() { [TagMake] = 0x010F, [TagOrientation] = orientation };
        readonly string path;
        readonly SortedDictionary<ushort, string> attributes = new();

        public ExifInterface(string filename)
        {
            path = filename;
            var jpeg = File.ReadAllBytes(path);
            var (at, size) = Segments(jpeg).FirstOrDefault(s => IsExif(jpeg, s.at));
            if (size > 0)
                Read(jpeg, at + 10);
        }

        // Not reached when the app runs: it saves its pictures as files.
        public ExifInterface(Java.IO.FileDescriptor fileDescriptor) => throw new NotSupportedException();

        /// <summary>
        /// A tag other than Make or Orientation throws KeyNotFoundException here, in both
        /// GetAttribute and SetAttribute, while Android's ExifInterface gives null for a tag it
        /// does not hold.
        /// </summary>
        public string GetAttribute(string tag) => attributes.GetValueOrDefault(tags[tag]);
        public void SetAttribute(string tag, string value) => attributes[tags[tag]] = value;

        /// <summary>
        /// Only Make and Orientation survive a save: the old Exif segment is cut out whole and a
        /// new one written from attributes alone, so any other tags in it are lost, unlike Android,
        /// which writes back every attribute it read.
        /// </summary>
        public void SaveAttributes()
        {
            var jpeg = File.ReadAllBytes(path);
            if (jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8)
                throw new IOException("ExifInterface only supports saving attributes on JPEG formats: " + path);
            var (at, size) = Segments(jpeg).FirstOrDefault(s => IsExif(jpeg, s.at));
            if (size == 0)
                at = 2;
            var tiff = new MemoryStream();
            var writer = new BinaryWriter(tiff);
            var strings = new MemoryStream();
            int stringsAt = 8 + 2 + 12 * attributes.Count + 4;
            writer.Write(Encoding.ASCII.GetBytes("II*\0"));
            writer.Write(8);
            writer.Write((ushort)attributes.Count);
            foreach (var (tag, value) in attributes)
            {
                writer.Write(tag);
                if (tag == orientation)
                {
                    writer.Write((ushort)3);
                    writer.Write(1);
                    writer.Write(int.Parse(value));
                    continue;
                }
                var text = Encoding.ASCII.GetBytes(value + "\0");
                writer.Write((ushort)2);
                writer.Write(text.Length);
                if (text.Length <= 4)
                    writer.Write(text.Concat(new byte[4 - text.Length]).ToArray());
                else
                {
                    writer.Write(stringsAt + (int)strings.Length);
                    strings.Write(text);
                }
            }
            writer.Write(0);
            writer.Write(strings.ToArray());
            int length = 8 + (int)tiff.Length;
            using var file = File.Create(path);
            file.Write(jpeg, 0, 2);
            file.Write(new byte[] { 0xFF, 0xE1, (byte)(length >> 8), (byte)length });
            file.Write(Encoding.ASCII.GetBytes("Exif\0\0"));
            file.Write(tiff.ToArray());
            file.Write(jpeg, 2, at - 2);
            file.Write(jpeg, at + size, jpeg.Length - at - size);
        }

        void Read(byte[] jpeg, int tiff)
        {
            bool little = jpeg[tiff] == 'I';
            int Number(int at, int bytes) => Enumerable.Range(0, bytes).Sum(i => jpeg[at + i] << 8 * (little ? i : bytes - 1 - i));
            int ifd = tiff + Number(tiff + 4, 4);
            for (int i = 0, entry = ifd + 2; i < Number(ifd, 2); i++, entry += 12)
            {
                var tag = (ushort)Number(entry, 2);
                if (!tags.ContainsValue(tag))
                    continue;
                int count = Number(entry + 4, 4);
                attributes[tag] = Number(entry + 2, 2) == 3
                    ? Number(entry + 8, 2).ToString()
                    : Encoding.ASCII.GetString(jpeg, count <= 4 ? entry + 8 : tiff + Number(entry + 8, 4), count - 1);
            }
        }

        // The segments before the picture's data, as (where, how long).
        static IEnumerable<(int at, int size)> Segments(byte[] jpeg)
        {
            for (int at = 2; at + 4 <= jpeg.Length && jpeg[at] == 0xFF && jpeg[at + 1] != 0xDA; at += 2 + (jpeg[at + 2] << 8 | jpeg[at + 3]))
                yield return (at, 2 + (jpeg[at + 2] << 8 | jpeg[at + 3]));
        }

        static bool IsExif(byte[] jpeg, int at) => jpeg[at + 1] == 0xE1 && Encoding.ASCII.GetString(jpeg, at + 4, 4) == "Exif";
    }

    // Connects at once; a scanned file becomes a row of the media store, content://media/external/images/media/<n>.
    public class MediaScannerConnection : Java.Lang.Object
    {
        static int count;
        readonly IMediaScannerConnectionClient client;

        public MediaScannerConnection(Context context, IMediaScannerConnectionClient client) => this.client = client;
        public void Connect() => client.OnMediaScannerConnected();
        /// <summary>
        /// Does nothing here, where Android unbinds from the scanner service.
        /// </summary>
        public void Disconnect() { }

        /// <summary>
        /// OnScanCompleted runs on the calling thread before ScanFile returns; Android calls it
        /// later, from another thread.
        /// </summary>
        public void ScanFile(string path, string mimeType)
        {
            Android.Net.Uri uri = null;
            if (File.Exists(path))
            {
                var row = new ContentValues();
                row.Put(MediaStore.Images.Media.InterfaceConsts.Data, path);
                uri = Android.Net.Uri.Parse(MediaStore.Images.Media.ExternalContentUri + "/" + Interlocked.Increment(ref count));
                lock (ContentResolver.Media)
                    ContentResolver.Media[uri.ToString()] = row;
            }
            client.OnScanCompleted(path, uri);
        }

        public interface IMediaScannerConnectionClient
        {
            void OnMediaScannerConnected();
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }
    }
}

namespace Android.Provider
{
    public sealed class MediaStore
    {
        public sealed class Images
        {
            public sealed class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts
                {
                    public const string BucketDisplayName = "bucket_display_name", Data = "_data", Description = "description",
                        DisplayName = "_display_name", Orientation = "orientation", Title = "title";
                }
            }
        }
    }
}
