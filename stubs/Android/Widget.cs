// Stand-in for Mono.Android's Android.Widget and Android.Text: text, buttons, edit boxes, images,
// progress bars, layouts, lists and spinners with their adapters (as Android runs them), toasts,
// and HTML text with links.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        string text;
        /// <summary>
        /// The context and duration are ignored, and Show writes the text to the device log instead
        /// of displaying it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Device.Log("toast: " + text);
    }

    public class FrameLayout : ViewGroup { public FrameLayout(Context c) : base(c) { } }
    public class LinearLayout : ViewGroup { public LinearLayout(Context c) : base(c) { } }
    public class ScrollView : ViewGroup { public ScrollView(Context c) : base(c) { } }

    public class TextView : View
    {
        ICharSequence text = new SpannedString("", null);

        public TextView(Context c) : base(c) { }

        public string Text { get => text.ToString(); set => text = new SpannedString(value ?? "", null); }
        public ICharSequence TextFormatted { get => text; set => text = value ?? new SpannedString("", null); }
        public string Hint { get; set; }
        public IMovementMethod MovementMethod { get; set; }

        internal override string Describe() => "\"" + Text + "\"" + (Hint != null && Text == "" ? " (hint: " + Hint + ")" : "");

        /// <summary>With LinkMovementMethod a touch on a link opens it, as URLSpan does.</summary>
        internal override void PerformClick()
        {
            // A click anywhere on the view opens its single link, while LinkMovementMethod opens
            // the link under the touch point and leaves the rest of the text alone.
            if (MovementMethod is LinkMovementMethod && text is SpannedString s && s.Url != null)
                Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(s.Url)));
            else base.PerformClick();
        }

        internal override void SetAttribute(string name, string value)
        {
            if (name == "text") Text = value;
            else if (name == "hint") Hint = value;
            else base.SetAttribute(name, value);
        }
    }

    public class Button : TextView
    {
        public Button(Context c) : base(c) { }
        internal override string Describe() => "[" + Text + "]";
    }

    public class EditText : TextView
    {
        public EditText(Context c) : base(c) { }
        internal override string Describe() => "[edit " + base.Describe() + "]";
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context c) : base(c) { }
        internal override string Describe() => "(loading...)";
    }

    public class ImageView : View
    {
        internal object Request;

        public ImageView(Context c) : base(c) { }

        /// <summary>The drawable name or the loaded URL that the view shows.</summary>
        public string Source { get; internal set; }

        public void SetImageResource(int resId) { Source = "@drawable/" + Device.Resources.DrawableName(resId); }

        internal override string Describe() => "<image " + (Source ?? "none") + ">";

        internal override void SetAttribute(string name, string value)
        {
            if (name == "src") Source = value;
            else base.SetAttribute(name, value);
        }
    }

    public interface IAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly Context context;
        readonly IList items;

        /// <summary>
        /// The layout resource id is ignored: GetView makes a bare TextView with id Text1 instead
        /// of inflating that layout.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList objects) { this.context = context; items = objects; }

        public override int Count => items.Count;
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView ?? new TextView(context) { Id = Android.Resource.Id.Text1 };
            view.Text = items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, (IList)objects) { }
    }

    public abstract class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }

        protected AdapterView(Context c) : base(c) { }

        internal readonly List<View> Rows = new List<View>();
        internal IAdapter CurrentAdapter;
        bool layoutQueued;

        internal void SetAdapter(IAdapter adapter)
        {
            if (CurrentAdapter is BaseAdapter old) old.Changed -= RequestLayout;
            CurrentAdapter = adapter;
            if (adapter is BaseAdapter b) b.Changed += RequestLayout;
            Rows.Clear();
            RequestLayout();
        }

        /// <summary>Rows are laid out on the main loop, through the adapter's GetView, reusing row views.</summary>
        void RequestLayout()
        {
            if (layoutQueued) return;
            layoutQueued = true;
            Device.Loop.Enqueue(() =>
            {
                layoutQueued = false;
                int count = CurrentAdapter?.Count ?? 0;
                // Every row is built, while a real ListView creates views only for the rows on
                // screen.
                for (int i = 0; i < count; i++)
                {
                    var row = CurrentAdapter.GetView(i, i < Rows.Count ? Rows[i] : null, this);
                    if (i < Rows.Count) Rows[i] = row; else Rows.Add(row);
                }
                if (Rows.Count > count) Rows.RemoveRange(count, Rows.Count - count);
            });
        }

        /// <summary>
        /// Rows are not searched, unlike Android, where FindViewById on a list looks through its
        /// child views too.
        /// </summary>
        internal override View Find(int id) => Id == id ? this : null;
    }

    public class ListView : AdapterView
    {
        public ListView(Context c) : base(c) { }

        public IListAdapter Adapter { get => (IListAdapter)CurrentAdapter; set => SetAdapter(value); }
        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal void PerformItemClick(int position)
        {
            if (CurrentAdapter == null || position < 0 || position >= CurrentAdapter.Count) throw new ArgumentOutOfRangeException(nameof(position), "no row " + position);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, position < Rows.Count ? Rows[position] : null, position, position));
        }

        internal override IEnumerable<View> Shown() => Rows;
        internal override string Describe() => "[list, " + (CurrentAdapter?.Count ?? 0) + " rows]";
    }

    public class Spinner : AdapterView
    {
        int selected = -1, reported = -1;

        public Spinner(Context c) : base(c) { }

        public ISpinnerAdapter Adapter
        {
            get => (ISpinnerAdapter)CurrentAdapter;
            set { SetAdapter(value); reported = -1; selected = value != null && value.Count > 0 ? 0 : -1; CheckSelection(); }
        }

        public int SelectedItemPosition => selected;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public void SetSelection(int position) { selected = position; CheckSelection(); }

        /// <summary>ItemSelected is raised on the main loop, only for a position not reported before.</summary>
        void CheckSelection() => Device.Loop.Enqueue(() =>
        {
            if (selected == reported || selected < 0) return;
            reported = selected;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, selected, selected));
        });

        internal string Entry(int i) => (CurrentAdapter.GetView(i, null, this) as TextView)?.Text;
        internal IEnumerable<string> Entries() => Enumerable.Range(0, CurrentAdapter?.Count ?? 0).Select(Entry);

        internal override IEnumerable<View> Shown() => Enumerable.Empty<View>();
        internal override string Describe() => "[spinner " + (selected >= 0 ? "\"" + Entry(selected) + "\"" : "empty") + " of: " + string.Join(", ", Entries()) + "]";
    }
}

namespace Android.Text
{
    public interface ICharSequence { }
    public interface ISpanned : ICharSequence { }

    /// <summary>Text with at most one link: what Html.FromHtml makes of the app's anchors.</summary>
    class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string text;
        public SpannedString(string text, string url) { this.text = text; Url = url; }
        public string Url { get; }
        public override string ToString() => text;
    }

    public static class Html
    {
        /// <summary>
        /// Only the first anchor's href is kept and every tag is dropped without a trace; Android's
        /// Html.FromHtml keeps a span for each link and turns br and p into line breaks.
        /// </summary>
        public static ISpanned FromHtml(string source)
        {
            var link = Regex.Match(source, "<a\\s+href=\"([^\"]*)\"\\s*>");
            string text = System.Net.WebUtility.HtmlDecode(Regex.Replace(source, "<[^>]+>", ""));
            return new SpannedString(text, link.Success ? link.Groups[1].Value : null);
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android
{
    /// <summary>The framework's own resource ids, as the real android.R has them.</summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }

        public static class Id
        {
            public const int Text1 = 16908308;
            public const int Home = 16908332;
        }
    }
}
