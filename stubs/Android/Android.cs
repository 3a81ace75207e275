// Stand-in for Android.Runtime, Android.Manifest, Android.OS, Android.Net, Android.Util, Android.Graphics(.Drawables),
// Android.Provider (Xamarin.Android): plain, no XML is read; values live in plain .NET objects.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor
        | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) => Name = name;

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    // The generated Resource class calls this from its static constructors; the ids here are final already.
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Content = 0x01020002;
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    // The device's Android version: 8.0 (API 26), the first with notification channels.
    public class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This stub always returns API 26, so code testing SdkInt &gt;= O always takes the
            /// channel branch. On a device, the value is the device's own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
        }
    }

    public enum BuildVersionCodes
    {
        O = 26
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        // The app's process ends: every screen closes (the host's own process goes on).
        public static void KillProcess(int pid) => Android.App.AndroidHost.Encerrar();
    }

    // The shared storage folders, under <data folder>/storage.
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        /// <summary>
        /// This stub creates the folder if it is missing, whereas Android's method only returns the
        /// path without creating it.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Android.App.Application.Atual.PastaDados, "storage", type)).FullName);
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _texto;

        private Uri(string texto) => _texto = texto;

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public override string ToString() => _texto;
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1280;
        public int HeightPixels { get; set; } = 800;
    }

    public class SparseArray : Java.Lang.Object
    {
        private readonly SortedList<int, Java.Lang.Object> _itens = new SortedList<int, Java.Lang.Object>();

        public void Put(int key, Java.Lang.Object value) => _itens[key] = value;
        public int Size() => _itens.Count;
        public Java.Lang.Object ValueAt(int index) => _itens.Values[index];
    }

    public interface IAttributeSet { }
}

namespace Android.Graphics
{
    public enum Format { Unknown = 0, Rgb565 = 4 }

    public class Canvas : Java.Lang.Object { }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int ResourceId { get; set; }
        public int IntrinsicHeight { get; set; }

        public void SetBounds(int left, int top, int right, int bottom) { }
        public virtual void Draw(Android.Graphics.Canvas canvas) { }
    }

    public class AnimationDrawable : Drawable
    {
        public List<Drawable> Frames { get; } = new List<Drawable>();
        public bool IsRunning { get; private set; }

        /// <summary>
        /// This stub ignores the frame duration, and Start only sets IsRunning without animating
        /// anything.
        /// </summary>
        public void AddFrame(Drawable frame, int duration) => Frames.Add(frame);
        public void Start() => IsRunning = true;
        public void Stop() => IsRunning = false;
    }
}

namespace Android.Provider
{
    internal class Placeholder { }
}
