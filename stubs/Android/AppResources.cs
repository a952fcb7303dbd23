// Stand-in for the Android resource system: reads the app's compiled Resource class and the layout,
// menu, values and manifest XML that its build embeds, as the APK would carry them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.PM;

namespace StandIn
{
    public class AppResources
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly Assembly app;
        readonly Type resource;
        readonly Dictionary<string, string> strings;

        public AppResources(Assembly app)
        {
            this.app = app;
            resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            // Only the default values/strings.xml is read, so qualified folders such as values-ja
            // are never chosen, unlike Android, which picks them by the device configuration.
            strings = Xml("Resources/values/strings.xml").Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
        }

        XElement Xml(string name)
        {
            using var stream = app.GetManifestResourceStream(name) ?? throw new FileNotFoundException("resource not in the app: " + name);
            return XElement.Load(stream);
        }

        string Name(string kind, int id) => resource.GetNestedType(kind)?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id)?.Name;

        int Value(string kind, string name) => (int?)resource.GetNestedType(kind)?.GetField(name)?.GetRawConstantValue()
            ?? throw new Android.Content.Res.Resources.NotFoundException(kind + " " + name);

        public XElement Layout(int id) => Xml("Resources/layout/" + (Name("Layout", id) ?? throw new Android.Content.Res.Resources.NotFoundException("layout " + id)) + ".xml");
        /// <summary>
        /// An unknown menu id gives a FileNotFoundException for an empty name here, where Android
        /// throws Resources.NotFoundException.
        /// </summary>
        public XElement Menu(int id) => Xml("Resources/menu/" + Name("Menu", id) + ".xml");
        public string String(string name) => strings.TryGetValue(name, out var s) ? s : throw new Android.Content.Res.Resources.NotFoundException("string " + name);
        public string String(int id) => String(Name("String", id) ?? throw new Android.Content.Res.Resources.NotFoundException("string " + id));

        /// <summary>"@+id/name" or "@id/name" to the app's id, or "@android:id/name" to the framework's.</summary>
        public int Id(string reference)
        {
            string name = reference.Substring(reference.IndexOf('/') + 1);
            if (reference.StartsWith("@android:")) return (int)typeof(Android.Resource.Id).GetField(char.ToUpper(name[0]) + name.Substring(1)).GetRawConstantValue();
            return Value("Id", name);
        }

        public string IdName(int id) => id == Android.Resource.Id.Home ? "home" : Name("Id", id) ?? id.ToString();
        public string DrawableName(int id) => Name("Drawable", id) ?? throw new Android.Content.Res.Resources.NotFoundException("drawable " + id);

        public PackageInfo Package()
        {
            var manifest = Xml("Properties/AndroidManifest.xml");
            return new PackageInfo
            {
                PackageName = (string)manifest.Attribute("package"),
                VersionCode = (int)manifest.Attribute(AndroidNs + "versionCode"),
                VersionName = (string)manifest.Attribute(AndroidNs + "versionName"),
            };
        }
    }
}
