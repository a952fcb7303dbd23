/*
 * Tests the NA and JP news pages, their category buttons, and the dialog that shares or opens a
 * row. Time builds the expected clock line, and LastStarted and Shared read the intents the device
 * recorded. Two tests use a raw TcpListener and switch MyHelperClass.scriptHost to it, which shows
 * how a slow server is handled. Other tests cover offline starts, and broken or empty sources
 * through files changed by OwnData.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Android.Content;
using Android.Widget;
using StandIn;
using Xunit;

namespace FGO_Helper.Tests
{
    public class NewsTests : AppTest
    {
        /// <summary>
        /// Shifts the current UTC time by a fixed offset and formats it with the invariant culture;
        /// Time("JST", 9, 0) gives "JST: " plus the time nine hours after UTC.
        /// </summary>
        static string Time(string zone, int hours, int minutes) => zone + ": " + DateTime.UtcNow.AddHours(hours).AddMinutes(minutes).ToString("dddd, MMMM dd ' | ' hh:mm tt", CultureInfo.InvariantCulture);

        static Intent LastStarted => Device.Started.Last();
        /// <summary>
        /// The share button starts a chooser, and the text sits on the intent wrapped inside it.
        /// </summary>
        static string Shared(Intent chooser) => ((Intent)chooser.Extras[Intent.ExtraIntent]).GetStringExtra(Intent.ExtraText);

        [Fact]
        public void NewsNaListsEachCategoryAndOpensOrSharesARow()
        {
            Start();
            // The lambda gets a minute offset, so the expected clock text can be built for the
            // current minute or the one before it.
            AssertShownNowOrAMinuteAgo(m => "tvTime \"" + Time("UTC", 0, m) + "\n    " + Time("PDT", -7, m) + "\"");

            Assert.Contains("[0] scriptIDList=Scheduled Maintenance Notice  scriptNameList=2026-12-12", Run("click btnMaintenance"));
            Assert.Contains("[0] scriptIDList=Ver. 2.60.0 Update Details", Run("click btnUpdates"));
            Assert.Contains("[0] scriptIDList=Login Issues on Some Devices (Resolved)", Run("click btnIssues"));
            Assert.Contains("myList [list, 1 rows]", Screen);

            Run("item myList 0");
            Run("button Share");
            Assert.Equal(Intent.ActionChooser, LastStarted.Action);
            // Share wraps the row's link in a chooser. The next check shows that Open starts a
            // VIEW intent for the same link.
            Assert.Equal(Server.Url + "/trouble/20261209/", Shared(LastStarted));
            Run("item myList 0");
            Run("button Open");
            Assert.Equal(Intent.ActionView + " " + Server.Url + "/trouble/20261209/", LastStarted.Action + " " + LastStarted.Data);

            Run("click btnFacebook");
            Run("button No");
            // Choosing No on the confirmation starts nothing, so the count stays at the share
            // chooser and the VIEW intent.
            Assert.Equal(2, Device.Started.Count);
            Run("click btnFacebook");
            Run("button Yes");
            Assert.Equal("https://www.facebook.com/FateGO.USA/", LastStarted.Data.ToString());
        }

        [Fact]
        public void NewsJpListsEachCategoryWithLongTitlesCutAndOpensAfterTheAd()
        {
            Start();
            Run("drawer News (JP)");
            AssertShownNowOrAMinuteAgo(m => "tvTime \"" + Time("JST", 9, m) + "\"");
            // The title is cut after 50 characters ("Limited Time Summoning Campaign featuring the
            // newe" is exactly 50) and "..." is added.
            Assert.Contains("[1] scriptIDList=Limited Time Summoning Campaign featuring the newe...  scriptNameList=2026-12-08", Screen);
            Assert.Contains("[0] scriptIDList=Scheduled Maintenance on December 12", Run("click btnMaintenance"));
            Assert.Contains("[0] scriptIDList=Version 2.60.0 Update", Run("click btnUpdates"));
            Assert.Contains("[0] scriptIDList=Login Issue Fixed", Run("click btnIssues"));

            Run("item lvNews 0");
            Run("button Share");
            Assert.Equal("http://127.0.0.1:5080/jp/trouble/12", Shared(LastStarted));
            Run("item lvNews 0");
            // On the JP page, Open first shows an interstitial. The link is started only after the
            // ad closes, so until then the share chooser is the only intent.
            Assert.Contains("*** interstitial ad is showing", Run("button Open"));
            Assert.Single(Device.Started);
            Run("close-ad");
            Assert.Equal("http://127.0.0.1:5080/jp/trouble/12", LastStarted.Data.ToString());
        }

        [Fact]
        public void OfflineLoadsNothingOnEitherPage()
        {
            Run("offline");
            Start();
            Assert.Contains("> toast: Please make sure you have an stable Internet Connection and Try again", Screen);
            // With no connection the list never gets an adapter, not even an empty one.
            Assert.Null(Device.Top.FindViewById<ListView>(Resource.Id.myList).Adapter);
            Run("drawer News (JP)");
            Assert.Contains("> toast: Please make sure you have an stable Internet Connection", Screen);
            Assert.Null(Device.Top.FindViewById<ListView>(Resource.Id.lvNews).Adapter);

            Run("drawer News (NA)");
            Run("online");
            Assert.Contains("myList [list, 2 rows]", Run("click btnNews"));
            Run("offline");
            // A category loaded while offline clears the list to 0 rows instead of keeping the
            // rows from the previous category.
            Assert.Contains("myList [list, 0 rows]", Run("click btnUpdates"));
            Assert.DoesNotContain("[0] scriptIDList", Screen);
        }

        [Fact]
        public void ALateAnswerForAnEarlierJpCategoryIsDropped()
        {
            // Port 0 takes any free port. The listener does not answer until the test replies by
            // hand, so the maintenance request stays pending.
            var slow = new TcpListener(IPAddress.Loopback, 0);
            slow.Start();
            try
            {
                Start();
                Run("drawer News (JP)");
                // The short idle bound keeps Run from waiting long on the pending request. The
                // finally block restores 10 seconds.
                Device.IdleBound = TimeSpan.FromSeconds(1);
                MyHelperClass.scriptHost = "http://127.0.0.1:" + ((IPEndPoint)slow.LocalEndpoint).Port;
                Run("click btnMaintenance");
                // The host is restored right after the maintenance click, so only that request
                // goes to the slow listener and Updates loads from the normal server.
                MyHelperClass.scriptHost = Server.Url;
                Assert.Contains("[0] scriptIDList=Version 2.60.0 Update", Run("click btnUpdates"));

                using (var late = slow.AcceptTcpClient())
                {
                    var reader = new StreamReader(late.GetStream());
                    // Reads the request headers up to the blank line, then sends one complete
                    // response with Content-Length and Connection: close.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    byte[] body = Encoding.UTF8.GetBytes("{\"rows\":[{\"news_date\":\"2026-12-12\",\"news_title\":\"Late maintenance\",\"news_link\":\"x\"}]}");
                    late.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                    late.GetStream().Write(body);
                }
                // The late maintenance rows arrive after Updates was chosen, and the screen must
                // still show Updates.
                Assert.Contains("[0] scriptIDList=Version 2.60.0 Update", Run("wait"));
            }
            finally { Device.IdleBound = TimeSpan.FromSeconds(10); slow.Stop(); }
        }

        [Fact]
        public void EmptyCategoriesAndBrokenItemsAreReported()
        {
            OwnData(dir =>
            {
                // Trouble keeps only its header row, and Maintenance loses both its sheet and its
                // page. The trouble page has no list, and the update page has three items: one
                // without a date, one without a title, and one complete.
                File.WriteAllText(Path.Combine(dir, "sheets/YOUR_SHEET_ID/Trouble.tsv"), "news_date\tnews_title\tnews_link\n");
                File.Delete(Path.Combine(dir, "sheets/YOUR_SHEET_ID/Maintenance.tsv"));
                File.Delete(Path.Combine(dir, "site/maintenance/index.html"));
                File.WriteAllText(Path.Combine(dir, "site/trouble/index.html"), "<html><body><p>Down for maintenance</p></body></html>");
                File.WriteAllText(Path.Combine(dir, "site/update/index.html"), "<ul class=\"list\"><li><a href=\"/a/\"><div class=\"title\">No date</div></a></li>"
                    + "<li><a href=\"/b/\"><div class=\"date\">2026-12-01</div></a></li><li><a href=\"/c/\"><div class=\"date\">2026-12-02</div><div class=\"title\">Kept &amp; shown</div></a></li></ul>");
            });
            Start();
            Run("click btnUpdates");
            // Split yields one more piece than there are toasts, so this counts two error toasts
            // for the two incomplete update items.
            Assert.Equal(2, Screen.Split("> toast: Error Getting News Data").Length - 1);
            // The complete item is kept, and its HTML entity is shown as a plain ampersand.
            Assert.Contains("myList [list, 1 rows]\n        [0] scriptIDList=Kept & shown", Screen);
            Assert.Contains("> toast: Error Getting News Data", Run("click btnMaintenance"));
            Assert.Contains("myList [list, 0 rows]", Screen);
            // After the failure no progress bar is left on screen.
            Assert.DoesNotContain("pbLoading", Screen);

            // A category whose data has no rows shows the Whoops dialog and an empty list instead
            // of a toast.
            Assert.Contains("+-- dialog: Whoops!", Run("click btnIssues"));
            Assert.Contains("myList [list, 0 rows]", Screen);
            Run("button OK");
            Run("drawer News (JP)");
            Assert.Contains("> toast: Error Getting News Data", Run("click btnMaintenance"));
            Assert.Contains("lvNews [list, 0 rows]", Screen);
            Assert.DoesNotContain("[0] scriptIDList", Screen);
            // Closes any interstitial that counted actions may have opened, so the next click
            // reaches the page.
            RunClosingAds("screen");
            Assert.Contains("+-- dialog: Whoops!", Run("click btnIssues"));
            Assert.Contains("lvNews [list, 0 rows]", Screen);
        }
    }
}
