/*
 * Tests the main screen: the first launch, drawer navigation, the banner, refresh, recreation
 * after a configuration change, and exit on a double back. Pages maps each drawer entry to the
 * container that holds its page, and ShownPages reports which containers currently show something.
 * Together they check that exactly one page is visible after each navigation.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Android.Views;
using Android.Widget;
using StandIn;
using Xunit;

namespace FGO_Helper.Tests
{
    public class StartTests : AppTest
    {
        /// <summary>
        /// Both Material entries share one container, because the region only changes the data.
        /// </summary>
        static readonly (string entry, int container)[] Pages =
        {
            ("News (NA)", Resource.Id.baseLayoutFragmentNews), ("News (JP)", Resource.Id.baseLayoutFragmentNewsJP),
            ("Servant", Resource.Id.baseLayoutFragmentServantSearch), ("Craft Essence", Resource.Id.baseLayoutFragmentCESearch),
            ("Material (NA)", Resource.Id.baseLayoutFragmentMatSearch), ("Material (JP)", Resource.Id.baseLayoutFragmentMatSearch),
            ("Mystic Code", Resource.Id.baseLayoutFragmentMysticCodeSearch), ("AP Alarm", Resource.Id.baseLayoutFragmentAPTimer),
            ("BP Alarm", Resource.Id.baseLayoutFragmentBPTimer), ("Settings", Resource.Id.baseLayoutFragmentSettings),
        };

        /// <summary>
        /// Distinct merges the shared Material container, and a container counts as shown when any
        /// of its children is visible.
        /// </summary>
        static int[] ShownPages() => Pages.Select(p => p.container).Distinct().Where(id =>
        {
            var container = Device.Top.FindViewById<ViewGroup>(id);
            return Enumerable.Range(0, container.ChildCount).Any(i => container.GetChildAt(i).Visibility == ViewStates.Visible);
        }).ToArray();

        [Fact]
        public void StartShowsNewsWithBannerAndCountsTheOpen()
        {
            Assert.Equal(0, Pref("AskToReview", "askCtr"));
            Start();

            Assert.StartsWith("=== FGO Helper ===", Screen);
            Assert.Contains("[0] scriptIDList=Winter Festival Event Now On!  scriptNameList=2026-12-10", Screen);
            Assert.Contains("adView [banner ad]", Screen);
            // The drawer has 13 entries, so the last one, Exit, is at index 12.
            Assert.Equal(13, Device.Top.FindViewById<ListView>(Resource.Id.leftDrawer).Adapter.Count);
            // Each start adds one to the review counter, here going from 0 to 1.
            Assert.Equal(1, Pref("AskToReview", "askCtr"));
        }

        [Fact]
        public void DrawerOpensEachPageAloneAndSetsTheTitles()
        {
            Start();
            Assert.StartsWith("=== Menu ===", Run("drawer"));
            Assert.Contains("[12] Exit", Screen);
            Assert.StartsWith("=== FGO Helper ===", Run("drawer"));

            foreach (var page in Pages)
            {
                // Navigation can push the ad counter to its limit, so any open interstitial is
                // closed before the next entry.
                if (Device.Interstitial != null) Run("close-ad");
                Run("drawer " + page.entry);
                Assert.StartsWith("=== FGO Helper ===", Screen);
                Assert.Equal(new[] { page.container }, ShownPages());
            }
        }

        [Fact]
        public void SettingsHidesTheBannerAndBackReturns()
        {
            Start();
            Run("drawer Servant");
            Run("drawer Settings");
            Assert.Contains("btnRate [Rate Us]", Screen);
            // Settings hides both the banner and the previous page, and back brings both of them
            // back.
            Assert.DoesNotContain("adView", Screen);
            Assert.DoesNotContain("servantList", Screen);

            Run("back");
            Assert.Contains("servantList", Screen);
            Assert.Contains("adView [banner ad]", Screen);
            Assert.DoesNotContain("btnRate", Screen);
        }

        [Fact]
        public void RefreshReplacesOnlyTheVisiblePage()
        {
            Start();
            Run("drawer AP Alarm");
            Run("type editText 5");
            Run("drawer News (NA)");
            var news = Device.Top.FindViewById<ListView>(Resource.Id.myList);

            Run("menu refreshItem");
            Assert.Contains("> toast: Refreshing Page...", Screen);
            // Refresh builds a new list view for the visible news page. The AP Alarm page keeps
            // its typed text, so only the shown page is replaced.
            Assert.NotSame(news, Device.Top.FindViewById<ListView>(Resource.Id.myList));
            Assert.Contains("[1] scriptIDList=Holiday Login Campaign and Daily Gifts", Screen);
            Run("drawer AP Alarm");
            Assert.Contains("editText [edit \"5\"]", Screen);
        }

        [Fact]
        public void RecreateKeepsTheOpenDrawerTitleAndTakesOverTheRestoredPages()
        {
            Start();
            Run("drawer Servant");
            Run("drawer");
            // The drawer was open, so the recreated screen still shows the menu title. The
            // restored servant page is the only one shown, with a single banner.
            Assert.StartsWith("=== Menu ===", Run("recreate"));
            Assert.Equal(new[] { Resource.Id.baseLayoutFragmentServantSearch }, ShownPages());
            Assert.Single(Regex.Matches(Screen, "adView"));
            Run("drawer News (NA)");
            Assert.Equal(new[] { Resource.Id.baseLayoutFragmentNews }, ShownPages());
        }

        [Fact]
        public void BackTwiceWithinTwoSecondsExits()
        {
            Start();
            // The first back only warns with a toast. A second back within the time limit finishes
            // the app.
            Assert.Contains("> toast: Press back button again to exit", Run("back"));
            Assert.NotNull(Device.Top);
            Assert.Contains("> app finished", Run("back"));
            Assert.Null(Device.Top);
        }
    }
}
