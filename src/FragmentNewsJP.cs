/*
 * Shows a list of news items for one of four categories, fetched as JSON from a spreadsheet script
 * endpoint. Each button press or the first view creation calls loadNewsData, which starts a fresh
 * WebClient download; the completion handler ignores every client but the latest, then clears and
 * refills myNewsList and refreshes the ListView through updateList. Tapping a row opens a dialog
 * to share its link or open it in a browser after any pending interstitial ad.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Newtonsoft.Json;

namespace FGO_Helper
{
    public class FragmentNewsJP : Fragment
    {
        ProgressBar pbLoading;
        Button btnNews, btnMaintenance, btnUpdates, btnIssues;
        TextView tvTime;
        ListView myList;
        List<NewsClass> myNewsList;
        NewsListViewAdapter myAdapter;
        Uri mUrl;
        string selectedNews = "News";
        WebClient clientNews;

        /// <summary>
        /// Starts at 0, so the automatic load from OnCreateView does not count toward interstitial
        /// ads; once set to 1, every later category load does.
        /// </summary>
        int loadNewsOnlyOnce;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
 
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.news, container, false);
            pbLoading = view.FindViewById<ProgressBar>(Resource.Id.pbNews);
            // Stays hidden until a download actually starts, so an offline first load shows no
            // spinner.
            MyHelperClass.hideProgressBar(pbLoading);

            btnNews = view.FindViewById<Button>(Resource.Id.btnNews);
            btnMaintenance = view.FindViewById<Button>(Resource.Id.btnMaintenance);
            btnUpdates = view.FindViewById<Button>(Resource.Id.btnUpdates);
            btnIssues = view.FindViewById<Button>(Resource.Id.btnIssues);
            tvTime = view.FindViewById<TextView>(Resource.Id.tvTime);

            // The category string becomes the sheetName query value, e.g. the Issues button
            // requests the sheet named "Trouble".
            btnNews.Click += delegate { loadNewsData("News"); };
            btnMaintenance.Click += delegate { loadNewsData("Maintenance"); };
            btnUpdates.Click += delegate { loadNewsData("Update"); };
            btnIssues.Click += delegate { loadNewsData("Trouble"); };

            myList = view.FindViewById<ListView>(Resource.Id.lvNews);
            myList.ItemClick += MyList_ItemClick;

            // The completion handler clears and refills this instance in place and never reassigns
            // it, so it must exist before the first download finishes.
            myNewsList = new List<NewsClass>();
            loadNewsData("News");

            MyHelperClass.refreshGameTime();
            // The quoted ' | ' is literal text, and the invariant culture keeps day and month
            // names in English whatever the device locale.
            tvTime.Text = "JST: " + MyHelperClass.jpTime.ToString("dddd, MMMM dd ' | ' hh:mm tt", CultureInfo.InvariantCulture);

            return view;
        }

        void loadNewsData(string newsType)
        {
            if(loadNewsOnlyOnce == 1)
            {
                MyHelperClass.interstitialAdIncrement(Activity.FragmentManager);
            }
            loadNewsOnlyOnce = 1;
            

            selectedNews = newsType;
            var myUrl = MyHelperClass.scriptHost + "/macros/s/YOUR_SCRIPT_ID/exec" +
                "?sheetID=YOUR_SHEET_ID" +
                "&sheetName=" + newsType;

            // When offline nothing else happens: no spinner, no message, and the list keeps its
            // previous contents.
            if(MyHelperClass.isOnline())
            {
                MyHelperClass.showProgressBar(pbLoading);
                clientNews = new WebClient();
                mUrl = new Uri(myUrl);

                // The completion handler is attached after the download starts and each call
                // creates a new WebClient; only the latest one repopulates the list, so a late
                // answer to an earlier category is dropped.
                clientNews.DownloadDataAsync(mUrl);
                clientNews.DownloadDataCompleted += ClientNews_DownloadDataCompleted;
            }            
        }

        private void ClientNews_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            // The sender is disposed before this check, so superseded clients are released too,
            // but their results never touch the list or the spinner.
            if (sender != clientNews)
            {
                return;
            }
            MyHelperClass.hideProgressBar(pbLoading);
            if (myNewsList != null)
            {
                myNewsList.Clear();
            }
            try
            {
                // e.Result throws if the download failed or was cancelled; the catch below then
                // shows the cleared list and says so.
                var rawJSON = UTF8Encoding.UTF8.GetString(e.Result);
                // The JSON must be an object whose rows each carry news_date, news_title and
                // news_link; any other shape throws into the catch below.
                var sheetToJSON = JsonConvert.DeserializeObject<sheetToJSONClass>(rawJSON);
                foreach (var row in sheetToJSON.rows)
                {
                    // Leading and trailing newlines pad each row vertically, and the title goes
                    // through setMaxTextLength with a limit of 50.
                    myNewsList.Add(new NewsClass
                    {
                        date = "\n" + row.news_date + "\n",
                        title = "\n" + MyHelperClass.setMaxTextLength(row.news_title, 50) + "\n",
                        url = row.news_link,
                    });
                }
                // An empty sheet still reaches updateList, so the list is shown empty behind the
                // dialog.
                if(myNewsList.Count <= 0)
                {
                    MyHelperClass.alertDialogShow("Whoops!",
                    "There is no data found." +
                    "\n\nThe website might be undergoing maintenance." +
                    "\n\nPlease try again in few hours." +
                    "\nThank you!\n\n", Activity);
                }
                updateList();
            }
            catch (Exception)
            {
                MyHelperClass.msgBoxLong("Error Getting News Data");
                updateList();
            }            
        }

        /// <summary>
        /// Its empty title matches the check in MyList_ItemClick, so tapping this padding row does
        /// nothing.
        /// </summary>
        void addBlankItem()
        {
            myNewsList.Add(new NewsClass
            {
                date = "\n\n",
                title = "",
                url = "",
            });
        }

        void updateList()
        {
           // Only the first call creates and attaches the adapter; later calls just notify it that
           // myNewsList changed in place.
           if (myList.Adapter == null)
            {
                myAdapter = new NewsListViewAdapter(Activity, myNewsList);
                myList.Adapter = myAdapter;
            }
            else
            {
                myAdapter.NotifyDataSetChanged();
            }
        }

        void MyList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Skips placeholder rows with an empty title without showing a dialog.
            if(myNewsList[e.Position].title == "")
            {
                return;
            }          
            try
            {
                AlertDialog.Builder alertDialog = new AlertDialog.Builder(Activity);
                alertDialog.SetTitle("News" + "\n*Translated using Website Translator");
                alertDialog.SetMessage("What do you want to do?");

                alertDialog.SetNegativeButton("Share", (senderAlert, args) =>
                {
                    alertDialog.Dispose();
                    // The lambda reads myNewsList when the button is pressed, so it shares
                    // whatever row is at that position then.
                    MyHelperClass.shareContent(Activity, myNewsList[e.Position].url);
                });
                
                alertDialog.SetPositiveButton("Open", async (senderAlert, args) =>
                {
                    alertDialog.Dispose();
                    // Counts this open toward the ad threshold and waits for any ad to finish
                    // before leaving the app.
                    MyHelperClass.interstitialAdIncrement(FragmentManager);
                    await MyHelperClass.waitInterstititalAdsFinished(FragmentManager);
                    var uri = Android.Net.Uri.Parse(myNewsList[e.Position].url);
                    // An ACTION_VIEW intent with the row's link lets the system pick an app,
                    // usually a browser, to open it.
                    var intent = new Intent(Intent.ActionView, uri);
                    StartActivity(intent);
                });
                alertDialog.Show();
            }
            catch (Exception)
            {                
            }
        }
    }
}
