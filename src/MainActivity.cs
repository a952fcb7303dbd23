/*
 * Runs the app's one activity: a toolbar with a left navigation drawer switches between nine page
 * fragments. All pages share one fragment manager, and each has its own container and a fixed tag
 * by which it is found again. To swap pages, one transaction hides every page, then a second adds
 * the chosen page on first use and shows it. The ad fragment sits in its own container outside
 * that scheme. Refreshing replaces the visible page with a new instance, and two string fields
 * remember the page to return to from Settings and the region last given to the material page.
 */
using System;
using System.Collections.Generic;

using System.Net.Http;
using Newtonsoft.Json;
using HtmlAgilityPack;

using Android.OS;
using Android.Media;
using Android.App;
using Android.Support.V4.App;
using Android.Graphics;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Nfc;
using Android.Webkit;
using Android.Support.V4.View;
using Android.Support.V7.Cardview;
using Android.Util;
using Android.Provider;
using Android.Preferences;
using Android.Gms.Ads;
using Android.Gms.Ads.Reward;
using Android.Gms.Ads.Formats;

using Android.Support.V7.Widget;
using Android.Content.Res;

using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace FGO_Helper {
    /// <summary>
    /// The activity is the launcher entry and is locked to portrait; the drawer state is still
    /// saved and restored when the activity is recreated.
    /// </summary>
    [Activity(Label = "FGO Helper", MainLauncher = true, Icon = "@drawable/iconApps", 
        Theme = "@style/MyTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity {
        /// <summary>
        /// Scratch slot for whichever transaction is being built; each method that begins a
        /// transaction overwrites it and commits before returning.
        /// </summary>
        public Android.App.FragmentTransaction trans;

        /// <summary>
        /// Assigned in initializeFragment and replaced by the refresh methods; hideAllFragment and
        /// the show methods assume none of these is null, so initializeFragment must run before any
        /// page switch.
        /// </summary>
        FragmentAdMob fragAdMob;
        FragmentNews fragNews;
        FragmentNewsJP fragNewsJP;
        FragmentServantSearch fragServantSearch;
        FragmentCraftEssenceSearch fragCraftEssenceSearch;
        FragmentAPTimer fragAPTimer;
        FragmentBPTimer fragBPTimer;
        FragmentSettings fragSettings;
        FragmentMaterialSearch fragMaterialSearch;
        FragmentMysticCodeSearch fragMysticCodeSearch;

        private Android.Support.V7.Widget.Toolbar mToolbar;
        private MyActionBarDrawerToggle mDrawerToggle;
        private Android.Support.V4.Widget.DrawerLayout mDrawerLayout;
        private Android.Widget.ListView mLeftDrawer;
        private Android.Widget.ArrayAdapter mLeftAdapter;
        private List<string> mLeftDataSet;

        /// <summary>
        /// Tag of the page that was visible when Settings opened, which OnBackPressed maps back to
        /// a show method. It starts as "news", so back from Settings goes to News when no other
        /// page was recorded.
        /// </summary>
        String beforeSettings = "news";
        /// <summary>
        /// Region the material page was last built for; it is empty until the first material show,
        /// so that first show always differs and triggers a rebuild.
        /// </summary>
        string materialRegion = "";

        /// <summary>
        /// Order matters: the layout must be set before the drawer and the fragments look up their
        /// views and containers, and createLeftDrawer reads the saved bundle to restore the toolbar
        /// title.
        /// </summary>
        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.MainLayout);

            createLeftDrawer(bundle);

            initializeFragment();

            showAdsFragment();

            MyHelperClass.askToReviewIncrementCtr(this);

            MyHelperClass.appUpdaterChecker(this);
        }

        private void showAdsFragment() {
            // Reuses an ad fragment that the fragment manager restored after recreation, so a
            // second copy is not added to the container.
            fragAdMob = FragmentManager.FindFragmentByTag("FragmentAdMob") as FragmentAdMob ?? new FragmentAdMob();

            trans = FragmentManager.BeginTransaction();
            if (!fragAdMob.IsAdded) {
                trans.Add(Resource.Id.containerLayoutAdMob, fragAdMob, "FragmentAdMob");
            }
            trans.Commit();
        }

        /// <summary>
        /// All pages are created here, but only News is added. The others are added lazily on their
        /// first show, which is why every show method checks IsAdded. A page that the fragment
        /// manager restored from saved state is taken over instead of created.
        /// </summary>
        private void initializeFragment() {
            fragNews = FragmentManager.FindFragmentByTag("FragmentNews") as FragmentNews ?? new FragmentNews();
            fragNewsJP = FragmentManager.FindFragmentByTag("FragmentNewsJP") as FragmentNewsJP ?? new FragmentNewsJP();
            fragServantSearch = FragmentManager.FindFragmentByTag("FragmentServantSearch") as FragmentServantSearch ?? new FragmentServantSearch();
            fragCraftEssenceSearch = FragmentManager.FindFragmentByTag("FragmentCraftEssenceSearch") as FragmentCraftEssenceSearch ?? new FragmentCraftEssenceSearch();
            fragAPTimer = FragmentManager.FindFragmentByTag("FragmentAPTimer") as FragmentAPTimer ?? new FragmentAPTimer();
            fragBPTimer = FragmentManager.FindFragmentByTag("FragmentBPTimer") as FragmentBPTimer ?? new FragmentBPTimer();
            fragSettings = FragmentManager.FindFragmentByTag("FragmentSettings") as FragmentSettings ?? new FragmentSettings();
            fragMaterialSearch = FragmentManager.FindFragmentByTag("FragmentMaterialSearch") as FragmentMaterialSearch ?? new FragmentMaterialSearch();
            fragMysticCodeSearch = FragmentManager.FindFragmentByTag("FragmentMysticCodeSearch") as FragmentMysticCodeSearch ?? new FragmentMysticCodeSearch();

            trans = FragmentManager.BeginTransaction();
            if (!fragNews.IsAdded) {
                trans.Add(Resource.Id.baseLayoutFragmentNews, fragNews, "FragmentNews");
            }
            trans.Commit();
        }

        /// <summary>
        /// Every show method follows the same steps: commit a transaction hiding all pages, set the
        /// banner visibility, then in a second transaction add the page if it was never added and
        /// show it. Transactions run in commit order, so this Show lands after the Hide.
        /// </summary>
        private void showFragmentNews() {
            hideAllFragment();
            MyHelperClass.setBannerAdVisibility(FragmentManager, ViewStates.Visible);

            trans = FragmentManager.BeginTransaction();
            if (!fragNews.IsAdded) {
                trans.Add(Resource.Id.baseLayoutFragmentNews, fragNews, "FragmentNews");
            }
            trans.Show(fragNews);
            trans.Commit();
        }

        private void showFragmentNewsJP() {
            hideAllFragment();
            MyHelperClass.setBannerAdVisibility(FragmentManager, ViewStates.Visible);

            trans = FragmentManager.BeginTransaction();
            if (!fragNewsJP.IsAdded) {
                trans.Add(Resource.Id.baseLayoutFragmentNewsJP, fragNewsJP, "FragmentNewsJP");
            }
            trans.Show(fragNewsJP);
            trans.Commit();
        }

        private void showFragmentServantSearch() {
            hideAllFragment();
            MyHelperClass.setBannerAdVisibility(FragmentManager, ViewStates.Visible);

            trans = FragmentManager.BeginTransaction();
            if (!fragServantSearch.IsAdded) {
                trans.Add(Resource.Id.baseLayoutFragmentServantSearch, fragServantSearch, "FragmentServantSearch");
            }
            trans.Show(fragServantSearch);
            trans.Commit();
        }

        private void showFragmentCraftEssenceSearch() {
            hideAllFragment();
            MyHelperClass.setBannerAdVisibility(FragmentManager, ViewStates.Visible);

            trans = FragmentManager.BeginTransaction();
            if (!fragCraftEssenceSearch.IsAdded) {
                trans.Add(Resource.Id.baseLayoutFragmentCESearch, fragCraftEssenceSearch, "FragmentCraftEssenceSearch");
            }
            trans.Show(fragCraftEssenceSearch);
            trans.Commit();
        }

        /// <summary>
        /// The region reaches the fragment only through its arguments, which are set only on the
        /// first add; a later region change is handled after the show by rebuilding. Trace: the
        /// first "NA" tap adds the page with NA, sees "" differ, stores "NA" and rebuilds with NA.
        /// A later "JP" tap shows the NA page, sees the change and rebuilds with JP. A repeated
        /// "JP" tap only shows it.
        /// </summary>
        private void showFragmentMaterialSearch(String regParam) {
            hideAllFragment();
            MyHelperClass.setBannerAdVisibility(FragmentManager, ViewStates.Visible);

            trans = FragmentManager.BeginTransaction();
            if (!fragMaterialSearch.IsAdded) {
                Bundle bundle1 = new Bundle();
                bundle1.PutString("Region", regParam);
                fragMaterialSearch.Arguments = bundle1;

                trans.Add(Resource.Id.baseLayoutFragmentMatSearch, fragMaterialSearch, "FragmentMaterialSearch");
            }
            trans.Show(fragMaterialSearch);
            trans.Commit();

            if(materialRegion != regParam) {
                materialRegion = regParam;
                fragmentMaterialRefresh();
            }
        }

        /// <summary>
        /// Replaces the material page with a new instance built for materialRegion. The hide is
        /// committed first, then one transaction removes the old instance and adds the new one
        /// under the same tag and container. A newly added fragment is not hidden, so no Show is
        /// needed. The field is reassigned before commit, so later calls use the new instance.
        /// </summary>
        private void fragmentMaterialRefresh() {
            hideAllFragment();
            
            trans = FragmentManager.BeginTransaction();
            trans.Remove(fragMaterialSearch);
            
            fragMaterialSearch = new FragmentMaterialSearch();

            Bundle bundle = new Bundle();
            bundle.PutString("Region", materialRegion);
            fragMaterialSearch.Arguments = bundle;
            
            trans.Add(Resource.Id.baseLayoutFragmentMatSearch, fragMaterialSearch, "FragmentMaterialSearch");
            
            trans.Commit();
        }

        private void showFragmentMysticCodeSearch() {
            hideAllFragment();
            MyHelperClass.setBannerAdVisibility(FragmentManager, ViewStates.Visible);

            trans = FragmentManager.BeginTransaction();
            if (!fragMysticCodeSearch.IsAdded) {
                trans.Add(Resource.Id.baseLayoutFragmentMysticCodeSearch, fragMysticCodeSearch,
                    "FragmentMysticCodeSearch");
            }
            trans.Show(fragMysticCodeSearch);
            trans.Commit();
        }

        private void showFragmentAPTimer() {
            hideAllFragment();
            MyHelperClass.setBannerAdVisibility(FragmentManager, ViewStates.Visible);

            trans = FragmentManager.BeginTransaction();
            if (!fragAPTimer.IsAdded) {
                trans.Add(Resource.Id.baseLayoutFragmentAPTimer, fragAPTimer, "FragmentAPTimer");
            }
            trans.Show(fragAPTimer);
            trans.Commit();
        }

        private void showFragmentBPTimer() {
            hideAllFragment();
            MyHelperClass.setBannerAdVisibility(FragmentManager, ViewStates.Visible);

            trans = FragmentManager.BeginTransaction();
            if (!fragBPTimer.IsAdded) {
                trans.Add(Resource.Id.baseLayoutFragmentBPTimer, fragBPTimer, "FragmentBPTimer");
            }
            trans.Show(fragBPTimer);
            trans.Commit();
        }

        private void showFragmentSettings() {
            hideAllFragment();
            // Passes Gone where every other show method passes Visible, so leaving Settings
            // through any show method turns the banner back to Visible.
            MyHelperClass.setBannerAdVisibility(FragmentManager, ViewStates.Gone);

            trans = FragmentManager.BeginTransaction();
            if (!fragSettings.IsAdded) {
                trans.Add(Resource.Id.baseLayoutFragmentSettings, fragSettings, "FragmentSettings");
            }
            trans.Show(fragSettings);
            trans.Commit();
        }

        /// <summary>
        /// Hides all nine page fields in one transaction; the ad fragment is not among them, so the
        /// banner container is left as it is.
        /// </summary>
        private void hideAllFragment() {
            trans = FragmentManager.BeginTransaction();
            trans.Hide(fragNews);
            trans.Hide(fragNewsJP);
            trans.Hide(fragServantSearch);
            trans.Hide(fragCraftEssenceSearch);
            trans.Hide(fragMaterialSearch);
            trans.Hide(fragMysticCodeSearch);
            trans.Hide(fragAPTimer);
            trans.Hide(fragBPTimer);
            trans.Hide(fragSettings);
            trans.Commit();
        }

        /// <summary>
        /// Rebuilds the page that is on screen. Commit only schedules the hide transaction, so the
        /// IsVisible checks below still see the page that was shown before this call. Each visible
        /// page is removed and a new instance is added to the same container and tag, so that page
        /// starts from scratch. Pages that were not visible are left hidden as they were.
        /// </summary>
        private void fragmentRefresh() {
            hideAllFragment();

            trans = FragmentManager.BeginTransaction();

            if (fragNews.IsVisible) {
                trans.Remove(fragNews);
                fragNews = new FragmentNews();
                trans.Add(Resource.Id.baseLayoutFragmentNews, fragNews, "FragmentNews");
            }
            if (fragNewsJP.IsVisible) {
                trans.Remove(fragNewsJP);
                fragNewsJP = new FragmentNewsJP();
                trans.Add(Resource.Id.baseLayoutFragmentNewsJP, fragNewsJP, "FragmentNewsJP");
            }
            if (fragServantSearch.IsVisible) {
                trans.Remove(fragServantSearch);
                fragServantSearch = new FragmentServantSearch();
                trans.Add(Resource.Id.baseLayoutFragmentServantSearch, fragServantSearch, "FragmentServantSearch");
            }
            if (fragCraftEssenceSearch.IsVisible) {
                trans.Remove(fragCraftEssenceSearch);
                fragCraftEssenceSearch = new FragmentCraftEssenceSearch();
                trans.Add(Resource.Id.baseLayoutFragmentCESearch, fragCraftEssenceSearch,
                    "FragmentCraftEssenceSearch");
            }
            // The material page is rebuilt with the stored region, so a refresh keeps the NA or JP
            // choice.
            if (fragMaterialSearch.IsVisible) {
                trans.Remove(fragMaterialSearch);
                fragMaterialSearch = new FragmentMaterialSearch();

                Bundle bundle = new Bundle();
                bundle.PutString("Region", materialRegion);
                fragMaterialSearch.Arguments = bundle;

                trans.Add(Resource.Id.baseLayoutFragmentMatSearch, fragMaterialSearch, "FragmentMaterialSearch");
            }
            if (fragMysticCodeSearch.IsVisible) {
                trans.Remove(fragMysticCodeSearch);
                fragMysticCodeSearch = new FragmentMysticCodeSearch();
                trans.Add(Resource.Id.baseLayoutFragmentMysticCodeSearch, fragMysticCodeSearch,
                    "FragmentMysticCodeSearch");
            }
            if (fragAPTimer.IsVisible) {
                trans.Remove(fragAPTimer);
                fragAPTimer = new FragmentAPTimer();
                trans.Add(Resource.Id.baseLayoutFragmentAPTimer, fragAPTimer, "FragmentAPTimer");
            }
            if (fragBPTimer.IsVisible) {
                trans.Remove(fragBPTimer);
                fragBPTimer = new FragmentBPTimer();
                trans.Add(Resource.Id.baseLayoutFragmentBPTimer, fragBPTimer, "FragmentBPTimer");
            }
            if (fragSettings.IsVisible) {
                trans.Remove(fragSettings);
                fragSettings = new FragmentSettings();
                trans.Add(Resource.Id.baseLayoutFragmentSettings, fragSettings, "FragmentSettings");
            }

            trans.Commit();
        }

        /// <summary>
        /// The toolbar becomes the support action bar, the list gets a one-line text adapter over
        /// the labels, and the drawer toggle is registered as a listener on the drawer layout.
        /// </summary>
        private void createLeftDrawer(Bundle bundleParam) {
            mToolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            mDrawerLayout = FindViewById<Android.Support.V4.Widget.DrawerLayout>(Resource.Id.drawerLayout);
            mLeftDrawer = FindViewById<Android.Widget.ListView>(Resource.Id.leftDrawer);

            SetSupportActionBar(mToolbar);

            // The order of these labels must match the positions in listView_itemClick; inserting
            // or moving a label means renumbering the cases there. Index 9 is an empty label that
            // serves as a gap and is ignored when tapped.
            mLeftDataSet = new List<String>();
            mLeftDataSet.Add("News (NA)");
            mLeftDataSet.Add("News (JP)");
            mLeftDataSet.Add("Servant");
            mLeftDataSet.Add("Craft Essence");
            mLeftDataSet.Add("Material (NA)");
            mLeftDataSet.Add("Material (JP)");
            mLeftDataSet.Add("Mystic Code");
            mLeftDataSet.Add("AP Alarm");
            mLeftDataSet.Add("BP Alarm");
            mLeftDataSet.Add("");
            mLeftDataSet.Add("Settings");
            mLeftDataSet.Add("Rate this app");
            mLeftDataSet.Add("Exit");

            mLeftAdapter = new ArrayAdapter<String>(this,
                Android.Resource.Layout.SimpleListItem1, mLeftDataSet);

            mLeftDrawer.Adapter = mLeftAdapter;
            mLeftDrawer.ItemClick += (sender, args) => listView_itemClick(sender, args);

            mDrawerToggle = new MyActionBarDrawerToggle(
                this,
                mDrawerLayout,
                Resource.String.openDrawer,
                Resource.String.closeDrawer
           );
            mDrawerLayout.AddDrawerListener(mDrawerToggle);
            // With home-as-up on, taps on the toolbar's home button reach OnOptionsItemSelected,
            // which passes them to the toggle.
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            mDrawerToggle.SyncState();

            // Restores the title from the value OnSaveInstanceState wrote: the open-drawer string
            // only when "Opened" was saved, and the closed string otherwise and on a fresh start.
            if (bundleParam != null) {
                if (bundleParam.GetString("DrawerState") == "Opened") {
                    SupportActionBar.SetTitle(Resource.String.openDrawer);
                } else {
                    SupportActionBar.SetTitle(Resource.String.closeDrawer);
                }
            } else {
                SupportActionBar.SetTitle(Resource.String.closeDrawer);
            }
        }

        /// <summary>
        /// Closes the drawer first, then acts on the position. Page entries 0 to 8 call
        /// interstitialAdIncrement before switching; Settings, rating and Exit do not.
        /// </summary>
        void listView_itemClick(object sender, AdapterView.ItemClickEventArgs e) {
            mDrawerLayout.CloseDrawer(mLeftDrawer);

            switch (e.Position) {
                case 0:
                    MyHelperClass.interstitialAdIncrement(FragmentManager);
                    showFragmentNews();
                    break;
                case 1:
                    MyHelperClass.interstitialAdIncrement(FragmentManager);
                    showFragmentNewsJP();
                    break;
                case 2:
                    MyHelperClass.interstitialAdIncrement(FragmentManager);
                    showFragmentServantSearch();
                    break;
                case 3:
                    MyHelperClass.interstitialAdIncrement(FragmentManager);
                    showFragmentCraftEssenceSearch();
                    break;
                case 4:
                    MyHelperClass.interstitialAdIncrement(FragmentManager);
                    showFragmentMaterialSearch("NA");
                    break;
                case 5:
                    MyHelperClass.interstitialAdIncrement(FragmentManager);
                    showFragmentMaterialSearch("JP");
                    break;
                case 6:
                    MyHelperClass.interstitialAdIncrement(FragmentManager);
                    showFragmentMysticCodeSearch();
                    break;
                case 7:
                    MyHelperClass.interstitialAdIncrement(FragmentManager);
                    showFragmentAPTimer();
                    break;
                case 8:
                    MyHelperClass.interstitialAdIncrement(FragmentManager);
                    showFragmentBPTimer();
                    break;
                case 9:
                    break;
                // Records the visible page before Settings hides it. If several were visible, the
                // last matching check wins; if none is visible, the previous value is kept.
                case 10:
                    if (fragNews.IsVisible) beforeSettings = "news";
                    if (fragNewsJP.IsVisible) beforeSettings = "newsJP";
                    if (fragServantSearch.IsVisible) beforeSettings = "servant";
                    if (fragCraftEssenceSearch.IsVisible) beforeSettings = "essence";
                    if (fragAPTimer.IsVisible) beforeSettings = "aptimer";
                    if (fragBPTimer.IsVisible) beforeSettings = "bptimer";
                    if (fragMaterialSearch.IsVisible) beforeSettings = "material";
                    if (fragMysticCodeSearch.IsVisible) beforeSettings = "mysticcode";

                    showFragmentSettings();
                    break;
                case 11:
                    MyHelperClass.rateTheApp();
                    break;
                case 12:
                    // Exit ends the activity directly, without the two-press check in
                    // OnBackPressed.
                    Finish();
                    break;
            }
        }

        /// <summary>
        /// Only the refresh item is handled here. Every item, refresh included, is still passed to
        /// the drawer toggle, and the base result is returned either way.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item) {
            if (item.ItemId == Resource.Id.refreshItem) {
                MyHelperClass.interstitialAdIncrement(FragmentManager);

                MyHelperClass.msgBoxLong("Refreshing Page...");
                this.fragmentRefresh();
            }

            mDrawerToggle.OnOptionsItemSelected(item);
            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu) {
            MenuInflater.Inflate(Resource.Menu.multiItemBar1, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Stores whether the left drawer is open under "DrawerState"; createLeftDrawer reads it
        /// back to choose the toolbar title after recreation.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState) {
            if (mDrawerLayout.IsDrawerOpen((int)GravityFlags.Left)) {
                outState.PutString("DrawerState", "Opened");
            }else{
                outState.PutString("DrawerState", "Closed");
            }
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// SyncState runs again once OnCreate and the restore of saved state have both finished.
        /// </summary>
        protected override void OnPostCreate(Bundle savedInstanceState) {
            base.OnPostCreate(savedInstanceState);
            
            mDrawerToggle.SyncState();
        }

        public override void OnConfigurationChanged(Configuration newConfig) {
            base.OnConfigurationChanged(newConfig);
            
            mDrawerToggle.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// Back from Settings returns to the page recorded in beforeSettings instead of leaving.
        /// Material is shown with materialRegion, so the region is unchanged and no rebuild
        /// happens. Anywhere else, back needs two presses: the first sets the shared flag and shows
        /// a hint, a Handler clears the flag after 2000 ms, and a second press inside that window
        /// calls the base handler and Finish.
        /// </summary>
        public override void OnBackPressed() {
            if (fragSettings.IsVisible) {
                if (beforeSettings == "news") showFragmentNews();
                if (beforeSettings == "newsJP") showFragmentNewsJP();
                if (beforeSettings == "servant") showFragmentServantSearch();
                if (beforeSettings == "essence") showFragmentCraftEssenceSearch();
                if (beforeSettings == "aptimer") showFragmentAPTimer();
                if (beforeSettings == "bptimer") showFragmentBPTimer();
                if (beforeSettings == "material") showFragmentMaterialSearch(materialRegion);
                if (beforeSettings == "mysticcode") showFragmentMysticCodeSearch();
            } else {
                if (MyHelperClass.doubleBackToExitPressedOnce) {
                    base.OnBackPressed();
                    Finish();
                    return;
                }

                MyHelperClass.doubleBackToExitPressedOnce = true;
                MyHelperClass.msgBoxShort("Press back button again to exit");

                // Example: presses at 0 ms and 1500 ms exit; presses at 0 ms and 2500 ms find the
                // flag already cleared, so the second press starts a new window.
                new Handler().PostDelayed(() => { MyHelperClass.doubleBackToExitPressedOnce = false; }, 2000);
            }
        }
    }
}
