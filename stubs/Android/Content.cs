// Stand-in for Mono.Android's Android.Content, Android.Content.PM, Android.Content.Res, Android.OS
// and Android.Net: contexts, intents, bundles, shared preferences in files, the package manager
// reading the app's manifest, connectivity, and Handler posting to the device's main loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => Device.Package.PackageName;
        public virtual PackageManager PackageManager => new PackageManager();

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);

        public virtual Java.Lang.Object GetSystemService(string name) => Device.SystemService(name);

        public virtual void StartActivity(Intent intent) => Device.StartActivity(this, intent);

        public string GetString(int resId) => Device.Resources.String(resId);
    }

    public class ActivityNotFoundException : Exception { }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public Type Component { get; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent SetType(string type) { Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { Extras[name] = value; return this; }
        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;
        public int GetIntExtra(string name, int defaultValue) => Extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add(Action.Replace("android.intent.action.", ""));
            if (Component != null) parts.Add(Component.Name);
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add("type=" + Type);
            parts.AddRange(Extras.Select(e => e.Key.Replace("android.intent.extra.", "") + "=" + (e.Value is Intent i ? "[" + i + "]" : e.Value)));
            return string.Join(" ", parts);
        }
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    /// <summary>One XML file a name in the device's shared_prefs folder, as Android keeps them.</summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string path;
        readonly Dictionary<string, object> pending = new Dictionary<string, object>();

        public SharedPreferences(string name) { path = Path.Combine(Device.DataDir, "shared_prefs", name + ".xml"); }

        Dictionary<string, object> Read()
        {
            if (!File.Exists(path)) return new Dictionary<string, object>();
            return XElement.Load(path).Elements().ToDictionary(e => (string)e.Attribute("name"),
                e => e.Name == "int" ? (object)(int)e.Attribute("value") : e.Value);
        }

        /// <summary>
        /// Reading a key stored as a string throws InvalidCastException here, where Android throws
        /// ClassCastException.
        /// </summary>
        public int GetInt(string key, int defValue) => Read().TryGetValue(key, out var v) ? (int)v : defValue;
        public string GetString(string key, string defValue) => Read().TryGetValue(key, out var v) ? (string)v : defValue;
        public ISharedPreferencesEditor Edit() => new SharedPreferences(Path.GetFileNameWithoutExtension(path));
        public ISharedPreferencesEditor PutInt(string key, int value) { pending[key] = value; return this; }
        /// <summary>
        /// A null value is stored and written as an empty string element, so it reads back as ""
        /// here. On Android, putting null is the same as removing the key.
        /// </summary>
        public ISharedPreferencesEditor PutString(string key, string value) { pending[key] = value; return this; }

        public bool Commit()
        {
            var all = Read();
            foreach (var p in pending) all[p.Key] = p.Value;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XElement("map", all.Select(p => p.Value is int i
                ? new XElement("int", new XAttribute("name", p.Key), new XAttribute("value", i))
                : new XElement("string", new XAttribute("name", p.Key), p.Value))).Save(path);
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { None = 0 }
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public int VersionCode { get; set; }
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Exception { }

        /// <summary>Reads the app's AndroidManifest.xml: package, versionCode and versionName.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Device.Package.PackageName) throw new NameNotFoundException();
            return Device.Package;
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object { }
}

namespace Android.OS
{
    public enum BuildVersionCodes { M = 23, N = 24, O = 26, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at P (28) in this stub, while Android reports the level of the device it runs
            /// on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        internal List<(Type type, int containerId, string tag, Bundle arguments, bool hidden)> Fragments;
        public void PutString(string key, string value) { strings[key] = value; }
        public string GetString(string key) => strings.TryGetValue(key, out var v) ? v : null;
        public string GetString(string key, string defaultValue) => strings.TryGetValue(key, out var v) && v != null ? v : defaultValue;
    }

    public class Handler : Java.Lang.Object
    {
        public bool PostDelayed(Action action, long delayMillis)
        {
            Device.Loop.PostDelayed(action, delayMillis);
            return true;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        /// <summary>
        /// A null string throws ArgumentNullException here, where Android's Uri.parse throws
        /// NullPointerException.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));
        public override string ToString() => text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        /// <summary>
        /// Always true here; being offline shows only as a null ActiveNetworkInfo. Android reports
        /// the network's actual connection state.
        /// </summary>
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>Null while the device is offline, as when no network is active.</summary>
        public NetworkInfo ActiveNetworkInfo => Device.Online ? new NetworkInfo() : null;
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
