/*
 * Shows the skills of a chosen mystic code, read from one sheet that a script host returns as
 * JSON. OnCreateView calls loadMysticCodeData, whose background download ends in
 * ClientMC_DownloadDataCompleted. That handler keeps one name and one male/female image pair for
 * each distinct name, adds one entry per row to the skill lists, and then enables the spinner.
 * Each selection loads both images and collects every row with the chosen name into
 * myMysticCodeList, which updateList shows through an adapter that is created once and afterwards
 * only notified.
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
	public class FragmentMysticCodeSearch : Fragment
	{
		ProgressBar pbLoading;

		Spinner spMysticCode;
		ImageView ivMale;
		ImageView ivFemale;

		Uri mUrl;
		WebClient clientMC;

		ListView myList;
		List<MysticCodeListClass> myMysticCodeList;
		MysticCodeListListViewAdapter myAdapter;

		List<string> MCNameOnce;

		List<string> MCName;
		List<string> MCSkillName;
		List<string> MCSkillDescription;
		List<string> MCSkillLevel1;
		List<string> MCSkillLevel10;
		List<string> MCImageMale;
		List<string> MCImageFemale;

		/// <summary>
		/// False until the first selection, so the first selection counts toward no ad and each
		/// later one does.
		/// </summary>
		bool skipAdsOnce = false;

		public override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}
		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.FragmentMysticCodeSearch, container, false);

			pbLoading = view.FindViewById<ProgressBar>(Resource.Id.pbLoading);
			MyHelperClass.hideProgressBar(pbLoading);

			ivMale = view.FindViewById<ImageView>(Resource.Id.ivMale);
			ivMale.Visibility = Android.Views.ViewStates.Gone;

			ivFemale = view.FindViewById<ImageView>(Resource.Id.ivFemale);
			ivFemale.Visibility = Android.Views.ViewStates.Gone;

			spMysticCode = view.FindViewById<Spinner>(Resource.Id.spMysticCode);
			spMysticCode.Enabled = false;

			myList = view.FindViewById<ListView>(Resource.Id.myList);
			myMysticCodeList = new List<MysticCodeListClass>();

			loadMysticCodeData();

			return view;
		}

		private void loadMysticCodeData()
		{
			// The lists are rebuilt before the request; offline, they stay empty and the spinner
			// stays disabled.
			MCNameOnce = new List<string>();
			MCName = new List<string>();
			MCSkillName = new List<string>();
			MCSkillDescription = new List<string>();
			MCSkillLevel1 = new List<string>();
			MCSkillLevel10 = new List<string>();
			MCImageMale = new List<string>();
			MCImageFemale = new List<string>();

			if (MyHelperClass.isOnline())
			{
				MyHelperClass.showProgressBar(pbLoading);

				clientMC = new WebClient();
				mUrl = new Uri(MyHelperClass.scriptHost + "/macros/s/YOUR_SCRIPT_ID/exec?sheetID=YOUR_MYSTIC_CODE_SHEET_ID&sheetName=MysticCode");
				clientMC.DownloadDataAsync(mUrl);
				clientMC.DownloadDataCompleted += ClientMC_DownloadDataCompleted;
			}
		}

		void ClientMC_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			// Hidden before parsing so both outcomes clear it; a failed download makes e.Result
			// throw into the catch below.
			MyHelperClass.hideProgressBar(pbLoading);

			try
			{
				var jsonSheet = Encoding.UTF8.GetString(e.Result);

				var sheet = JsonConvert.DeserializeObject<sheetToJSONClass>(jsonSheet);

				foreach (var row in sheet.rows)
				{
					bool found = false;
					for (int i = 0; i < MCNameOnce.Count; i++)
					{
						// Only the same name is a duplicate: its images are stored once and it gets
						// one spinner entry.
						if (MCNameOnce[i] == row.Name) { found = true; }
					}

					if (!found)
					{
						MCNameOnce.Add(row.Name);
						MCImageMale.Add(row.MC_Image_Male);
						MCImageFemale.Add(row.MC_Image_Female);
					}

					// Every row, repeated name or not, adds one entry to each of these five lists,
					// so they stay index-aligned; rows X, X, Y give MCNameOnce X, Y and MCName X,
					// X, Y.
					MCName.Add(row.Name);
					MCSkillName.Add(row.Skill_Name);
					MCSkillDescription.Add(row.Skill_Description);
					MCSkillLevel1.Add(row.Level_1);
					MCSkillLevel10.Add(row.Level_10);
				}

				// A spinner position indexes MCNameOnce and both image lists alike.
				spMysticCode.Adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, MCNameOnce);
				spMysticCode.ItemSelected += SpMysticCode_ItemSelected;
				spMysticCode.Enabled = true;
			}
			catch (System.Exception)
			{
				MyHelperClass.msgBoxLong("Error Getting Mystic Code Data");
			}
		}

		private void SpMysticCode_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			if (skipAdsOnce)
			{
				// Interstitial Ads
				MyHelperClass.interstitialAdIncrement(FragmentManager);
			}
			skipAdsOnce = true;

			// Cleared in place because the adapter built in updateList holds this list.
			if (myMysticCodeList != null)
				myMysticCodeList.Clear();

			try
			{
				// Before the data loads, the unset position or the empty list makes this throw,
				// and the empty catch ends the call.
				string selectedMCName = MCNameOnce[spMysticCode.SelectedItemPosition];

				for (int i = 0; i < MCNameOnce.Count; i++)
				{
					if (selectedMCName == MCNameOnce[i])
					{
						Picasso.With(Android.App.Application.Context).Load(MCImageMale[i]).Into(ivMale);
						Picasso.With(Android.App.Application.Context).Load(MCImageFemale[i]).Into(ivFemale);

						ivMale.Visibility = Android.Views.ViewStates.Visible;
						ivFemale.Visibility = Android.Views.ViewStates.Visible;
						break;
					}
				}

				// sort indexes the five row lists and advances on every row, so the matching
				// skills keep their sheet order.
				int sort = 0;

				foreach (var item in MCName)
				{
					if (item == selectedMCName)
					{
						myMysticCodeList.Add(new MysticCodeListClass
						{
							MCSkillName = MCSkillName[sort],
							MCSkillDescription = MCSkillDescription[sort],
							MCSkillLevel1 = MCSkillLevel1[sort],
							MCSkillLevel10 = MCSkillLevel10[sort]
						});
					}

					sort++;
				}

				updateList();
			}
			catch (Exception)
			{
			}
		}

		private void updateList()
		{
			// Built once around myMysticCodeList and later only notified, which is why that list
			// is refilled in place.
			if (myList.Adapter == null)
			{
				myAdapter = new MysticCodeListListViewAdapter(Activity, myMysticCodeList);
				myList.Adapter = myAdapter;
			}
			else
			{
				myAdapter.NotifyDataSetChanged();
			}
		}
	}
}
