/*
 * Downloads craft essence rows as JSON from a sheet service, keeps every row in ten parallel
 * string lists, and shows a filtered and sorted copy of them in a ListView. OnCreateView builds
 * the controls disabled and starts the download; the completion handler fills the parallel lists,
 * builds myEssenceList, refreshes the view and only then enables searching, sorting and filtering.
 * The search button and the type spinner rebuild myEssenceList from the parallel lists, and
 * updateList then sorts it by the sort spinner and refreshes the adapter. Favorites live in
 * SharedPreferences, and tapping a row opens a detail dialog with a favorite toggle and links to
 * three external sites.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Square.Picasso;

namespace FGO_Helper
{
    /// <summary>
    /// Fragment that lists craft essences; all its state lives in the fields below and is rebuilt
    /// each time OnCreateView runs.
    /// </summary>
    public class FragmentCraftEssenceSearch : Fragment
    {
        private ProgressBar pbLoading;
        private Spinner spSort;
        private Spinner spType;
        /// <summary>
        /// Filled by getSortData and indexed by the sort spinner's selected position, so its order
        /// must stay the same as the spinner's items.
        /// </summary>
        private List<string> sortList;
        /// <summary>
        /// Filled by getTypeData and indexed by the type spinner's position; spChange and the
        /// favorite button compare its entries against the literal strings "All" and "Favorites".
        /// </summary>
        private List<string> typeList;
        private EditText etSearch;
        private Button btnSearch;
        private TextView tvNoteLoading;
        /// <summary>
        /// The ten essence*List fields are parallel: index i in each holds a field of the same
        /// sheet row, so they must always be appended together and never sorted on their own.
        /// </summary>
        private List<string> essenceIDList;
        private List<string> essenceNameList;
        private List<string> essenceMaxATKList;
        private List<string> essenceMaxHPList;
        private List<string> essenceSkillList;
        private List<string> essenceRarityList;
        private List<string> essenceCostList;
        private List<string> essenceThumbnailImageList;
        private List<string> essenceThumbnailFrameList;
        private List<string> essenceImageList;
        private ListView myList;
        /// <summary>
        /// The rows currently shown. It is cleared and refilled in place rather than reassigned,
        /// and this same instance is handed to the adapter when the adapter is first built.
        /// </summary>
        private List<EssenceListClass> myEssenceList;
        private EssenceListListViewAdapter myAdapter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Finds every control and disables the search box, button and both spinners so nothing can
        /// filter or sort before data arrives. It then starts the download, which re-enables them
        /// on success.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View CraftEssenceSearchView = inflater.Inflate(Resource.Layout.CraftEssenceSearch, container, false);
            pbLoading = CraftEssenceSearchView.FindViewById<ProgressBar>(Resource.Id.pbLoadingCraftEssenceSearch);
            MyHelperClass.hideProgressBar(pbLoading);
            tvNoteLoading = CraftEssenceSearchView.FindViewById<TextView>(Resource.Id.tvNoteLoadingOtherApp);
            etSearch = CraftEssenceSearchView.FindViewById<EditText>(Resource.Id.etSearchCraftEssence);
            etSearch.Enabled = false;
            btnSearch = CraftEssenceSearchView.FindViewById<Button>(Resource.Id.btnSearchCraftEssence);
            btnSearch.Click += BtnSearch_Click;
            btnSearch.Enabled = false;
            spType = CraftEssenceSearchView.FindViewById<Spinner>(Resource.Id.spinnerCraftEssenceSearchType);
            // getTypeData also assigns typeList, which SpType_ItemSelected and spChange index into
            // later.
            spType.Adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerDropDownItem, getTypeData());
            spType.ItemSelected += SpType_ItemSelected;
            spType.Enabled = false;
            spSort = CraftEssenceSearchView.FindViewById<Spinner>(Resource.Id.spinnerCraftEssenceSearchSort);
            // getSortData assigns sortList, which checkSort needs before it can read the sort
            // spinner's selection.
            spSort.Adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerDropDownItem, getSortData());
            spSort.ItemSelected += SpSort_ItemSelected;
            spSort.Enabled = false;
            myList = CraftEssenceSearchView.FindViewById<ListView>(Resource.Id.lvCraftEssenceSearch);
            myList.ItemClick += MyList_ItemClick;
            // Created before the download starts so the completion handler and any early spinner
            // event have a list to clear and fill.
            myEssenceList = new List<EssenceListClass>();
            loadCraftEssenceOnline();

            return CraftEssenceSearchView;
        }

        /// <summary>
        /// Resets the ten parallel lists to empty and, only when MyHelperClass.isOnline() is true,
        /// shows the progress bar and starts an asynchronous download.
        /// </summary>
        private void loadCraftEssenceOnline()
        {
            essenceIDList = new List<string>();
            essenceNameList = new List<string>();
            essenceMaxATKList = new List<string>();
            essenceMaxHPList = new List<string>();
            essenceSkillList = new List<string>();
            essenceRarityList = new List<string>();
            essenceCostList = new List<string>();
            essenceThumbnailImageList = new List<string>();
            essenceThumbnailFrameList = new List<string>();
            essenceImageList = new List<string>();

            // When offline nothing is requested, so the controls stay disabled, the loading note
            // stays visible and the list stays empty.
            if (MyHelperClass.isOnline())
            {
                MyHelperClass.showProgressBar(pbLoading);
                clientEssence = new WebClient();
                // Requests the sheet named CraftEssence from the script host; the response body is
                // decoded below as UTF-8 JSON.
                mUrl = new System.Uri(MyHelperClass.scriptHost + "/macros/s/SCRIPT_ID/exec?sheetID=SHEET_ID&sheetName=CraftEssence");
                clientEssence.DownloadDataAsync(mUrl);
                clientEssence.DownloadDataCompleted += ClientEssence_DownloadDataCompleted;
            }

        }

        private System.Uri mUrl;
        private WebClient clientEssence;

        /// <summary>
        /// Runs when the download ends, whether it succeeded or not, which is why the progress bar
        /// and loading note are hidden before anything else.
        /// </summary>
        private void ClientEssence_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            MyHelperClass.hideProgressBar(pbLoading);
            tvNoteLoading.Visibility = ViewStates.Gone;

            // Clears rows left over from an earlier fill so a reload does not show duplicates.
            if (myEssenceList != null)
            {
                myEssenceList.Clear();
            }

            try
            {

                // If the download failed or was cancelled, reading e.Result throws. The catch
                // then says so, and the search box, button and spinners stay disabled and the
                // list stays empty until the fragment is created again.
                string jsonSheet = Encoding.UTF8.GetString(e.Result);

                // The JSON is expected to hold a rows array whose items carry the CE_* columns
                // read below; a parse failure lands in the catch.
                sheetToJSONClass sheet = JsonConvert.DeserializeObject<sheetToJSONClass>(jsonSheet);

                foreach (Row x in sheet.rows)
                {
                    if (x.CE_ID != "") // This IF ensures atleast the ID column, if not, the row will be ignored
                    {

                        // All ten lists receive a value for this row together, which keeps the
                        // same index pointing at the same row in every list.
                        essenceIDList.Add(x.CE_ID);
                        essenceNameList.Add(x.CE_Name);
                        essenceMaxATKList.Add(x.CE_MaxATK);
                        essenceMaxHPList.Add(x.CE_MaxHP);
                        essenceSkillList.Add(x.CE_Skill);
                        essenceRarityList.Add(x.CE_Rarity);
                        essenceCostList.Add(x.CE_Cost);
                        essenceThumbnailImageList.Add(x.CE_Thumbnail_Image);
                        essenceThumbnailFrameList.Add(x.CE_Thumbnail_Frame);
                        essenceImageList.Add(x.CE_Image);
                    }
                }

                // Builds display objects from the parallel lists. Commas are removed from the stat
                // strings before MyHelperClass.giveAdditionalZero with width 5, for example
                // "2,000" becomes "2000" before that call.
                for (int i = 0; i < essenceIDList.Count; i++)
                {

                    myEssenceList.Add(new EssenceListClass
                    {
                        essenceID = essenceIDList[i],
                        essenceName = essenceNameList[i],
                        essenceMaxATK = MyHelperClass.giveAdditionalZero(essenceMaxATKList[i].Replace(",", ""), 5), // 5 refers to the size of the string to be output
                        essenceMaxHP = MyHelperClass.giveAdditionalZero(essenceMaxHPList[i].Replace(",", ""), 5),
                        essenceSkill = essenceSkillList[i],
                        essenceRarity = essenceRarityList[i],
                        essenceCost = essenceCostList[i],
                        essenceThumbnailImage = essenceThumbnailImageList[i],
                        essenceThumbnailFrame = essenceThumbnailFrameList[i],
                        essenceImage = essenceImageList[i]
                    });
                }
                
                // An empty sheet only shows an alert; the controls below are still enabled, so the
                // user can search and filter an empty list.
                if(myEssenceList.Count <= 0)
                {
                    MyHelperClass.alertDialogShow("Whoops!", "There is no data found.\n\nThe website might be undergoing maintenance.\n\nPlease try again in few hours.\nThank you!\n\n", Activity);
                }

                // Sorts and shows the list before the controls are enabled, so the first user
                // action already works on sorted data.
                updateList();
                etSearch.Enabled = true;
                btnSearch.Enabled = true;
                spSort.Enabled = true;
                spType.Enabled = true;
            }
            catch (Exception) { MyHelperClass.msgBoxLong("Error Getting Craft Essence Data"); }
        }

        /// <summary>
        /// Adds an entry with every field empty. checkSort removes any entry whose name is empty,
        /// and MyList_ItemClick ignores a tap on one.
        /// </summary>
        private void addBlankItem()
        {
            myEssenceList.Add(new EssenceListClass
            {
                essenceID = "",
                essenceName = "",
                essenceMaxATK = "",
                essenceMaxHP = "",
                essenceSkill = "",
                essenceRarity = "",
                essenceCost = "",
                essenceThumbnailImage = "",
                essenceThumbnailFrame = "",
                essenceImage = ""
            });
        }

        /// <summary>
        /// Every refresh goes through here: it sorts myEssenceList in place, then either builds the
        /// adapter on the first call or tells the existing adapter that the data changed.
        /// </summary>
        private void updateList()
        {
            checkSort();

            // The adapter is built once; later calls must use NotifyDataSetChanged because the
            // ListView keeps showing the same list instance.
            if (myList.Adapter == null)
            {
                myAdapter = new EssenceListListViewAdapter(Activity, myEssenceList);
                // myList: the listview in the xml
                myList.Adapter = myAdapter;
            }
            else
            {
                // add items to the myList adapter which will update the listview
                myAdapter.NotifyDataSetChanged();
            }
        }

        private bool isCEFavorite(string CEID)
        {
            // Favorites are kept as one string of "id<ID>;" entries under the key "list", for
            // example "id12;id40;". The whole entry is matched, so ID 1 does not match "id12;".
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("CEFavorite", FileCreationMode.Private);
            // An absent "list" key reads as an empty string, so no ID counts as a favorite until
            // one is saved.
            string tempString = prefs.GetString("list", "");

            if (tempString.Contains("id" + CEID + ";"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Appends "id&lt;ID&gt;;" to the stored string without checking for an existing entry; the
        /// item dialog offers this only when isCEFavorite returned false.
        /// </summary>
        private void setCEFavorite(string CEID)
        {
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("CEFavorite", FileCreationMode.Private);
            var prefEditor = prefs.Edit();
            string tempString = prefs.GetString("list", "");

            prefEditor.PutString("list", tempString + "id" + CEID + ";");
            // Commit writes the change at once, so the next isCEFavorite call, for example in
            // fillEssenceList, already sees it.
            prefEditor.Commit();
        }

        private void removeCEFavorite(string CEID)
        {
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("CEFavorite", FileCreationMode.Private);
            var prefEditor = prefs.Edit();
            string tempString = prefs.GetString("list", "");

            // Replace drops every occurrence of the entry, so an ID that was appended twice is
            // cleared in one call, and the other entries keep their order.
            string tempString2 = tempString.Replace("id" + CEID + ";", "");

            prefEditor.PutString("list", tempString2);
            prefEditor.Commit();
        }

        /// <summary>
        /// Calls MyHelperClass.interstitialAdIncrementCtr with 2, then searches by the lowercased
        /// text in the box.
        /// </summary>
        private void BtnSearch_Click(object sender, EventArgs e)
        {

            MyHelperClass.interstitialAdIncrementCtr(Activity.FragmentManager, 2);

            searchCraftEssenceName(etSearch.Text.ToLower());

        }

        /// <summary>
        /// Searches all rows by name, whatever the type spinner shows, so a search while
        /// "Favorites" is selected can list essences that are not favorites.
        /// </summary>
        private void searchCraftEssenceName(string name)
        {
            if (myEssenceList != null)
            {
                myEssenceList.Clear();

            }

            for (int i = 0; i < essenceIDList.Count; i++)
            {
                // Case-insensitive substring match; an empty search string matches every row,
                // which restores the full list.
                if (essenceNameList[i].ToLower().Contains(name.ToLower()))
                {

                    myEssenceList.Add(new EssenceListClass
                    {
                        essenceID = essenceIDList[i],
                        essenceName = essenceNameList[i],
                        essenceMaxATK = MyHelperClass.giveAdditionalZero(essenceMaxATKList[i].Replace(",", ""), 5), // 5 refers to the size of the string to be output
                        essenceMaxHP = MyHelperClass.giveAdditionalZero(essenceMaxHPList[i].Replace(",", ""), 5),
                        essenceSkill = essenceSkillList[i],
                        essenceRarity = essenceRarityList[i],
                        essenceCost = essenceCostList[i],
                        essenceThumbnailImage = essenceThumbnailImageList[i],
                        essenceThumbnailFrame = essenceThumbnailFrameList[i],
                        essenceImage = essenceImageList[i]
                    });
                }
            }
            updateList();
        }

        /// <summary>
        /// Rebuilds myEssenceList from the parallel lists, taking every row when isFavorite is
        /// false and only the rows whose ID is stored as a favorite when it is true, then sorts and
        /// refreshes through updateList.
        /// </summary>
        private void fillEssenceList(string typeName, bool isFavorite)
        {
            if (myEssenceList != null)
            {
                myEssenceList.Clear();

            }

            for (int i = 0; i < essenceIDList.Count; i++)
            {
                if (!isFavorite)
                {

                    myEssenceList.Add(new EssenceListClass
                    {
                        essenceID = essenceIDList[i],
                        essenceName = essenceNameList[i],
                        essenceMaxATK = MyHelperClass.giveAdditionalZero(essenceMaxATKList[i].Replace(",", ""), 5), // 5 refers to the size of the string to be output
                        essenceMaxHP = MyHelperClass.giveAdditionalZero(essenceMaxHPList[i].Replace(",", ""), 5),
                        essenceSkill = essenceSkillList[i],
                        essenceRarity = essenceRarityList[i],
                        essenceCost = essenceCostList[i],
                        essenceThumbnailImage = essenceThumbnailImageList[i],
                        essenceThumbnailFrame = essenceThumbnailFrameList[i],
                        essenceImage = essenceImageList[i]
                    });
                }
                else
                {
                    // Reads SharedPreferences once for each row while this loop runs.
                    if (isCEFavorite(essenceIDList[i]))
                    {
                        myEssenceList.Add(new EssenceListClass
                        {
                            essenceID = essenceIDList[i],
                            essenceName = essenceNameList[i],
                            essenceMaxATK = MyHelperClass.giveAdditionalZero(essenceMaxATKList[i].Replace(",", ""), 5), // 5 refers to the size of the string to be output
                            essenceMaxHP = MyHelperClass.giveAdditionalZero(essenceMaxHPList[i].Replace(",", ""), 5),
                            essenceSkill = essenceSkillList[i],
                            essenceRarity = essenceRarityList[i],
                            essenceCost = essenceCostList[i],
                            essenceThumbnailImage = essenceThumbnailImageList[i],
                            essenceThumbnailFrame = essenceThumbnailFrameList[i],
                            essenceImage = essenceImageList[i]
                        });
                    }
                }
            }
            updateList();
        }

        /// <summary>
        /// Sorts myEssenceList in place by the sort spinner's current item after dropping entries
        /// with empty names; updateList calls it before every refresh.
        /// </summary>
        private void checkSort()
        {
            // removes the entries where the CE name is blank
            for (int i = 0; i < myEssenceList.Count; i++)
            {
                if (myEssenceList[i].essenceName == "")
                {
                    myEssenceList.RemoveAt(i);
                    // Steps the index back after a removal so the element that shifted into slot i
                    // is checked too; with names ["", "", "A"] both blanks go and "A" stays.
                    i--;
                }
            }

            // Indexes sortList by the spinner's position, so it relies on getSortData having run
            // in OnCreateView.
            string tempSort = sortList[spSort.SelectedItemPosition];

            switch (tempSort)
            {
                case "ID":
                    {
                        myEssenceList.Sort(delegate (EssenceListClass a, EssenceListClass b)
                        {
                            // Compares the IDs as strings after giveAdditionalZero with width 8,
                            // so their order depends on that helper making both strings the same
                            // width.
                            return MyHelperClass.giveAdditionalZero(a.essenceID, 8).CompareTo(MyHelperClass.giveAdditionalZero(b.essenceID, 8));
                        });
                        break;
                    }

                case "Name":
                    {
                        myEssenceList.Sort(delegate (EssenceListClass a, EssenceListClass b)
                        {
                            // Ascending order by name using string.CompareTo, which compares by
                            // the current culture.
                            return a.essenceName.CompareTo(b.essenceName);
                        });
                        break;
                    }

                case "Rarity":
                    {
                        myEssenceList.Sort(delegate (EssenceListClass a, EssenceListClass b)
                        {
                            // The operands are swapped, giving descending order, so the highest
                            // rarity appears first.
                            return b.essenceRarity.CompareTo(a.essenceRarity);
                        });
                        break;
                    }

                case "Max HP":
                    {
                        myEssenceList.Sort(delegate (EssenceListClass a, EssenceListClass b)
                        {
                            // Descending order by the stored Max HP strings, which went through
                            // giveAdditionalZero with width 5 when the rows were built.
                            return b.essenceMaxHP.CompareTo(a.essenceMaxHP);
                        });
                        break;
                    }

                case "Max ATK":
                    {
                        myEssenceList.Sort(delegate (EssenceListClass a, EssenceListClass b)
                        {
                            // Descending order by the stored Max ATK strings, built the same way
                            // as Max HP.
                            return b.essenceMaxATK.CompareTo(a.essenceMaxATK);
                        });
                        break;
                    }

                // "Type" in sortList has no case here, so picking it leaves the order unchanged:
                // sheet order after a refill, or the previous sort when only the sort spinner
                // changed.
                default:
                    {
                        break;
                    }
            }

        }

        /// <summary>
        /// Turns a name into a link path part: spaces become dashes and brackets, parentheses and
        /// apostrophes are dropped, so "Moon's Light [A]" becomes "Moons-Light-A".
        /// </summary>
        private string convertToGamePressName(string src)
        {
            string trimSpaceDash = src.Replace(" ", "-").Replace("[", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("'", "");
            return trimSpaceDash;
        }

        /// <summary>
        /// Shows a dialog with the tapped essence's image, cost, stats and skill, a favorite toggle
        /// and a "More Info" button that offers three external links.
        /// </summary>
        private void MyList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {

            // Entries with an empty name are skipped before MyHelperClass.interstitialAdIncrement
            // is called.
            if (myEssenceList[e.Position].essenceName == "")
                return;

            MyHelperClass.interstitialAdIncrement(Activity.FragmentManager);

            try
            {
                // The three links are built before any dialog opens so the button delegates below
                // can use them; spaces become underscores in the first link.
                string essenceWikiaURL = "http://fategrandorder.wikia.com/wiki/" + myEssenceList[e.Position].essenceName.Replace(" ", "_");
                string essenceGamePressURL = "https://grandorder.gamepress.gg/craft-essences/" + convertToGamePressName(myEssenceList[e.Position].essenceName);
                string essenceCirnopediaURL = "http://fate-go.cirnopedia.org/craft_essence_profile.php?essence=" + myEssenceList[e.Position].essenceID;
                bool isCEFav = isCEFavorite(myEssenceList[e.Position].essenceID);
                // The stored stats are passed through MyHelperClass.removeZeroInFront for display.
                string essenceDetails = "Cost \t\t\t: " + myEssenceList[e.Position].essenceCost + "\n" +
                    "Max ATK\t: " + MyHelperClass.removeZeroInFront(myEssenceList[e.Position].essenceMaxATK) + "\n" +
                    "Max HP\t\t: " + MyHelperClass.removeZeroInFront(myEssenceList[e.Position].essenceMaxHP) + "\n\n" +
                    "Skill: \n\n" + myEssenceList[e.Position].essenceSkill;

                LayoutInflater dialog = LayoutInflater.From(Activity);
                View InflateView = dialog.Inflate(Resource.Layout.ShowSkillPopoutWindow, null);
                Android.App.AlertDialog.Builder alertDialog = new Android.App.AlertDialog.Builder(Activity);
                alertDialog.SetView(InflateView);

                TextView tvTitle = InflateView.FindViewById<TextView>(Resource.Id.tvTitleSkill);
                TextView tvSkillContent = InflateView.FindViewById<TextView>(Resource.Id.tvContentSkill);
                ImageView ivSkillIcon = InflateView.FindViewById<ImageView>(Resource.Id.ivIconSkill);

                // The title puts the rarity in parentheses after the name.
                tvTitle.Text = myEssenceList[e.Position].essenceName + " (" + myEssenceList[e.Position].essenceRarity + ")";
                tvSkillContent.Text = essenceDetails;

                // Picasso loads the full image into the dialog's icon view asynchronously, so the
                // dialog can open before the image appears.
                Picasso.With(Android.App.Application.Context).Load(myEssenceList[e.Position].essenceImage).Into(ivSkillIcon);

                // The favorite state is read once when the dialog is built, and the neutral button
                // acts on that value when pressed.
                string tempButtonString = isCEFav ? "Un-Favorite" : "Favorite";

                alertDialog.SetNeutralButton(tempButtonString, delegate
               {
                   alertDialog.Dispose();

                   if (isCEFav)
                   {
                       // is favorite, remove
                       removeCEFavorite(myEssenceList[e.Position].essenceID);
                       MyHelperClass.msgBoxShort(myEssenceList[e.Position].essenceName + " removed from favorites");

                        // if the current list is to just show favorites
                        // and once it the essence is removed
                        // the list will refresh

                       string favTest = typeList[spType.SelectedItemPosition];

                       // When only favorites are shown, the list is rebuilt so the essence just
                       // removed disappears from it.
                       if (favTest == "Favorites")
                       {
                           spChange();
                       }
                   }
                   else
                   {
                       // not favorite. add
                       setCEFavorite(myEssenceList[e.Position].essenceID);
                       MyHelperClass.msgBoxShort(myEssenceList[e.Position].essenceName + " added to favorites");
                   }
               });

                // Opens a second dialog where each button calls
                // MyHelperClass.interstitialAdIncrement, awaits
                // MyHelperClass.waitInterstititalAdsFinished and then opens its link with an
                // ActionView intent.
                alertDialog.SetPositiveButton("More Info", delegate
                {
                    alertDialog.Dispose();

                    try
                    {
                        Android.App.AlertDialog.Builder alertDialogOther = new Android.App.AlertDialog.Builder(Activity);
                        alertDialogOther.SetCancelable(true);
                        alertDialogOther.SetTitle("Craft Essence Info");
                        alertDialogOther.SetMessage("Pick one of the source");

                        alertDialogOther.SetNeutralButton("Wikia", async delegate
                        {
                            alertDialogOther.Dispose();
                            // increment the interstitial ad count, and wait for its completion
                            MyHelperClass.interstitialAdIncrement(FragmentManager);
                            await MyHelperClass.waitInterstititalAdsFinished(FragmentManager);

                            var uri = Android.Net.Uri.Parse(essenceWikiaURL);
                            var intent = new Intent(Intent.ActionView, uri);
                            // The link is opened only after the await above completes.
                            StartActivity(intent);
                        });

                        alertDialogOther.SetNegativeButton("GamePress", async delegate
                        {
                            alertDialogOther.Dispose();
                            // increment the interstitial ad count, and wait for its completion
                            MyHelperClass.interstitialAdIncrement(FragmentManager);
                            await MyHelperClass.waitInterstititalAdsFinished(FragmentManager);

                            var uri = Android.Net.Uri.Parse(essenceGamePressURL);
                            var intent = new Intent(Intent.ActionView, uri);
                            StartActivity(intent);
                        });

                        alertDialogOther.SetPositiveButton("Cirnopedia", async delegate
                        {
                            alertDialogOther.Dispose();
                            // increment the interstitial ad count, and wait for its completion
                            MyHelperClass.interstitialAdIncrement(FragmentManager);
                            await MyHelperClass.waitInterstititalAdsFinished(FragmentManager);

                            var uri = Android.Net.Uri.Parse(essenceCirnopediaURL);
                            var intent = new Intent(Intent.ActionView, uri);
                            StartActivity(intent);
                        });

                        alertDialogOther.Show();
                    }
                    catch (Exception) { }
                });

                alertDialog.Show();
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Set to 1 after the first ItemSelected call, so that call skips the
        /// interstitialAdIncrement call and every later call makes it.
        /// </summary>
        private int spTypeOnlyOnce = 0;

        /// <summary>
        /// Each selection rebuilds the list through spChange; if it fires before the download
        /// completes, the parallel lists are still empty and the list stays empty.
        /// </summary>
        private void SpType_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (spTypeOnlyOnce == 1)
            {
                MyHelperClass.interstitialAdIncrement(Activity.FragmentManager);
            }
            spTypeOnlyOnce = 1;

            spChange();
        }

        /// <summary>
        /// A sort change only re-sorts and refreshes the rows already shown, so a search or
        /// favorites filter stays in effect.
        /// </summary>
        private void SpSort_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            updateList();
        }

        /// <summary>
        /// Maps the type spinner's item to fillEssenceList arguments: "All" and "Favorites" both
        /// pass an empty type name, and only "Favorites" sets the favorites flag.
        /// </summary>
        private void spChange()
        {
            bool isFavoriteSelected;
            string temp = typeList[spType.SelectedItemPosition];

            if (temp == "All")
            {
                temp = "";
                isFavoriteSelected = false;
            }
            else if (temp == "Favorites")
            {
                temp = "";
                isFavoriteSelected = true;
            }
            else
            {
                isFavoriteSelected = false;
            }

            fillEssenceList(temp, isFavoriteSelected);

        }

        /// <summary>
        /// Builds the type spinner's items and also stores them in typeList; spChange and the
        /// favorite button depend on the exact strings "All" and "Favorites".
        /// </summary>
        private List<string> getTypeData()
        {
            typeList = new List<string>();

            typeList.Add("All");
            typeList.Add("Favorites");

            return typeList;
        }

        /// <summary>
        /// Builds the sort spinner's items and stores them in sortList; checkSort matches these
        /// exact strings, and "Type" has no matching case there.
        /// </summary>
        private List<string> getSortData()
        {
            sortList = new List<string>();

            sortList.Add("ID");
            sortList.Add("Name");
            sortList.Add("Type");
            sortList.Add("Rarity");
            sortList.Add("Max HP");
            sortList.Add("Max ATK");

            return sortList;
        }

    }

}
