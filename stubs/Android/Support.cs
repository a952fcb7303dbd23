// Stand-in for the Android Support libraries (v4 and v7 AppCompat): AppCompatActivity and its action
// bar, the support AlertDialog, DrawerLayout with ActionBarDrawerToggle and Toolbar.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using StandIn;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// The toolbar argument is ignored and each call makes a fresh ActionBar; in AppCompat the
        /// toolbar itself becomes the action bar.
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) { SupportActionBar = new ActionBar(this); }

        public override string Title => SupportActionBar?.Title ?? base.Title;
    }

    public class ActionBar : Java.Lang.Object
    {
        readonly Context context;
        internal ActionBar(Context context) { this.context = context; }

        public string Title { get; set; }
        public bool HomeAsUp { get; private set; }

        public void SetTitle(int resId) { Title = context.GetString(resId); }
        /// <summary>
        /// Does nothing here, while AppCompat enables the home button.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { HomeAsUp = showHomeAsUp; }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        public new class Builder : Android.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(context) { }
        }
    }

    /// <summary>Listens to the drawer and opens or closes it for the action bar's home item.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        readonly Android.Support.V4.Widget.DrawerLayout drawerLayout;

        public ActionBarDrawerToggle(Android.App.Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            this.drawerLayout = drawerLayout;
        }

        public virtual void OnDrawerOpened(View drawerView) { }
        public virtual void OnDrawerClosed(View drawerView) { }
        public void SyncState() { }
        public void OnConfigurationChanged(Configuration newConfig) { }

        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item == null || item.ItemId != Android.Resource.Id.Home) return false;
            if (drawerLayout.IsDrawerOpen((int)GravityFlags.Start)) drawerLayout.CloseDrawer((int)GravityFlags.Start);
            else drawerLayout.OpenDrawer((int)GravityFlags.Start);
            return true;
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context c) : base(c) { }
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>The first child is the content; the others are drawers, shown only while open.</summary>
    public class DrawerLayout : ViewGroup
    {
        public interface IDrawerListener
        {
            void OnDrawerOpened(Android.Views.View drawerView);
            void OnDrawerClosed(Android.Views.View drawerView);
        }

        readonly List<IDrawerListener> listeners = new List<IDrawerListener>();
        bool open;

        public DrawerLayout(Context c) : base(c) { }

        Android.Views.View Drawer => ChildCount > 1 ? GetChildAt(1) : null;

        public void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);
        /// <summary>
        /// The gravity is ignored: the one drawer is whichever view is the second child, while
        /// DrawerLayout finds its drawer by layout_gravity.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => open;
        public void OpenDrawer(int gravity) => SetOpen(true);
        public void CloseDrawer(int gravity) => SetOpen(false);
        public void CloseDrawer(Android.Views.View drawerView) => SetOpen(false);

        void SetOpen(bool value)
        {
            if (open == value || Drawer == null) return;
            open = value;
            Device.Loop.Enqueue(() => listeners.ToList().ForEach(l => { if (value) l.OnDrawerOpened(Drawer); else l.OnDrawerClosed(Drawer); }));
        }

        internal override IEnumerable<Android.Views.View> Shown() => open ? base.Shown() : base.Shown().Take(1);
    }
}
