// Stand-in for Mono.Android's Android.Views: views with ids, visibility, enabled state and clicks,
// view groups, the layout inflater that builds views from the app's layout XML, and menus.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Left = 3, Start = 8388611 }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
    }

    public class View : Java.Lang.Object
    {
        public interface IOnClickListener { void OnClick(View v); }

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup Parent { get; internal set; }
        public event EventHandler Click;

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>The children that are on screen: what the device prints and what a touch can reach.</summary>
        internal virtual IEnumerable<View> Shown() => Enumerable.Empty<View>();

        /// <summary>What the screen says of this view, after its id name.</summary>
        internal virtual string Describe() => null;

        internal virtual void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        internal virtual void SetAttribute(string name, string value)
        {
            if (name == "visibility") Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), value, true);
            else if (name == "enabled") Enabled = value == "true";
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => children[index];

        public void AddView(View child)
        {
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent.");
            children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child)) child.Parent = null;
        }

        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
        internal override IEnumerable<View> Shown() => children;
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, string> Classes = new Dictionary<string, string>
        {
            ["android.support.v4.widget.DrawerLayout"] = "Android.Support.V4.Widget.DrawerLayout",
            ["android.support.v7.widget.Toolbar"] = "Android.Support.V7.Widget.Toolbar",
            ["com.google.android.gms.ads.AdView"] = "Android.Gms.Ads.AdView",
        };

        readonly Context context;

        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(Device.Resources.Layout(resource));
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        View Create(XElement element)
        {
            string name = element.Name.LocalName;
            string typeName = Classes.TryGetValue(name, out var mapped) ? mapped : null;
            // A class name with a dot that is not in the table fails here, while Android's
            // inflater loads any view class by its full name.
            var type = typeName != null ? typeof(View).Assembly.GetType(typeName)
                : name.Contains('.') ? null
                : typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            if (type == null || !typeof(View).IsAssignableFrom(type)) throw new InflateException("Binary XML file: Error inflating class " + name);
            var view = (View)Activator.CreateInstance(type, context);
            // Only attributes in the android namespace are read, and SetAttribute drops those it
            // does not know, while Android passes every attribute to the view's constructor.
            foreach (var a in element.Attributes().Where(a => a.Name.Namespace == AndroidNs))
            {
                string value = a.Value;
                if (a.Name.LocalName == "id") view.Id = Device.Resources.Id(value);
                else view.SetAttribute(a.Name.LocalName, value.StartsWith("@string/") ? Device.Resources.String(value.Substring(8)) : value);
            }
            foreach (var child in element.Elements())
            {
                if (!(view is ViewGroup group)) throw new InflateException("Binary XML file: " + name + " cannot hold children");
                group.AddView(Create(child));
            }
            return view;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(int itemId, string title);
        IReadOnlyList<IMenuItem> Items { get; }
    }

    class Menu : IMenu
    {
        class Item : IMenuItem
        {
            public int ItemId { get; set; }
            public string Title { get; set; }
        }

        readonly List<IMenuItem> items = new List<IMenuItem>();
        public IMenuItem Add(int itemId, string title) { var i = new Item { ItemId = itemId, Title = title }; items.Add(i); return i; }
        public IReadOnlyList<IMenuItem> Items => items;
    }

    public class MenuInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public void Inflate(int menuRes, IMenu menu)
        {
            // Only top-level item elements are read, with their id and title; unlike Android's
            // MenuInflater, groups, submenus, icons and showAsAction are not handled.
            foreach (var item in Device.Resources.Menu(menuRes).Elements("item"))
            {
                string title = (string)item.Attribute(AndroidNs + "title") ?? "";
                menu.Add(Device.Resources.Id((string)item.Attribute(AndroidNs + "id")), title.StartsWith("@string/") ? Device.Resources.String(title.Substring(8)) : title);
            }
        }
    }
}
