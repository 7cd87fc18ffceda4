// Stand-in for the Android host (Mono.Android): the Java types that the app's files call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace Java.Lang
{
    public class Object { }

    public interface IRunnable
    {
        void Run();
    }
}

namespace Java.IO
{
    public interface ISerializable { }

    public class File : Java.Lang.Object
    {
        public File(string path) => Path = path;
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }
        public string Path { get; }
        public bool Exists() => Directory.Exists(Path) || System.IO.File.Exists(Path);
        /// <summary>
        /// This also creates missing parents and returns true when the directory already exists,
        /// unlike Java's mkdir, which returns false in both cases.
        /// </summary>
        public bool Mkdir() => Directory.CreateDirectory(Path).Exists;
        /// <summary>
        /// Both setters ignore the flag and only report whether the path exists, unlike Java, which
        /// changes the permission.
        /// </summary>
        public bool SetReadable(bool readable) => Exists();
        public bool SetWritable(bool writable) => Exists();
    }

    public class FileDescriptor : Java.Lang.Object
    {
        public void Sync() { }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object, Java.IO.ISerializable
    {
        readonly Guid value;
        UUID(Guid value) => this.value = value;
        public static UUID RandomUUID() => new UUID(Guid.NewGuid());
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));
        public override bool Equals(object o) => o is UUID other && other.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) => Name = name;
        public string Name { get; }
    }
}

namespace Java.Security.Cert
{
    public abstract class Certificate : Java.Lang.Object { }

    public class X509Certificate : Certificate
    {
        internal X509Certificate2 Value;
    }

    public class CertificateFactory : Java.Lang.Object
    {
        public static CertificateFactory GetInstance(string type) => new CertificateFactory();

        public Certificate GenerateCertificate(Stream inStream)
        {
            var bytes = new MemoryStream();
            inStream.CopyTo(bytes);
            return new X509Certificate { Value = X509CertificateLoader.LoadCertificate(bytes.ToArray()) };
        }
    }
}

namespace Org.Json
{
    public class JSONArray : Java.Lang.Object
    {
        readonly List<object> values = new();

        public JSONArray Put(string value)
        {
            values.Add(value);
            return this;
        }

        public override string ToString() => JsonSerializer.Serialize(values);
    }
}
