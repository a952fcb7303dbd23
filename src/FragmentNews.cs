/*
 * Lists news items scraped from the game's news site and shows the current UTC and PDT times.
 * OnCreateView wires four category buttons to loadNewsData with a path suffix, a Facebook button
 * to a confirm dialog, and the list to MyList_ItemClick, and then loads the main news.
 * loadNewsData downloads the page, reads every li inside each ul with class list into myNewsList,
 * and updateList shows the result through a fresh adapter. Tapping an item offers to share its
 * link or to open it after awaiting waitInterstititalAdsFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using System.Net.Http;
using System.Globalization;
using Android.App;
using Android.Widget;
using Android.Content;
using Android.Net;

namespace FGO_Helper
{
	public class FragmentNews : Fragment
	{
		ProgressBar pbLoading;

		Button btnNews;
		Button btnMaintenance;
		Button btnUpdates;
		Button btnIssues;
		Button btnFacebook;

		TextView tvTime;

		ListView myList;
		List<NewsClass> myNewsList;
		NewsListViewAdapter myAdapter;

		/// <summary>
		/// Stays 0 only until the first load, so that load adds no ad increment and every later one
		/// does.
		/// </summary>
		int loadNewsOnlyOnce = 0;

		/// <summary>
		/// Counts the loads, so that only the latest one fills the list.
		/// </summary>
		int newsLoads = 0;

		public override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}
		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.FragmentNews, container, false);

			pbLoading = view.FindViewById<ProgressBar>(Resource.Id.pbLoading);
			MyHelperClass.hideProgressBar(pbLoading);

			btnNews = view.FindViewById<Button>(Resource.Id.btnNews);
			btnMaintenance = view.FindViewById<Button>(Resource.Id.btnMaintenance);
			btnUpdates = view.FindViewById<Button>(Resource.Id.btnUpdates);
			btnIssues = view.FindViewById<Button>(Resource.Id.btnIssues);
			btnFacebook = view.FindViewById<Button>(Resource.Id.btnFacebook);

			tvTime = view.FindViewById<TextView>(Resource.Id.tvTime);

			btnNews.Click += delegate {
				// An empty suffix loads newsSite itself; the other buttons append a category path
				// to it.
				loadNewsData("");
			};
			btnMaintenance.Click += delegate
			{
				loadNewsData("/maintenance/");
			};
			btnUpdates.Click += delegate
			{
				loadNewsData("/update/");
			};
			btnIssues.Click += delegate
			{
				loadNewsData("/trouble/");
			};
			btnFacebook.Click += delegate
			{
				// Dialog Box
				AlertDialog.Builder alertDialog = new AlertDialog.Builder(Activity);
				alertDialog.SetTitle("Facebook");
				alertDialog.SetMessage("Open FGO US Facebook?");
				// The Yes answer sits on the negative button and opens the page, while No on the
				// positive button only closes the dialog.
				alertDialog.SetNegativeButton("Yes", delegate (object a, DialogClickEventArgs b)
				{
					alertDialog.Dispose();

					// Intent to View URL
					Android.Net.Uri uri = Android.Net.Uri.Parse("https://www.facebook.com/FateGO.USA/");
					Intent intent = new Intent(Intent.ActionView, uri);
					StartActivity(intent);
				});
				alertDialog.SetPositiveButton("No", delegate (object a, DialogClickEventArgs b) { alertDialog.Dispose(); });
				alertDialog.Show();
			};

			myList = view.FindViewById<ListView>(Resource.Id.myList);
			myList.ItemClick += MyList_ItemClick;
			myNewsList = new List<NewsClass>();

			loadNewsData("");
			MyHelperClass.refreshGameTime();
			// refreshGameTime runs before utcTime and pdtTime are read; the invariant culture
			// gives English day and month names and a 12-hour clock with AM or PM.
			tvTime.Text = string.Format("UTC: {0}\nPDT: {1}", MyHelperClass.utcTime.ToString("dddd, MMMM dd ' | ' hh:mm tt", CultureInfo.InvariantCulture), MyHelperClass.pdtTime.ToString("dddd, MMMM dd ' | ' hh:mm tt", CultureInfo.InvariantCulture));

			return view;
		}

		/// <summary>
		/// async void: a failed download is caught and reported here. Offline calls just leave the
		/// list cleared.
		/// </summary>
		private async void loadNewsData(string newsType)
		{
			// Interstitial Ads
			if (loadNewsOnlyOnce == 1) { MyHelperClass.interstitialAdIncrement(Activity.FragmentManager); }
			loadNewsOnlyOnce = 1;

			if (myNewsList != null)
				myNewsList.Clear();
			// The shown list follows the clear, so no row of the old list can be tapped.
			if (myAdapter != null)
				myAdapter.NotifyDataSetChanged();
			// Incremented before the await, so a load that starts later changes newsLoads and this
			// one can tell it was overtaken.
			int thisLoad = ++newsLoads;

			if (MyHelperClass.isOnline())
			{
				MyHelperClass.showProgressBar(pbLoading);

				string url = MyHelperClass.newsSite + newsType;
				using HttpClient http = new HttpClient();
				// Each call makes a new HttpClient, disposed when the load ends. Fast repeated taps
				// can run loads concurrently; one that a later tap overtook is dropped.
				string response = null;
				try { response = await http.GetStringAsync(url); } catch (Exception) { }
				// An overtaken load returns without touching the list or the progress bar, leaving
				// both to the newer load.
				if (thisLoad != newsLoads) { return; }
				if (response == null)
				{
					MyHelperClass.hideProgressBar(pbLoading);
					MyHelperClass.msgBoxLong("Error Getting News Data");
					return;
				}
				HtmlDocument htmlDocument = new HtmlDocument();
				htmlDocument.LoadHtml(response);

				// SelectNodes gives null when nothing matches, hence the empty-sequence fallback
				// on both loops.
				HtmlNodeCollection newsNodes = htmlDocument.DocumentNode.SelectNodes("//ul[@class='list']");

				foreach (HtmlNode item in newsNodes ?? Enumerable.Empty<HtmlNode>())
				{
					HtmlDocument listDocument = new HtmlDocument();
					// Each list is parsed as its own document so the //li search below stays
					// inside that list instead of covering the whole page.
					listDocument.LoadHtml(item.InnerHtml);

					HtmlNodeCollection itemNodes = listDocument.DocumentNode.SelectNodes("//li");

					foreach (HtmlNode newsItem in itemNodes ?? Enumerable.Empty<HtmlNode>())
					{
						try
						{
							// A missing link, or no div whose class is exactly date or title,
							// makes this throw; that item is skipped with an error message and the
							// loop goes on, so several bad items show the message several times.
							string tempURL = MyHelperClass.newsSite + newsItem.ChildNodes["a"].Attributes["href"].Value;
							string tempDate = newsItem.Descendants("div").FirstOrDefault(x => x.Attributes.Contains("class") && x.Attributes["class"].Value == "date").InnerText;
							string tempTitle = MyHelperClass.htmlDecode(newsItem.Descendants("div").FirstOrDefault(x => x.Attributes.Contains("class") && x.Attributes["class"].Value == "title").InnerText);

							myNewsList.Add(new NewsClass
							{
								url = tempURL,
								date = "\n" + tempDate + "\n",
								title = "\n" + tempTitle + "\n"
							});
						}
						catch (System.Exception)
						{
							MyHelperClass.hideProgressBar(pbLoading);
							MyHelperClass.msgBoxLong("Error Getting News Data");
						}
					}
				}

				MyHelperClass.hideProgressBar(pbLoading);

				// An empty result still reaches updateList, so the list is drawn empty behind the
				// dialog.
				if (myNewsList.Count <= 0)
				{
					MyHelperClass.alertDialogShow("Whoops!", "There is no data found.\n\nThe website might be undergoing maintenance.\n\nPlease try again in few hours.\nThank you!\n\n", Activity);
				}

				updateList();
			}
		}

		private void addBlankItem()
		{
			myNewsList.Add(new NewsClass
			{
				url = "",
				date = "\n\n",
				title = ""
			});
		}

		private void updateList()
		{
			// A new adapter is made on every call instead of notifying the old one.
			myAdapter = new NewsListViewAdapter(Activity, myNewsList);
			myList.Adapter = myAdapter;
		}

		private void MyList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Rows with an empty title, such as the one addBlankItem adds, are not acted on.
			if (myNewsList[e.Position].title == "") { return; }

			try
			{
				AlertDialog.Builder alertDialog = new AlertDialog.Builder(Activity);
				alertDialog.SetTitle("News");
				alertDialog.SetMessage("What do you want to do?");
				alertDialog.SetNegativeButton("Share", delegate (object a, DialogClickEventArgs b)
				{
					alertDialog.Dispose();
					// e.Position is read when the button is pressed and indexes whatever
					// myNewsList holds at that moment.
					MyHelperClass.shareContent(Activity, myNewsList[e.Position].url);
				});
				alertDialog.SetPositiveButton("Open", async delegate (object a, DialogClickEventArgs b)
				{
					alertDialog.Dispose();

					// Show interstitial ad if ready (loading screen duration), if not, next query
					MyHelperClass.interstitialAdIncrement(FragmentManager);
					// Awaited so the viewer opens only after waitInterstititalAdsFinished
					// completes.
					await MyHelperClass.waitInterstititalAdsFinished(FragmentManager);

					// Intent to View URL
					Android.Net.Uri uri = Android.Net.Uri.Parse(myNewsList[e.Position].url);
					Intent intent = new Intent(Intent.ActionView, uri);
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
