// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res, Android.Text (Xamarin.Android): plain, no XML
// is read. Contexts answer from the running Application (see AndroidHost): its data folder, its system services and
// its record of started intents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string ClipboardService = "clipboard";
        public const string PrintService = "print";
        public const string NotificationService = "notification";

        public virtual Java.Lang.Object GetSystemService(string name) => Application.Atual.GetSystemService(name);
        public Context ApplicationContext => Application.Atual;
        /// <summary>
        /// This is a fixed name here, while Android answers the package named in the app's
        /// manifest.
        /// </summary>
        public string PackageName => "br.com.gardaren.droid";
        public virtual Resources Resources => Application.Atual.Resources;
        public Java.IO.File FilesDir => Pasta("files");
        public Java.IO.File CacheDir => Pasta("cache");
        public Java.IO.File GetExternalFilesDir(string type) => Pasta(System.IO.Path.Combine("external", type ?? ""));
        /// <summary>
        /// Every intent is recorded and none fails here, while Android throws
        /// ActivityNotFoundException when no activity can handle the intent.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Application.Atual.Iniciar(intent);

        private static Java.IO.File Pasta(string nome) =>
            new Java.IO.File(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.Atual.PastaDados, nome)).FullName);
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, ClearTop = 0x04000000, NewTask = 0x10000000 }

    // Recorded by StartActivity; one that names an activity class also opens it.
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type) => ActivityType = type;

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public Type ActivityType { get; }
        public ActivityFlags Flags { get; private set; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Data is kept here, unlike Android, whose setType clears any data set before it.
        /// </summary>
        public Intent SetType(string type) => SetDataAndType(Data, type);
        public Intent PutExtra(string name, string value) => Guarda(name, value);
        public Intent PutExtra(string name, Android.Net.Uri value) => Guarda(name, value);

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) => new Intent("android.intent.action.CHOOSER").Guarda("android.intent.extra.INTENT", target);

        private Intent Guarda(string name, object value)
        {
            Extras[name] = value;
            return this;
        }
    }

    public interface IDialogInterface { }

    public interface IDialogInterfaceOnKeyListener
    {
        bool OnKey(IDialogInterface dialog, [Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e);
    }

    public class ClipData : Java.Lang.Object
    {
        public string Text { get; private set; }

        public static ClipData NewPlainText(string label, string text) => new ClipData { Text = text };
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges { KeyboardHidden = 0x20, Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        // Looks the name up in the app's generated Resource class (Resource.<DefType>.<name>); 0 when absent.
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored here and name must be a bare field name, while Android also
            // resolves a full package:type/entry name.
            var classe = char.ToUpperInvariant(defType[0]) + defType.Substring(1);
            var campo = AndroidHost.Assemblies.SelectMany(a => a.GetTypes()).Where(t => t.Name == classe && t.DeclaringType?.Name == "Resource")
                .Select(t => t.GetField(name, BindingFlags.Public | BindingFlags.Static)).FirstOrDefault(f => f != null);
            return campo == null ? 0 : (int)campo.GetValue(null);
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassText = 1, ClassNumber = 2, NumberFlagDecimal = 0x2000 }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) => Text = text;

        // The run-time object is the string itself, so Text.ToString() gives the text.
        public IEnumerable<char> Text { get; }
    }

    public interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
        int Length();
    }
}
