/*
 * Tests the settings links, the interstitial counter, the review prompt and the update prompt.
 * Counters live in shared preferences. SetPref seeds them before Start, and Pref reads them back,
 * so a test can begin just before a limit is reached. The tests also check which intents are
 * started, through LastIntent and Device.Started.
 */
using System.IO;
using Android.App;
using Android.Content;
using StandIn;
using Xunit;

namespace FGO_Helper.Tests
{
    public class SettingsAdsReviewUpdateTests : AppTest
    {
        /// <summary>
        /// LastIntent is written as action then data; this is the store link started on devices
        /// that have the store app.
        /// </summary>
        const string Store = "VIEW market://details?id=com.fgohelper.app";

        static void SetPref(string file, string key, int value)
        {
            var editor = Application.Context.GetSharedPreferences(file, 0).Edit();
            editor.PutInt(key, value);
            // Commit writes at once, so the value is already stored when the next Start reads it.
            editor.Commit();
        }

        [Fact]
        public void SettingsRatesSharesAndOpensTheSocialPages()
        {
            Start();
            Run("drawer Settings");
            Run("click btnRate");
            Assert.Equal(Store, LastIntent);
            Run("click btnShare");
            // Share starts a chooser, and the text is on the intent wrapped inside it.
            var shared = (Intent)Device.Started[^1].Extras[Intent.ExtraIntent];
            Assert.Equal("Check out this app for Fate/Grand Order Player! #FGO #FateGrandOrder\n\nhttps://play.google.com/store/apps/details?id=com.fgohelper.app", shared.GetStringExtra(Intent.ExtraText));
            Run("click imageViewFacebook");
            Assert.Equal("VIEW https://www.facebook.com/sampleapp/", LastIntent);
            Run("click imageViewTwitter");
            Assert.Equal("VIEW https://twitter.com/SampleApp", LastIntent);
            Run("click imageViewInstagram");
            Assert.Equal("VIEW https://www.instagram.com/sample.app/", LastIntent);

            Run("drawer Rate this app");
            Assert.Equal(Store, LastIntent);
            // Six intents: rate, share, the three social pages and the drawer's rate entry.
            Assert.Equal(6, Device.Started.Count);
            // Without the store app, rating falls back to an http store page.
            Device.StoreApp = false;
            Run("click btnRate");
            Assert.Equal("VIEW http://play.google.com/store/apps/details?id=com.fgohelper.app", LastIntent);
            Run("drawer Exit");
            // Exit finishes the activity, so no top screen is left.
            Assert.Null(Device.Top);
        }

        [Fact]
        public void FifthCountedActionShowsTheInterstitialAndResetsTheCounter()
        {
            Start();
            Run("drawer Servant");
            Run("click btnSearch");
            // Start and the two page actions leave the counter at 3.
            Assert.Equal(3, Pref("AdsData", "InterstitialAdCtr"));
            Run("drawer Settings");
            // Opening Settings does not count.
            Assert.Equal(3, Pref("AdsData", "InterstitialAdCtr"));
            // AP Alarm brings the counter to 4 and BP Alarm to 5. The fifth action shows the ad
            // and resets the counter to 0.
            Assert.Contains("*** interstitial ad is showing", Run("drawer AP Alarm") + Run("drawer BP Alarm"));
            Assert.Equal(0, Pref("AdsData", "InterstitialAdCtr"));

            Run("close-ad");
            // After a reset, four refreshes show no ad and the fifth shows one.
            for (int i = 0; i < 4; i++) Run("menu refreshItem");
            Assert.Null(Device.Interstitial);
            Run("menu refreshItem");
            Assert.NotNull(Device.Interstitial);
        }

        [Fact]
        public void CounterStaysAtTheLimitWithoutAnAdAndANegativeOneShowsAtOnce()
        {
            Run("offline");
            Start();
            for (int i = 0; i < 6; i++) Run("menu refreshItem");
            // Offline no ad is loaded, so six refreshes stop the counter at 5 instead of 6.
            Assert.Equal(5, Pref("AdsData", "InterstitialAdCtr"));
            Assert.Null(Device.Interstitial);

            Run("back");
            // Two presses of back leave the app, so the next Start begins a fresh launch.
            Run("back");
            Run("online");
            // With the counter at -3, a single refresh already shows the ad and sets the counter
            // back to 0.
            SetPref("AdsData", "InterstitialAdCtr", -3);
            Start();
            Run("menu refreshItem");
            Assert.NotNull(Device.Interstitial);
            Assert.Equal(0, Pref("AdsData", "InterstitialAdCtr"));
        }

        [Fact]
        public void TenthStartAsksForAReviewUntilRated()
        {
            // Start raises the counter from 9 to 10, which brings up the review prompt.
            SetPref("AskToReview", "askCtr", 9);
            Start();
            Assert.Contains("+-- dialog: \n|   Are you enjoy using this FGO Helper app?\n+-- buttons: [Not really] [Yes!]", Screen);
            // Back does not dismiss the prompt.
            Assert.Contains("Are you enjoy using this FGO Helper app?", Run("back"));
            Run("button Yes!");
            Assert.Contains("Yay!\n|   How about a rating on PlayStore then? :)", Screen);
            Run("button Ok, sure");
            Assert.Equal(Store, LastIntent);
            Assert.Equal(1, Pref("AskToReview", "userRated"));

            SetPref("AskToReview", "askCtr", 12);
            Run("recreate");
            Assert.DoesNotContain("Are you enjoy", Screen);
            // Once the user has rated, a restart above the threshold shows no prompt and sets the
            // counter back to 0.
            Assert.Equal(0, Pref("AskToReview", "askCtr"));
        }

        [Fact]
        public void NotReallyAndNotNowResetTheCounterWithoutRating()
        {
            SetPref("AskToReview", "askCtr", 9);
            Start();
            Run("button Not really");
            Assert.Contains("Sorry.. :(\n|   Would you mind giving us some feedback?", Screen);
            Run("button Not now");
            // Declining resets the counter but leaves userRated at 0, and no intent is started.
            Assert.Equal(0, Pref("AskToReview", "askCtr"));
            Assert.Equal(0, Pref("AskToReview", "userRated"));
            Assert.Empty(Device.Started);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void NewerVersionAsksForTheUpdate(int force)
        {
            // The sheet lists version 2 with the given force flag. With 0 the user can choose Not
            // Now, and with 1 only Update is offered.
            OwnData(dir => File.WriteAllText(Path.Combine(dir, "sheets/YOUR_SHEET_ID/UpdateSheet.tsv"), "version_number\tforce_update\tupdate_feature\n2\t" + force + "\tNew servants\n"));
            Start();
            Assert.Contains(force == 0 ? "There are new version for this app.\n|   Do you want to update now?\n|   \n|   New servants\n+-- buttons: [Update] [Not Now]"
                : "There are important update for this app.\n|   Please Update the App.\n|   \n|   New servants\n+-- buttons: [Update]", Screen);
            Run("back");
            // Back does not dismiss the update dialog in either mode.
            Assert.Contains("+-- dialog: Update", Screen);
            if (force == 0)
            {
                Run("button Not Now");
                // After Not Now, a restart does not show the dialog again.
                Run("recreate");
                Assert.DoesNotContain("+-- dialog: Update", Screen);
            }
            else
            {
                Run("button Update");
                Assert.Equal(Store, LastIntent);
            }
        }
    }
}
