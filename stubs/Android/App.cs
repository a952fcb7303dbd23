// Stand-in for Mono.Android's Android.App: the application context, activities with their lifecycle
// (driven by the device), fragments with queued transactions, alert dialogs, notifications, pending
// intents and the alarm manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : Context
    {
        public static Context Context => Device.AppContext;
    }

    public class Activity : Context
    {
        FragmentManager fragmentManager;
        internal ViewGroup Content;
        internal IMenu OptionsMenu = new Menu();
        internal bool Resumed, Finishing;

        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);
        public MenuInflater MenuInflater => new MenuInflater();
        public virtual string Title => GetType().GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().FirstOrDefault()?.Label;

        /// <summary>Restores the fragments that were added when the state was saved, as Android does.</summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { if (savedInstanceState != null) FragmentManager.Restore(savedInstanceState); }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) => FragmentManager.Save(outState);
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layoutResID)
        {
            Content = new Android.Widget.FrameLayout(this);
            LayoutInflater.From(this).Inflate(layoutResID, Content, true);
        }

        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);

        public void Finish() { Finishing = true; Device.Loop.Enqueue(() => Device.Finished(this)); }

        internal void PerformCreate(Bundle saved)
        {
            OnCreate(saved);
            FragmentManager.CreateRestoredViews();
            OnCreateOptionsMenu(OptionsMenu);
            OnPostCreate(saved);
        }

        internal void PerformResume() { Resumed = true; OnResume(); FragmentManager.Resume(true); }
        internal void PerformPause() { if (!Resumed) return; Resumed = false; FragmentManager.Resume(false); OnPause(); }
        internal void PerformDestroy() { PerformPause(); FragmentManager.DestroyAll(); OnDestroy(); }
        internal void PerformSave(Bundle outState) => OnSaveInstanceState(outState);
    }

    public class Fragment : Java.Lang.Object
    {
        internal bool Hidden, Started;
        internal int ContainerId;
        internal string Tag;
        internal FragmentManager Manager;

        public Activity Activity { get; internal set; }
        public Bundle Arguments { get; set; }
        public View View { get; internal set; }
        public bool IsAdded => Activity != null;
        public bool IsVisible => IsAdded && !Hidden && View != null && View.Visibility == ViewStates.Visible;
        public FragmentManager FragmentManager => Manager;

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroy() { }

        public string GetString(int resId) => Attached().GetString(resId);
        public void StartActivity(Intent intent) => Attached().StartActivity(intent);

        Activity Attached() => Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to Activity");
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity activity;
        readonly List<Fragment> added = new List<Fragment>();
        readonly List<Fragment> restored = new List<Fragment>();

        internal FragmentManager(Activity activity) { this.activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => added.LastOrDefault(f => f.Tag == tag);

        internal void Add(Fragment f, int containerId, string tag)
        {
            if (f.IsAdded) throw new Java.Lang.IllegalStateException("Fragment already added: " + f.GetType().Name);
            Attach(f, containerId, tag, null);
            CreateView(f);
        }

        void Attach(Fragment f, int containerId, string tag, Bundle saved)
        {
            f.Activity = activity; f.Manager = this; f.ContainerId = containerId; f.Tag = tag;
            added.Add(f);
            f.OnCreate(saved);
        }

        void CreateView(Fragment f)
        {
            var container = activity.FindViewById<ViewGroup>(f.ContainerId)
                ?? throw new ArgumentException("No view found for id " + Device.Resources.IdName(f.ContainerId) + " for fragment " + f.GetType().Name);
            f.View = f.OnCreateView(LayoutInflater.From(activity), container, null);
            if (f.View != null)
            {
                if (f.Hidden) f.View.Visibility = ViewStates.Gone;
                container.AddView(f.View);
            }
            if (activity.Resumed) { f.Started = true; f.OnResume(); }
        }

        /// <summary>Saved state: each added fragment's class, container, tag, arguments and hidden state.</summary>
        internal void Save(Bundle outState) => outState.Fragments = added.Select(f => (f.GetType(), f.ContainerId, f.Tag, f.Arguments, f.Hidden)).ToList();

        /// <summary>New instances of the saved fragments, created at once; their views follow once the activity has its content.</summary>
        internal void Restore(Bundle saved)
        {
            foreach (var (type, containerId, tag, arguments, hidden) in saved.Fragments ?? new List<(Type, int, string, Bundle, bool)>())
            {
                var f = (Fragment)Activator.CreateInstance(type);
                f.Arguments = arguments; f.Hidden = hidden;
                // The activity's whole Bundle is passed as each restored fragment's saved state.
                // Nothing a fragment holds beyond its arguments and hidden flag survives, whereas
                // Android gives each fragment its own saved Bundle.
                Attach(f, containerId, tag, saved);
                restored.Add(f);
            }
        }

        internal void CreateRestoredViews()
        {
            restored.ForEach(CreateView);
            restored.Clear();
        }

        internal void Remove(Fragment f)
        {
            if (!added.Remove(f)) return;
            if (f.Started) { f.Started = false; f.OnPause(); }
            f.OnDestroy();
            (f.View?.Parent as ViewGroup)?.RemoveView(f.View);
            f.View = null; f.Activity = null; f.Manager = null;
        }

        internal void SetHidden(Fragment f, bool hidden)
        {
            f.Hidden = hidden;
            if (f.View != null) f.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
        }

        internal void Resume(bool resume)
        {
            foreach (var f in added.ToList())
            {
                if (resume && !f.Started) { f.Started = true; f.OnResume(); }
                else if (!resume && f.Started) { f.Started = false; f.OnPause(); }
            }
        }

        internal void DestroyAll() { foreach (var f in added.ToList()) Remove(f); }
    }

    /// <summary>Operations run in order when the transaction is committed: queued on the main loop.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { operations.Add(() => manager.Add(fragment, containerViewId, tag)); return this; }
        public FragmentTransaction Remove(Fragment fragment) { operations.Add(() => manager.Remove(fragment)); return this; }
        public FragmentTransaction Hide(Fragment fragment) { operations.Add(() => manager.SetHidden(fragment, true)); return this; }
        public FragmentTransaction Show(Fragment fragment) { operations.Add(() => manager.SetHidden(fragment, false)); return this; }

        /// <summary>
        /// Always returns 0 and allows a second commit or a commit after the state is saved.
        /// Android returns a back stack id or a negative number, and throws IllegalStateException
        /// in both of those cases.
        /// </summary>
        public int Commit()
        {
            var ops = operations.ToList();
            Device.Loop.Enqueue(() => ops.ForEach(op => op()));
            return 0;
        }
    }

    public class Dialog : Java.Lang.Object
    {
        internal Activity Owner;

        public void Dismiss() => Device.Dialogs.Remove(this);
    }

    public class AlertDialog : Dialog
    {
        internal string Title, Message;
        internal View View;
        internal bool Cancelable = true;
        internal readonly List<(string text, EventHandler<DialogClickEventArgs> handler, int which)> Buttons = new List<(string, EventHandler<DialogClickEventArgs>, int)>();

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
                this.context = context ?? throw new NullReferenceException("AlertDialog.Builder needs a context");
            }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetView(View view) { dialog.View = view; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, handler, -1);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, handler, -2);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, handler, -3);

            Builder SetButton(string text, EventHandler<DialogClickEventArgs> handler, int which)
            {
                dialog.Buttons.RemoveAll(b => b.which == which);
                dialog.Buttons.Add((text, handler, which));
                return this;
            }

            public AlertDialog Show()
            {
                if (context is Activity a && a.Finishing) throw new InvalidOperationException("Unable to add window -- activity is finishing");
                dialog.Buttons.Sort((x, y) => x.which.CompareTo(y.which));
                dialog.Owner = context as Activity ?? Device.Top;
                Device.Dialogs.Add(dialog);
                return dialog;
            }
        }
    }

    public enum NotificationImportance { Default = 3, High = 4 }
    public enum NotificationVisibility { Private = 0, Public = 1 }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4 }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000 }

    public enum AlarmType { RtcWakeup = 0 }

    public class Notification : Java.Lang.Object
    {
        public string Title, Text, ChannelId;
        public PendingIntent ContentIntent;
        public bool AutoCancel;

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetDefaults(NotificationDefaults defaults) => this;
            /// <summary>
            /// The icon and the defaults are ignored, and Notify needs no icon. Android rejects a
            /// notification posted without a valid small icon with IllegalArgumentException.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
            public Notification Build() => (Notification)n.MemberwiseClone();
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Importance, vibration, lights and sound are all ignored here; Android keeps them on the
        /// channel and applies them to its notifications.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; }
        public string Id { get; }
        public string Name { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public void EnableVibration(bool enable) { }
        public void EnableLights(bool enable) { }
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes attributes) { }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) => Device.Channels[channel.Id] = channel;

        /// <summary>From O on, a notification whose channel was never created is dropped, as Android does.</summary>
        public void Notify(int id, Notification notification)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && (notification.ChannelId == null || !Device.Channels.ContainsKey(notification.ChannelId)))
            {
                Device.Log("notification " + id + " dropped: no valid channel");
                return;
            }
            Device.Notifications.RemoveAll(n => n.id == id);
            Device.Notifications.Add((id, notification));
            Device.Log("notification " + id + ": " + notification.Title + " / " + notification.Text);
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }
        public int RequestCode { get; private set; }
        public bool Broadcast { get; private set; }

        static PendingIntent Make(int requestCode, Intent intent, bool broadcast) => new PendingIntent { Intent = intent, RequestCode = requestCode, Broadcast = broadcast };
        /// <summary>
        /// The flags are ignored here, so OneShot, CancelCurrent and UpdateCurrent have none of
        /// their Android effects.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Make(requestCode, intent, false);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Make(requestCode, intent, true);

        /// <summary>
        /// Only the request code, the kind, the component and the action are compared. Android's
        /// intent matching also compares data, type and categories, so two intents differing only
        /// in data count as the same alarm here but not on Android.
        /// </summary>
        internal bool SameAs(PendingIntent other) => other.RequestCode == RequestCode && other.Broadcast == Broadcast && other.Intent.Component == Intent.Component && other.Intent.Action == Intent.Action;
    }

    public class AlarmManager : Java.Lang.Object
    {
        /// <summary>Keeps the alarm; an alarm with the same pending intent (request code and target) is replaced.</summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Device.Alarms.RemoveAll(a => a.operation.SameAs(operation));
            // The alarm type is not used and the time is kept exactly. Android has treated Set as
            // inexact since KitKat and may deliver the alarm later.
            Device.Alarms.Add((DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis), operation));
            Device.Log("alarm " + operation.RequestCode + " set for " + DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }
    public enum AudioUsageKind { Notification = 5 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetUsage(AudioUsageKind usage) => this;
            public AudioAttributes Build() => new AudioAttributes();
        }
    }
}
