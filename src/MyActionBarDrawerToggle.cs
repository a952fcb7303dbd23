using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;

namespace FGO_Helper
{
    /// <summary>
    /// Drawer toggle that also names the drawer state in the action bar title, with the same
    /// strings MainActivity.createLeftDrawer uses when it restores the state.
    /// </summary>
    public class MyActionBarDrawerToggle : ActionBarDrawerToggle
    {
        private AppCompatActivity mHostActivity;
        private int mOpenedResource;
        private int mClosedResource;

        public MyActionBarDrawerToggle(AppCompatActivity host, DrawerLayout drawerLayout, int openedResource, int closedResource)
            : base(host, drawerLayout, openedResource, closedResource)
        {
            mHostActivity = host;
            mOpenedResource = openedResource;
            mClosedResource = closedResource;
        }

        public override void OnDrawerOpened(View drawerView)
        {
            base.OnDrawerOpened(drawerView);
            mHostActivity.SupportActionBar.SetTitle(mOpenedResource);
        }

        public override void OnDrawerClosed(View drawerView)
        {
            base.OnDrawerClosed(drawerView);
            mHostActivity.SupportActionBar.SetTitle(mClosedResource);
        }
    }
}
