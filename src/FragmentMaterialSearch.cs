/*
 * Shows where a chosen material can be farmed, read from a per-region sheet that a script host
 * returns as JSON. OnCreateView sets up the views and calls loadMaterialData, whose background
 * download ends in ClientMaterial_DownloadDataCompleted. That handler turns each sheet row into
 * one entry of materialNameListOnce and materialImageList, plus up to five entries across the
 * parallel location lists, and then enables both spinners. A selection in either spinner runs
 * fillMaterial, which picks the chosen material's locations by index, orders them with checkSort
 * and shows them through updateList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using Android.App;
using Android.Widget;
using Square.Picasso;

namespace FGO_Helper
{
	public class FragmentMaterialSearch : Fragment
	{
		ProgressBar pbLoading;

		Spinner spMaterial;
		Spinner spSort;
		ImageView ivMaterial;

		List<string> sortList;

		Uri mUrl;
		WebClient clientMaterial;

		ListView myList;
		List<MaterialListClass> myMaterialList;
		MaterialListListViewAdapter myAdapter;

		List<string> materialNameListOnce;

		List<string> materialNameList;
		List<string> materialAreaList;
		List<string> materialQuestList;
		List<string> materialAPList;
		List<string> materialDropRateList;
		List<string> materialImageList;

		TextView tvNote2;

		/// <summary>
		/// Counts fillMaterial calls: calls 0 and 1 skip the ad increment, and call 2 and every
		/// later one count toward an ad.
		/// </summary>
		int skipAdsTwice = 0;

		public override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}
		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.FragmentMaterialSearch, container, false);

			pbLoading = view.FindViewById<ProgressBar>(Resource.Id.pbLoading);
			MyHelperClass.hideProgressBar(pbLoading);

			tvNote2 = view.FindViewById<TextView>(Resource.Id.tvNote2);
			string tempText = "*See here for information on how to contribute to the data";
			string mainLink = "https://docs.google.com/spreadsheets/d/YOUR_CONTRIBUTION_SHEET_ID/edit#gid=167566903";
			// The link text is built as an HTML anchor, and the LinkMovementMethod on the next
			// line is what makes the anchor respond to taps.
			tvNote2.TextFormatted = Android.Text.Html.FromHtml("<a href=\"" + mainLink + "\">" + tempText + "</a> ");
			tvNote2.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

			ivMaterial = view.FindViewById<ImageView>(Resource.Id.ivMaterial);
			ivMaterial.Visibility = Android.Views.ViewStates.Gone;

			spMaterial = view.FindViewById<Spinner>(Resource.Id.spMaterial);
			// Both spinners stay disabled until the sheet has loaded and been parsed; the download
			// handler enables them.
			spMaterial.Enabled = false;

			spSort = view.FindViewById<Spinner>(Resource.Id.spSort);
			spSort.Adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, getSortData());
			spSort.ItemSelected += SpSort_ItemSelected;
			spSort.Enabled = false;

			myList = view.FindViewById<ListView>(Resource.Id.myList);
			myMaterialList = new List<MaterialListClass>();

			// Get Any Variables
			string regParam = "NA";
			// Region falls back to NA when there are no arguments or no Region key, and it picks
			// the FGO_ sheet named in the request.
			if (Arguments != null)
			{
				regParam = Arguments.GetString("Region", "NA");
			}

			loadMaterialData(regParam);

			return view;
		}

		private void loadMaterialData(string regParam)
		{
			// Every list is rebuilt empty before the request, so on an offline device they stay
			// empty and the spinners stay disabled.
			materialNameListOnce = new List<string>();
			materialNameList = new List<string>();
			materialAreaList = new List<string>();
			materialQuestList = new List<string>();
			materialAPList = new List<string>();
			materialDropRateList = new List<string>();
			materialImageList = new List<string>();

			if (MyHelperClass.isOnline())
			{
				MyHelperClass.showProgressBar(pbLoading);

				clientMaterial = new WebClient();
				mUrl = new Uri(MyHelperClass.scriptHost + "/macros/s/YOUR_SCRIPT_ID/exec?sheetID=YOUR_MATERIAL_SHEET_ID&sheetName=FGO_" + regParam);
				clientMaterial.DownloadDataAsync(mUrl);
				clientMaterial.DownloadDataCompleted += ClientMaterial_DownloadDataCompleted;
			}
		}

		void ClientMaterial_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			// The bar is hidden first so it goes away on success and failure alike; a failed
			// download makes e.Result throw, and the catch below reports it.
			MyHelperClass.hideProgressBar(pbLoading);

			try
			{
				var jsonSheet = Encoding.UTF8.GetString(e.Result);
				// Both region sheet names become one name, so NA and JP responses reach the
				// deserializer in the same shape.
				jsonSheet = jsonSheet.Replace("FGO_NA", "FGOMaterial").Replace("FGO_JP", "FGOMaterial");

				var sheet = JsonConvert.DeserializeObject<sheetToJSONClass>(jsonSheet);
				string tMName = "";
				// These five-slot buffers are reused for every row, and each slot is overwritten
				// before it is read, so no value carries over from the previous row.
				string[] tMArea = new string[5];
				string[] tMQuest = new string[5];
				string[] tMAPUsed = new string[5];
				string[] tMDropRate = new string[5];

				foreach (var row in sheet.rows)
				{
					tMName = row.Name;
					// Each R column holds one location as "area;quest;AP;drop rate". A value with
					// fewer than four parts throws, and the shared catch drops the whole load and
					// says so.
					string[] location1 = row.R1.Split(';');
					string[] location2 = row.R2.Split(';');
					string[] location3 = row.R3.Split(';');
					string[] location4 = row.R4.Split(';');
					string[] location5 = row.R5.Split(';');

					tMArea[0] = location1[0];
					tMArea[1] = location2[0];
					tMArea[2] = location3[0];
					tMArea[3] = location4[0];
					tMArea[4] = location5[0];

					tMQuest[0] = location1[1];
					tMQuest[1] = location2[1];
					tMQuest[2] = location3[1];
					tMQuest[3] = location4[1];
					tMQuest[4] = location5[1];

					tMAPUsed[0] = location1[2];
					tMAPUsed[1] = location2[2];
					tMAPUsed[2] = location3[2];
					tMAPUsed[3] = location4[2];
					tMAPUsed[4] = location5[2];

					tMDropRate[0] = location1[3];
					tMDropRate[1] = location2[3];
					tMDropRate[2] = location3[3];
					tMDropRate[3] = location4[3];
					tMDropRate[4] = location5[3];

					// One name and one image per row, so index i in these two lists is row i of
					// the sheet, which fillMaterial uses to find the image.
					materialNameListOnce.Add(tMName);
					materialImageList.Add(row.Mat_Image);

					for (int i = 0; i < 5; i++)
					{
						// A location with an empty area adds nothing; otherwise all five flat
						// lists grow together and stay index-aligned.
						if (tMArea[i] != "")
						{
							materialNameList.Add(tMName);
							materialAreaList.Add(tMArea[i]);
							materialQuestList.Add(tMQuest[i]);
							materialAPList.Add(tMAPUsed[i]);
							// A whole drop rate gets a decimal point, so "12" becomes "12.0" while
							// "3.5" stays as it is.
							materialDropRateList.Add(tMDropRate[i].Contains(".") ? tMDropRate[i] : tMDropRate[i] + ".0");
						}
					}
				}

				// The spinner shows materialNameListOnce itself, so a spinner position is an index
				// into that list and into materialImageList.
				spMaterial.Adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, materialNameListOnce);
				spMaterial.ItemSelected += spMaterial_ItemSelected;
				spMaterial.Enabled = true;
				spSort.Enabled = true;
			}
			catch (System.Exception)
			{
				MyHelperClass.msgBoxLong("Error Getting Material Data");
			}
		}

		private void spMaterial_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			fillMaterial();
		}

		private void SpSort_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			fillMaterial();
		}

		private void fillMaterial()
		{
			// Interstitial Ads
			if (skipAdsTwice >= 2) { MyHelperClass.interstitialAdIncrement(FragmentManager); }
			// The increment comes after the check, so the number of earlier calls decides whether
			// this call counts toward an ad.
			skipAdsTwice++;

			// Cleared in place rather than replaced, because the adapter from updateList holds
			// this same list.
			if (myMaterialList != null)
				myMaterialList.Clear();

			try
			{
				// Before the data loads, the unset position or the empty list makes this indexing
				// throw, and the empty catch ends the call with nothing added.
				string selectedMaterialName = materialNameListOnce[spMaterial.SelectedItemPosition];
				string selectedSort = sortList[spSort.SelectedItemPosition];

				// Takes the first position holding the chosen name; if names repeat, the first
				// row's image is shown.
				for (int i = 0; i < materialNameListOnce.Count; i++)
				{
					if (selectedMaterialName == materialNameListOnce[i])
					{
						Picasso.With(Android.App.Application.Context).Load(materialImageList[i]).Into(ivMaterial);
						ivMaterial.Visibility = Android.Views.ViewStates.Visible;
						break;
					}
				}

				// sort moves through the flat lists in step with materialNameList, so it is the
				// matching entry's index and also its sheet order, which the Default sort uses;
				// for flat names A, B, B the two B entries get 1 and 2.
				int sort = 0;
				bool found = false;

				foreach (var item in materialNameList)
				{
					if (item == selectedMaterialName)
					{
						myMaterialList.Add(new MaterialListClass
						{
							materialArea = materialAreaList[sort],
							materialQuest = materialQuestList[sort],
							materialAPUsed = MyHelperClass.giveAdditionalZero(materialAPList[sort], 5),
							materialDropRate = MyHelperClass.giveAdditionalZero(materialDropRateList[sort], 5),
							materialSort = sort
						});

						found = true;
					}

					sort++;
				}

				if (!found) { MyHelperClass.msgBoxLong("No data found"); }

				// Sorting comes before updateList so the adapter sees the final order.
				checkSort();

				updateList();
			}
			catch (Exception)
			{
			}
		}

		private void addBlankItem()
		{
			// A materialSort of 99999 places this entry after real entries under the Default sort,
			// as long as there are fewer than 99999 of them.
			myMaterialList.Add(new MaterialListClass
			{
				materialArea = "",
				materialQuest = "",
				materialAPUsed = "",
				materialDropRate = "",
				materialSort = 99999
			});
		}

		private void updateList()
		{
			// The first call builds the adapter around myMaterialList, and later calls only notify
			// it, which works because that list is cleared and refilled in place.
			if (myList.Adapter == null)
			{
				myAdapter = new MaterialListListViewAdapter(Activity, myMaterialList);
				myList.Adapter = myAdapter;
			}
			else
			{
				myAdapter.NotifyDataSetChanged();
			}
		}

		private void checkSort()
		{
			// Values compare as text: AP Cost sorts ascending and Drop Rate descending (b before
			// a), both on the strings giveAdditionalZero returned; an unmatched name keeps
			// insertion order, which is already the Default order.
			string selectedSort = sortList[spSort.SelectedItemPosition];

			if (selectedSort == "Default")
			{
				myMaterialList.Sort((a, b) => a.materialSort.CompareTo(b.materialSort));
			}
			else if (selectedSort == "AP Cost")
			{
				myMaterialList.Sort((a, b) => a.materialAPUsed.CompareTo(b.materialAPUsed));
			}
			else if (selectedSort == "Drop Rate")
			{
				myMaterialList.Sort((a, b) => b.materialDropRate.CompareTo(a.materialDropRate));
			}
		}

		List<string> getSortData()
		{
			// The sort spinner's adapter and checkSort share this list, so these entries are the
			// exact strings checkSort compares against.
			sortList = new List<string>();

			sortList.Add("Default");
			sortList.Add("AP Cost");
			sortList.Add("Drop Rate");

			return sortList;
		}
	}
}
