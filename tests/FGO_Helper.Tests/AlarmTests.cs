using System;
using System.Globalization;
using System.Linq;
using Android.App;
using StandIn;
using Xunit;

namespace FGO_Helper.Tests
{
    public class AlarmTests : AppTest
    {
        /// <summary>
        /// Formats the time this many minutes from now in the invariant culture, in the form the
        /// app's alarm texts are expected to show.
        /// </summary>
        static string Clock(int minutes) => DateTime.Now.AddMinutes(minutes).ToString("dddd, MMMM dd 'at' hh:mm tt", CultureInfo.InvariantCulture);

        /// <summary>
        /// Goes through a whole setting: it fills both boxes, opens the Set Alarm dialog with
        /// button1, confirms it and dismisses the Notice with OK. Interstitial ads that the drawer
        /// or the confirmation may raise are closed on the way.
        /// </summary>
        void SetAlarm(string entry, string current, string maximum)
        {
            RunClosingAds("drawer " + entry);
            Run("type editText " + current);
            Run("type editText1 " + maximum);
            Run("click button1");
            RunClosingAds("button Set Alarm");
            Run("button OK");
        }

        [Theory]
        [InlineData("AP Alarm", 0, 5, "Action Points", "alarmTimeAP")]
        [InlineData("BP Alarm", 1, 60, "Battle Points", "alarmTimeBP")]
        public void AlarmIsCheckedSetFiredAndOpensTheApp(string entry, int code, int minutesAPoint, string points, string key)
        {
            // "AP Alarm" gives "AP", the prefix the result and status texts use.
            string kind = entry.Substring(0, 2);
            Start();
            RunClosingAds("drawer " + entry);
            Run("type editText 3");
            Run("type editText1 5");
            Run("click button");
            // 3 of 5 leaves 2 points, so AP waits 2 × 5 = 10 minutes and BP waits 2 × 60 = 120.
            AssertShownNowOrAMinuteAgo(m => "+-- dialog: Result\n|   Your " + kind + ": 3/5\n|   \n|   You need to wait " + 2 * minutesAPoint + " minutes or at " + DateTime.Now.AddMinutes(2 * minutesAPoint + m).ToString("hh:mm tt"));
            Run("button OK");

            Run("click button1");
            Assert.Contains("+-- dialog: Set Alarm", Screen);
            Assert.Contains("Set alarm " + 2 * minutesAPoint + " minutes from now?", Screen);
            RunClosingAds("button Set Alarm");
            AssertShownNowOrAMinuteAgo(m => "+-- dialog: Notice\n|   Alarm set " + 2 * minutesAPoint + " minutes from now\n|   \n|   " + Clock(2 * minutesAPoint + m));
            AssertShownNowOrAMinuteAgo(m => "textView2 \"Next Alarm:\n    " + Clock(2 * minutesAPoint + m) + "\n    \n    " + kind + " will be fully recovered within " + 2 * minutesAPoint + " minutes\"");
            var alarm = Assert.Single(Device.Alarms);
            Assert.Equal(code, alarm.operation.RequestCode);
            // The alarm was fixed a moment ago, so for AP between 9 and 10 minutes remain.
            Assert.InRange((alarm.at - DateTimeOffset.Now).TotalMinutes, 2 * minutesAPoint - 1, 2 * minutesAPoint);
            // The time saved under the kind's preference key must parse back to the scheduled time
            // within a second.
            Assert.Equal(DateTime.Parse(Application.Context.GetSharedPreferences("MyAlarm", 0).GetString(key, null)), alarm.at.LocalDateTime, TimeSpan.FromSeconds(1));

            Run("button OK");
            // Running the due alarms must post the notification on a channel named after the
            // package.
            Run("alarms");
            Assert.Contains("notification #0: FGO2 Helper Notification / " + points + " is fully recovered!", Screen);
            Assert.Equal(Application.Context.PackageName, Device.Notifications[0].notification.ChannelId);
            // Opening the notification puts a second MainActivity on top and removes the
            // notification.
            Run("notification 0");
            Assert.Equal(2, Device.Activities.Count);
            Assert.IsType<MainActivity>(Device.Top);
            Assert.Empty(Device.Notifications);
        }

        [Fact]
        public void EmptyAndNotLowerValuesAreRefusedAndCancelSetsNothing()
        {
            Start();
            RunClosingAds("drawer AP Alarm");
            // With only the current value filled, both buttons refuse. Then 100 of 100 is refused
            // as not lower, and 10 of 100 followed by Cancel leaves no alarm.
            Run("type editText 100");
            Assert.Contains("> toast: Both value cannot be empty", Run("click button"));
            Assert.Contains("> toast: Both value cannot be empty", Run("click button1"));
            Run("type editText1 100");
            Assert.Contains("> toast: Current AP must be lower than Maximum AP", Run("click button"));
            Assert.Contains("> toast: Current AP must be lower than Maximum AP", Run("click button1"));
            Run("type editText 10");
            Run("click button1");
            Run("button Cancel");
            Assert.Empty(Device.Alarms);
            Assert.Contains("textView2 \"Alarm is not set\"", Screen);
        }

        [Fact]
        public void SavedAlarmsAreScheduledAgainAndKeptApart()
        {
            Start();
            // The alarms are set under a non-invariant culture, and the finally block puts the
            // default back so that later tests do not inherit it.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("fa-IR");
            try
            {
                SetAlarm("AP Alarm", "100", "120");
                SetAlarm("BP Alarm", "4", "5");
                // 110 of 120 is 10 points × 5 = 50 minutes, and it replaces the first AP alarm, so
                // only codes 0 and 1 stay scheduled.
                SetAlarm("AP Alarm", "110", "120");
            }
            finally { CultureInfo.DefaultThreadCurrentCulture = null; }
            Assert.Equal(new[] { 0, 1 }, Device.Alarms.Select(a => a.operation.RequestCode).OrderBy(c => c).ToArray());
            Assert.InRange((Device.Alarms.Single(a => a.operation.RequestCode == 0).at - DateTimeOffset.Now).TotalMinutes, 49, 50);
            Assert.Contains("AP will be fully recovered within 50 minutes", RunClosingAds("menu refreshItem"));
            RunClosingAds("drawer BP Alarm");
            // 4 of 5 is one point × 60 = 60 minutes.
            Assert.Contains("BP will be fully recovered within 60 minutes", RunClosingAds("menu refreshItem"));

            // After leaving the app and clearing the scheduled alarms, the saved BP time is moved
            // 5 minutes into the past. On relaunch only AP, still ahead, is scheduled again, and
            // BP reads as not set.
            Run("back");
            Run("back");
            Device.Alarms.Clear();
            var editor = Application.Context.GetSharedPreferences("MyAlarm", 0).Edit();
            editor.PutString("alarmTimeBP", DateTime.Now.AddMinutes(-5).ToString());
            editor.Commit();
            Start();
            RunClosingAds("drawer AP Alarm");
            Assert.Contains("AP will be fully recovered within 50 minutes", Screen);
            Assert.Equal(0, Assert.Single(Device.Alarms).operation.RequestCode);
            RunClosingAds("drawer BP Alarm");
            Assert.Contains("textView2 \"Alarm is not set\"", Screen);
            Assert.Single(Device.Alarms);
        }
    }
}
