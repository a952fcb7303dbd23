// Stand-in for the Android device and system: it starts the app's launcher activity, drives the
// activity lifecycle and stack, keeps toasts, started intents, notifications and alarms, prints a
// text screen and takes the typed commands that a user's touches would be.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using AlertDialog = Android.App.AlertDialog;

namespace StandIn
{
    public class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }

    public static class Device
    {
        public static readonly MainLoop Loop = new MainLoop();
        public static TimeSpan IdleBound = TimeSpan.FromSeconds(10);

        public static Context AppContext { get; private set; }
        public static PackageInfo Package { get; private set; }
        public static AppResources Resources { get; private set; }
        public static string DataDir { get; private set; }
        public static bool Online = true;
        /// <summary>Whether a store app is installed to open market: addresses; tests may take it away.</summary>
        public static bool StoreApp = true;
        public static Exception Crashed { get; private set; }
        public static InterstitialAd Interstitial;

        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<(int id, Notification notification)> Notifications = new List<(int, Notification)>();
        public static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
        public static readonly List<(DateTimeOffset at, PendingIntent operation)> Alarms = new List<(DateTimeOffset, PendingIntent)>();
        public static readonly List<Intent> Started = new List<Intent>();
        public static readonly List<string> Events = new List<string>();
        static int shownEvents;
        static Assembly installed;

        public static Activity Top => Activities.LastOrDefault();
        static AlertDialog TopDialog => Dialogs.OfType<AlertDialog>().LastOrDefault(d => d.Owner == Top);

        /// <summary>Installs the app, then starts its launcher activity as the home screen's icon would.</summary>
        public static string Start(Assembly app, string dataDir)
        {
            Install(app, dataDir);
            return Launch();
        }

        /// <summary>Starts the installed app's launcher activity.</summary>
        public static string Launch()
        {
            var launcher = installed.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Loop.Invoke(() => Launch(launcher, null));
            return Settle(null);
        }

        /// <summary>A fresh device with the app installed and its data folder, nothing running.</summary>
        public static void Install(Assembly app, string dataDir)
        {
            Loop.Invoke(() =>
            {
                Activities.Clear(); Dialogs.Clear(); Notifications.Clear(); Channels.Clear(); Alarms.Clear();
                Started.Clear(); Events.Clear(); shownEvents = 0;
                Online = true; StoreApp = true; Crashed = null; Interstitial = null;
                DataDir = Path.GetFullPath(dataDir);
                Resources = new AppResources(installed = app);
                Package = Resources.Package();
                AppContext = new Application();
            });
        }

        /// <summary>Reads commands, one a line, and prints the screen after each, until quit or the end.</summary>
        public static void RunConsole(Assembly app, string dataDir, TextReader input, TextWriter output)
        {
            output.WriteLine(Start(app, dataDir));
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
                if (line.Trim() != "") output.WriteLine(Run(line));
        }

        public static string Run(string command)
        {
            string note = null;
            try { Execute(command.Trim()); }
            catch (CommandException e) { note = "refused: " + e.Message; }
            return Settle(note);
        }

        static string Settle(string note)
        {
            Loop.WaitIdle(IdleBound, () => Interstitial != null);
            string screen = null;
            Loop.Invoke(() => screen = Screen(note));
            return screen;
        }

        internal static void Log(string e) => Events.Add(e);

        internal static void Crash(Exception e)
        {
            Crashed = e is TargetInvocationException t ? t.InnerException : e;
            Activities.Clear(); Dialogs.Clear(); Interstitial = null;
            Log("app crashed: " + Crashed);
        }

        /// <summary>
        /// Only the connectivity, notification and alarm services exist here, and any other name
        /// gives null, whereas Android hands out a manager for each system service it has.
        /// </summary>
        internal static Java.Lang.Object SystemService(string name) => name switch
        {
            Context.ConnectivityService => new Android.Net.ConnectivityManager(),
            Context.NotificationService => new NotificationManager(),
            Context.AlarmService => new AlarmManager(),
            _ => null,
        };

        internal static void StartActivity(Context from, Intent intent)
        {
            if (intent.Component != null && typeof(Activity).IsAssignableFrom(intent.Component)) { Loop.Enqueue(() => Launch(intent.Component, null)); return; }
            // An intent that names no activity is only recorded and logged, never resolved:
            // Android throws ActivityNotFoundException whenever no app handles an intent, but this
            // throws only for a market: address while StoreApp is false.
            if (!StoreApp && intent.Data?.ToString().StartsWith("market:") == true) throw new ActivityNotFoundException();
            Started.Add(intent);
            Log("intent: " + intent);
        }

        /// <summary>
        /// The covered activity is only paused here, while Android also stops it once the new
        /// activity is shown.
        /// </summary>
        static void Launch(Type type, Bundle saved)
        {
            Top?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            Activities.Add(activity);
            activity.PerformCreate(saved);
            if (!activity.Finishing) activity.PerformResume();
        }

        internal static void Finished(Activity activity)
        {
            if (!Activities.Remove(activity)) return;
            activity.PerformDestroy();
            Dialogs.RemoveAll(d => d.Owner == activity);
            // The activity underneath is only resumed here, while Android restarts and starts it
            // before resuming it.
            if (Top != null) Top.PerformResume();
            else Log("app finished");
        }

        static void Execute(string line)
        {
            string[] words = line.Split(' ', 2);
            string verb = words[0], rest = words.Length > 1 ? words[1].Trim() : "";
            if (verb == "screen") return;
            if (verb == "wait") { Thread.Sleep(TimeSpan.FromSeconds(rest == "" ? 1 : double.Parse(rest))); return; }
            if (verb == "offline" || verb == "online") { Online = verb == "online"; return; }
            if (Crashed != null || Top == null) throw new CommandException("the app is not running");
            CommandException refused = null;
            Loop.Invoke(() => { try { Act(verb, rest); } catch (CommandException e) { refused = e; } });
            if (refused != null) throw refused;
        }

        static void Act(string verb, string rest)
        {
            var top = Top;
            var dialog = TopDialog;
            string[] args = rest.Split(' ', 2);
            switch (verb)
            {
                case "close-ad":
                    if (Interstitial == null) throw new CommandException("no interstitial ad is showing");
                    Interstitial.Close();
                    break;
                case "back":
                    if (Interstitial != null) Interstitial.Close();
                    else if (dialog != null) { if (dialog.Cancelable) dialog.Dismiss(); }
                    else top.OnBackPressed();
                    break;
                case "button":
                    var button = dialog?.Buttons.FirstOrDefault(b => b.text == rest) ?? throw new CommandException("no dialog button " + rest);
                    Covered(false);
                    button.handler?.Invoke(dialog, new DialogClickEventArgs(button.which));
                    dialog.Dismiss();
                    break;
                case "drawer":
                    Covered(true);
                    if (!(top is AppCompatActivity compat) || compat.SupportActionBar?.HomeAsUp != true) throw new CommandException("there is no home button");
                    var drawer = Tree(top.Content).OfType<DrawerLayout>().FirstOrDefault();
                    if (rest == "" || drawer?.IsDrawerOpen(0) == false) top.OnOptionsItemSelected(HomeItem.Instance);
                    if (rest == "") break;
                    var list = drawer?.Shown().Skip(1).SelectMany(Tree).OfType<ListView>().FirstOrDefault() ?? throw new CommandException("no drawer list");
                    int entry = list.Rows.FindIndex(r => (r as TextView)?.Text == rest);
                    if (entry < 0) throw new CommandException("no drawer entry " + rest);
                    list.PerformItemClick(entry);
                    break;
                case "menu":
                    Covered(true);
                    var item = top.OptionsMenu.Items.FirstOrDefault(i => Resources.IdName(i.ItemId) == rest) ?? throw new CommandException("no menu item " + rest);
                    top.OnOptionsItemSelected(item);
                    break;
                // Android pauses and stops the activity before saving its state, but here the
                // state is saved at once and the new instance goes through the same launch path as
                // a fresh start, given the saved bundle.
                case "recreate":
                    var state = new Bundle();
                    top.PerformSave(state);
                    Activities.Remove(top);
                    top.PerformDestroy();
                    Dialogs.RemoveAll(d => d.Owner == top);
                    Launch(top.GetType(), state);
                    break;
                case "alarms":
                    // Every pending alarm fires now, earliest first, whatever its time, and each
                    // operation's component is created as a broadcast receiver and called
                    // directly, whereas Android's AlarmManager delivers each one only when its
                    // time comes.
                    foreach (var alarm in Alarms.OrderBy(a => a.at).ToList())
                    {
                        Alarms.Remove(alarm);
                        var receiver = (BroadcastReceiver)Activator.CreateInstance(alarm.operation.Intent.Component);
                        receiver.OnReceive(AppContext, alarm.operation.Intent);
                    }
                    break;
                case "notification":
                    if (!int.TryParse(rest, out int n) || n < 0 || n >= Notifications.Count) throw new CommandException("no notification " + rest);
                    var tapped = Notifications[n].notification;
                    if (tapped.AutoCancel) Notifications.RemoveAt(n);
                    // The tapped notification's intent is always handled as one that starts an
                    // activity, whereas Android delivers a PendingIntent by the kind it was made
                    // as: activity, broadcast or service.
                    if (tapped.ContentIntent != null) StartActivity(AppContext, tapped.ContentIntent.Intent);
                    break;
                case "click":
                    var view = Reachable<View>(rest);
                    view.PerformClick();
                    break;
                case "type":
                    var edit = Reachable<EditText>(args[0]);
                    edit.Text = args.Length > 1 ? args[1] : "";
                    break;
                case "select":
                    var spinner = Reachable<Spinner>(args[0]);
                    string pick = args.Length > 1 ? args[1] : "";
                    int position = int.TryParse(pick, out int p) ? p : spinner.Entries().ToList().IndexOf(pick);
                    if (position < 0 || position >= spinner.Adapter.Count) throw new CommandException("no entry " + pick);
                    spinner.SetSelection(position);
                    break;
                case "item":
                    var listView = Reachable<ListView>(args[0]);
                    if (args.Length < 2 || !int.TryParse(args[1], out int row2)) throw new CommandException("item <id> <position>");
                    listView.PerformItemClick(row2);
                    break;
                default: throw new CommandException("unknown command " + verb);
            }
        }

        /// <summary>A dialog or an interstitial covers the activity: touches reach only what is on top.</summary>
        static void Covered(bool forActivity)
        {
            if (Interstitial != null) throw new CommandException("an interstitial ad covers the screen");
            if (forActivity && TopDialog != null) throw new CommandException("a dialog is open");
        }

        static T Reachable<T>(string idName) where T : View
        {
            Covered(false);
            var root = TopDialog != null ? TopDialog.View : Top.Content;
            var view = Tree(root).FirstOrDefault(v => v.Id != 0 && Resources.IdName(v.Id) == idName)
                ?? throw new CommandException("no view " + idName + " on screen");
            if (!(view is T typed)) throw new CommandException(idName + " is not a " + typeof(T).Name);
            if (!view.Enabled) throw new CommandException(idName + " is disabled");
            return typed;
        }

        /// <summary>The views on screen, depth first.</summary>
        static IEnumerable<View> Tree(View root)
        {
            if (root == null || root.Visibility != ViewStates.Visible) yield break;
            yield return root;
            if (root is ListView) yield break;
            foreach (var child in root.Shown())
                foreach (var v in Tree(child)) yield return v;
        }

        class HomeItem : IMenuItem
        {
            public static readonly HomeItem Instance = new HomeItem();
            public int ItemId => Android.Resource.Id.Home;
            public string Title => "home";
        }

        public static string Screen(string note = null)
        {
            var sb = new StringBuilder();
            if (note != null) sb.AppendLine(note);
            var top = Top;
            if (top == null) sb.AppendLine(Crashed != null ? "=== the app has stopped ===\n" + Crashed : "=== home screen: the app is not running ===");
            else
            {
                sb.AppendLine("=== " + top.Title + " ===   menu: " + string.Join(" ", top.OptionsMenu.Items.Select(i => Resources.IdName(i.ItemId) + "(" + i.Title + ")")));
                Print(sb, top.Content, "");
            }
            if (Interstitial != null) sb.AppendLine("*** interstitial ad is showing (close-ad) ***");
            foreach (var d in Dialogs.OfType<AlertDialog>().Where(d => d.Owner == top))
            {
                sb.AppendLine("+-- dialog: " + d.Title?.Replace("\n", "\n|   "));
                if (d.Message != null) sb.AppendLine(Indent(d.Message, "|   "));
                Print(sb, d.View, "|   ");
                sb.AppendLine("+-- buttons: " + string.Join(" ", d.Buttons.Select(b => "[" + b.text + "]")));
            }
            foreach (var e in Events.Skip(shownEvents)) sb.AppendLine("> " + e);
            shownEvents = Events.Count;
            foreach (var n in Notifications) sb.AppendLine("notification #" + Notifications.IndexOf(n) + ": " + n.notification.Title + " / " + n.notification.Text);
            foreach (var a in Alarms) sb.AppendLine("alarm " + a.operation.RequestCode + " at " + a.at.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            return sb.ToString().TrimEnd();
        }

        static string Indent(string text, string indent) => indent + text.Trim('\n').Replace("\n", "\n" + indent);

        static void Print(StringBuilder sb, View view, string indent)
        {
            if (view == null || view.Visibility != ViewStates.Visible) return;
            string name = view.Id != 0 ? Resources.IdName(view.Id) : null;
            string described = view.Describe();
            string desc = described + (view.Enabled ? "" : " (disabled)");
            bool line = described != null || !view.Enabled || (name != null && view.Shown().Any(c => c.Visibility == ViewStates.Visible));
            if (line) sb.AppendLine(Indent(((name ?? "") + " " + desc).TrimEnd(), indent));
            if (view is ListView list)
            {
                for (int i = 0; i < list.Rows.Count; i++)
                    sb.AppendLine(indent + "    [" + i + "] " + string.Join("  ", Tree(list.Rows[i]).Where(v => v.Describe() != null)
                        .Select(v => (v.Id > 0 && v.Id != Android.Resource.Id.Text1 ? Resources.IdName(v.Id) + "=" : "") + v.Describe().Trim('"', '\n').Replace("\n", " / "))));
                return;
            }
            foreach (var child in view.Shown()) Print(sb, child, line ? indent + "  " : indent);
        }
    }
}
