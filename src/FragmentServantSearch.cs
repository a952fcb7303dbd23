/*
 * Downloads a sheet of servant records as JSON, keeps each column in its own list, and shows the
 * rows in a ListView that can be filtered, searched and sorted, with a detail dialog for each row.
 * OnCreateView wires the controls with every input disabled and starts the download. The
 * completion handler fills the column lists, builds myServantList, and on its first success fills
 * the class spinner and enables the inputs. The class spinner, the search button and the sort
 * spinner all rebuild or reorder that same myServantList in place and end in updateList, which
 * sorts it and refreshes the adapter. Favourites are kept in shared preferences as one delimited
 * string that is read again on each check.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android;
using Android.Graphics;
using Android.Media;
using System.Net.Http;
using System.Collections.Generic;
using System.Net;
using HtmlAgilityPack;
using Square.Picasso;
using Newtonsoft.Json;

namespace FGO_Helper
{
    public class FragmentServantSearch : Fragment
    {
        /// <summary>
        /// Shown only while the download is in flight; the completion handler hides it before
        /// parsing, so it also disappears when parsing fails.
        /// </summary>
        ProgressBar pbLoading;

        Spinner spClass;
        Spinner spSort;
        EditText etSearch;
        Button btnSearch;

        /// <summary>
        /// Stays visible until a download completes, whether that download succeeds or fails; when
        /// the device is offline it is never hidden.
        /// </summary>
        TextView tvNoteLoading;

        /// <summary>
        /// Labels for spClass, built by getClassData. spClass.SelectedItemPosition indexes this
        /// list directly, so it must stay the same list the spinner adapter was built from.
        /// </summary>
        List<string> classList;
        /// <summary>
        /// Labels for spSort, filled by getSortData in OnCreateView. checkSort compares the
        /// selected label against these exact strings, so each text here has to match a case there
        /// for that sort to run.
        /// </summary>
        List<string> sortList;

        //from Servant_sheet
        List<string> servantIDList;
        /// <summary>
        /// These column lists, starting with servantIDList, are parallel: index i in each one holds
        /// the same sheet row. Every Add in the download handler must therefore happen together for
        /// a row, or later lookups by ctr would mix fields from different servants.
        /// </summary>
        List<string> servantNameJPList;
        List<string> servantNameUSList;

        List<string> servantRarityList;
        List<string> servantCostList;
        List<string> servantMaxHPList;
        List<string> servantMaxATKList;

        /// <summary>
        /// The two image columns hold addresses that Picasso loads into the detail dialog's
        /// previews; the thumbnail is only handed on to ServantListClass.
        /// </summary>
        List<string> servantImage1List;
        List<string> servantImage2List;
        List<string> servantThumbnailList;

        List<string> servantClassList;
        List<string> servantNPGainList;

        List<string> servantStarWeightList;
        List<string> servantStarRateList;
        List<string> servantDeathRateList;

        List<string> servantAttributeList;
        List<string> servantTraitList;

        /// <summary>
        /// Each deck cell is split on ';' in MyList_ItemClick and must give at least five parts,
        /// one for each card image view.
        /// </summary>
        List<string> servantDeckList;
        List<string> servantQuickHitList;
        List<string> servantArtHitList;
        List<string> servantBusterHitList;
        List<string> servantExtraHitList;
        List<string> servantNPHitList;

        /// <summary>
        /// Each skill cell holds a "name;description;target" text formatted by addSkillInfo; an
        /// empty cell means that skill slot is unused.
        /// </summary>
        List<string> servantSkill1List;
        List<string> servantSkill2List;
        List<string> servantSkill3List;
        List<string> servantSkill4List;
        List<string> servantSkill5List;
        List<string> servantSkill6List;
        List<string> servantSkill7List;
        List<string> servantSkill8List;
        List<string> servantSkill9List;
        List<string> servantSkillNPList;

        ListView myList;
        /// <summary>
        /// The one list object the adapter wraps. Every filter clears and refills it in place
        /// rather than replacing it, which is why NotifyDataSetChanged in updateList is enough to
        /// show a change.
        /// </summary>
        List<ServantListClass> myServantList;
        ServantListListViewAdapter myAdapter;

        /// <summary>
        /// Becomes true after the first successful parse, so the class spinner adapter is built and
        /// the inputs are enabled only once per fragment instance.
        /// </summary>
        bool getClassOnce;

        System.Uri mUrl;

        WebClient clientServant;

        /// <summary>
        /// Starts at 0 and becomes 1 after the first ItemSelected on spClass. Only later selections
        /// call interstitialAdIncrement, so the first selection event does not count toward the ad.
        /// </summary>
        int spClassOnlyOnce;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.FragmentServantSearch, container, false);

            pbLoading = view.FindViewById<ProgressBar>(Resource.Id.pbLoading);
            // The bar starts hidden and is shown only once loadServantListOnline actually starts a
            // request.
            MyHelperClass.hideProgressBar(pbLoading);
            tvNoteLoading = view.FindViewById<TextView>(Resource.Id.tvNoteLoading);

            etSearch = view.FindViewById<EditText>(Resource.Id.etSearch);
            // The inputs start disabled because the filters and the search read the column lists
            // and classList, which hold data only after the download handler has run.
            etSearch.Enabled = false;

            btnSearch = view.FindViewById<Button>(Resource.Id.btnSearch);
            btnSearch.Click += BtnSearch_Click;
            btnSearch.Enabled = false;

            spClass = view.FindViewById<Spinner>(Resource.Id.spClass);
            spClass.ItemSelected += SpClass_ItemSelected;
            spClass.Enabled = false;

            spSort = view.FindViewById<Spinner>(Resource.Id.spSort);
            // Setting this adapter also fills sortList, which checkSort indexes on every
            // updateList call, so it has to run before any list refresh.
            spSort.Adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, getSortData());
            spSort.ItemSelected += SpSort_ItemSelected;
            spSort.Enabled = false;

            myList = view.FindViewById<ListView>(Resource.Id.servantList);
            myList.ItemClick += MyList_ItemClick;
            // Created before the download starts, so the completion handler can clear it and add
            // rows to it.
            myServantList = new List<ServantListClass>();

            loadServantListOnline();
            return view;

        }

        /// <summary>
        /// Recreates every column list empty and, only when online, shows the progress bar and
        /// starts an asynchronous download whose result arrives in
        /// ClientServant_DownloadDataCompleted. When offline nothing is requested, and the inputs
        /// stay disabled with the loading note still showing.
        /// </summary>
        void loadServantListOnline()
        {
            //declare in from Servant_sheet
            servantIDList = new List<string>();
            servantNameJPList = new List<string>();
            servantNameUSList = new List<string>();

            servantRarityList = new List<string>();
            servantCostList = new List<string>();
            servantMaxHPList = new List<string>();
            servantMaxATKList = new List<string>();

            servantImage1List = new List<string>();
            servantImage2List = new List<string>();
            servantThumbnailList = new List<string>();

            servantClassList = new List<string>();
            servantNPGainList = new List<string>();

            servantStarWeightList = new List<string>();
            servantStarRateList = new List<string>();
            servantDeathRateList = new List<string>();

            servantAttributeList = new List<string>();
            servantTraitList = new List<string>();

            servantDeckList = new List<string>();
            servantQuickHitList = new List<string>();
            servantArtHitList = new List<string>();
            servantBusterHitList = new List<string>();
            servantExtraHitList = new List<string>();
            servantNPHitList = new List<string>();

            servantSkill1List = new List<string>();
            servantSkill2List = new List<string>();
            servantSkill3List = new List<string>();
            servantSkill4List = new List<string>();
            servantSkill5List = new List<string>();
            servantSkill6List = new List<string>();
            servantSkill7List = new List<string>();
            servantSkill8List = new List<string>();
            servantSkill9List = new List<string>();
            servantSkillNPList = new List<string>();

            if (MyHelperClass.isOnline() == true)
            {
                MyHelperClass.showProgressBar(pbLoading);

                clientServant = new WebClient();
                // The request names the sheet "Servant" as a query parameter on
                // MyHelperClass.scriptHost. The handler expects a JSON body that matches
                // sheetToJSONClass, with a rows array.
                mUrl = new System.Uri(MyHelperClass.scriptHost + @"/macros/s/YOUR_SCRIPT_ID/exec?sheetID=YOUR_SHEET_ID&sheetName=Servant");
                clientServant.DownloadDataAsync(mUrl);
                clientServant.DownloadDataCompleted += ClientServant_DownloadDataCompleted;
            }

        }

        /// <summary>
        /// Runs when the download finishes. It parses the JSON rows into the column lists, builds
        /// the displayed list, and on the first success fills the class spinner and enables the
        /// controls. Any failure, including a failed download where reading e.Result throws, ends
        /// in the catch, which says so; the controls stay disabled.
        /// </summary>
        void ClientServant_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // Done before the try block, so the progress bar and the loading note go away on
            // failure as well as on success.
            MyHelperClass.hideProgressBar(pbLoading);
            tvNoteLoading.Visibility = ViewStates.Gone;
            if(myServantList != null)
            {
                myServantList.Clear();
            }
            
            try
            {
                // e.Result holds the raw bytes; they are decoded as UTF-8 before Newtonsoft parses
                // them into sheetToJSONClass.
                string downloadedString = System.Text.Encoding.UTF8.GetString(e.Result);

                var sheetData = JsonConvert.DeserializeObject<sheetToJSONClass>(downloadedString);

                foreach(var x in sheetData.rows)
                {
                    //to prevent deleted rows got read
                    if(x.servant_id != ""){
                        servantIDList.Add(x.servant_id);
                        servantNameJPList.Add(x.servant_name_jp);
                        servantNameUSList.Add(x.servant_name_us);

                        servantRarityList.Add(x.servant_rarity);
                        servantCostList.Add(x.servant_cost);
                        servantMaxHPList.Add(x.servant_maxHP);
                        servantMaxATKList.Add(x.servant_maxATK);

                        servantImage1List.Add(x.servant_image_1st);
                        servantImage2List.Add(x.servant_image_4th);
                        servantThumbnailList.Add(x.servant_thumbnail);

                        servantClassList.Add(x.servant_class);
                        servantNPGainList.Add(x.servant_NP_gain);

                        servantStarWeightList.Add(x.servant_star_weight);
                        servantStarRateList.Add(x.servant_star_rate);
                        servantDeathRateList.Add(x.servant_death_rate);

                        servantAttributeList.Add(x.servant_attribute);
                        servantTraitList.Add(x.servant_traits);

                        servantDeckList.Add(x.servant_deck);
                        servantQuickHitList.Add(x.servant_quick_hit);
                        servantArtHitList.Add(x.servant_art_hit);
                        servantBusterHitList.Add(x.servant_buster_hit);
                        servantExtraHitList.Add(x.servant_extra_hit);
                        servantNPHitList.Add(x.servant_np_hit);

                        servantSkill1List.Add(x.servant_skill_1);
                        servantSkill2List.Add(x.servant_skill_2);
                        servantSkill3List.Add(x.servant_skill_3);
                        servantSkill4List.Add(x.servant_skill_4);
                        servantSkill5List.Add(x.servant_skill_5);
                        servantSkill6List.Add(x.servant_skill_6);
                        servantSkill7List.Add(x.servant_skill_7);
                        servantSkill8List.Add(x.servant_skill_8);
                        servantSkill9List.Add(x.servant_skill_9);
                        servantSkillNPList.Add(x.servant_skill_np);

                    }

                    
                }

                // Builds one ServantListClass for each kept row by reading index ctr from every
                // column list. Here Max HP and Max ATK are copied exactly as downloaded, unlike in
                // fillServantList and searchServantName, which strip commas and convert them
                // first.
                for (int ctr = 0; ctr < servantIDList.Count; ctr++)
                {
                    myServantList.Add(new ServantListClass
                    {
                        servantId = servantIDList[ctr],
                        servantNameUS = servantNameUSList[ctr],
                        servantNameJP = servantNameJPList[ctr],

                        servantRarity = servantRarityList[ctr],
                        servantCost = servantCostList[ctr],
                        servantMaxHP = servantMaxHPList[ctr],
                        servantMaxATK = servantMaxATKList[ctr],

                        servantImage1 = servantImage1List[ctr],
                        servantImage2 = servantImage2List[ctr],
                        servantThumbnail = servantThumbnailList[ctr],

                        servantClass = servantClassList[ctr],
                        servantNPGain = servantNPGainList[ctr],

                        servantStarWeight = servantStarWeightList[ctr],
                        servantStarRate = servantStarRateList[ctr],
                        servantDeathRate = servantDeathRateList[ctr],

                        servantAttribute = servantAttributeList[ctr],
                        servantTraits = servantTraitList[ctr],

                        servantDeck = servantDeckList[ctr],
                        servantQuickHit = servantQuickHitList[ctr],
                        servantArtHit = servantArtHitList[ctr],
                        servantBusterHit = servantBusterHitList[ctr],
                        servantExtraHit = servantExtraHitList[ctr],
                        servantNPHit = servantNPHitList[ctr],

                        servantSkill1 = servantSkill1List[ctr],
                        servantSkill2 = servantSkill2List[ctr],
                        servantSkill3 = servantSkill3List[ctr],
                        servantSkill4 = servantSkill4List[ctr],
                        servantSkill5 = servantSkill5List[ctr],
                        servantSkill6 = servantSkill6List[ctr],
                        servantSkill7 = servantSkill7List[ctr],
                        servantSkill8 = servantSkill8List[ctr],
                        servantSkill9 = servantSkill9List[ctr],
                        servantSkillNP = servantSkillNPList[ctr],

                    });
                }

                //when there is no data (most likely the host is under maintenance)
                if(myServantList.Count <= 0)
                {
                    // Reached when the sheet is empty or every row had an empty ID. updateList
                    // still runs after this, so the list simply shows empty.
                    MyHelperClass.alertDialogShow("Whoops!", "There is no data found.\n\nThe website might be undergoing maintenance.\n\nPlease try again in few hours.\nThank you!\n\n", Activity);
                }
                

                // Sorts the freshly built rows by the current spSort position and attaches or
                // refreshes the adapter.
                updateList();
                if(getClassOnce == false)
                {
                    // getClassData reads servantClassList, so it has to run after the rows have
                    // been parsed; it also replaces classList.
                    spClass.Adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, getClassData());
                    spClass.SetSelection(0);
                    // The inputs are enabled only here, so a failed first download leaves them
                    // disabled until a fresh view loads again.
                    spClass.Enabled = true;
                    spSort.Enabled = true;
                    etSearch.Enabled = true;
                    btnSearch.Enabled = true;
                    getClassOnce = true;
                }

            }
            catch(System.Exception)
            {
                MyHelperClass.msgBoxLong("Error Getting Servant Data");
            }
            
        }

        /// <summary>
        /// Appends a row with every field empty. checkSort removes any row whose US name is empty,
        /// and MyList_ItemClick ignores a click on one, so such a row never survives a refresh.
        /// </summary>
        void addBlankItem()
        {
            myServantList.Add(new ServantListClass
            {
                servantId = "",
                servantNameUS = "",
                servantNameJP = "",
                servantRarity = "",
                servantCost = "",
                servantMaxHP = "",
                servantMaxATK = "",
                servantImage1 = "",
                servantImage2 = "",
                servantThumbnail = "",
                servantClass = "",
                servantNPGain = "",
                servantStarWeight = "",
                servantStarRate = "",
                servantDeathRate = "",
                servantAttribute = "",
                servantTraits = "",
                servantDeck = "",
                servantQuickHit = "",
                servantArtHit = "",
                servantBusterHit = "",
                servantExtraHit = "",
                servantNPHit = "",
                servantSkill1 = "",
                servantSkill2 = "",
                servantSkill3 = "",
                servantSkill4 = "",
                servantSkill5 = "",
                servantSkill6 = "",
                servantSkill7 = "",
                servantSkill8 = "",
                servantSkill9 = "",
                servantSkillNP = "",

            });
        }

        /// <summary>
        /// Sorts myServantList, then attaches a new adapter on the first call and only notifies it
        /// on later calls. The notify is enough because the adapter wraps the same list object that
        /// every filter mutates.
        /// </summary>
        void updateList()
        {
            checkSort();
            if (myList.Adapter == null)
            {
                myAdapter = new ServantListListViewAdapter(Activity, myServantList);
                myList.Adapter = myAdapter;
            }
            else
            {
                myAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Favourites are stored in the "ServantFavorite" preferences under "list" as one string of
        /// "id&lt;servantID&gt;;" entries. For example, favouriting IDs 5 and 12 gives "id5;id12;".
        /// The check is a substring test on the whole entry, "id" + ID + ";", so 1 does not match
        /// "id12;".
        /// </summary>
        bool isServantFavorite(string servantID)
        {
            ISharedPreferences settings = Android.App.Application.Context.GetSharedPreferences("ServantFavorite", FileCreationMode.Private);
            string favoriteList = settings.GetString("list", "");
            if (favoriteList.Contains("id" + servantID + ";"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Appends "id" + ID + ";" to the stored string without first checking for an existing
        /// entry; for example, an empty list plus ID 5 gives "id5;". Commit writes synchronously
        /// before returning, so the next isServantFavorite call sees the change.
        /// </summary>
        void setServantFavorite(string servantID)
        {
            ISharedPreferences settings = Android.App.Application.Context.GetSharedPreferences("ServantFavorite", FileCreationMode.Private);
            ISharedPreferencesEditor editor = settings.Edit();
            string favoriteList = settings.GetString("list", "");
            string newList = favoriteList + "id" + servantID + ";";

            editor.PutString("list", newList);
            editor.Commit();
        }

        /// <summary>
        /// Replace removes every occurrence of the entry, so a doubled "id5;id5;" becomes empty in
        /// one call. Other entries such as "id15;" stay, because the match needs "id" right before
        /// the ID and ";" right after it.
        /// </summary>
        void removeServantFavorite(string servantID)
        {
            ISharedPreferences settings = Android.App.Application.Context.GetSharedPreferences("ServantFavorite", FileCreationMode.Private);
            ISharedPreferencesEditor editor = settings.Edit();
            string favoriteList = settings.GetString("list", "");
            string newList = favoriteList.Replace("id" + servantID + ";", "");

            editor.PutString("list", newList);
            editor.Commit();
        }

        void BtnSearch_Click(object sender, System.EventArgs e)
        {
            // Counts the search toward the interstitial ad through MyHelperClass before the list
            // is rebuilt.
            MyHelperClass.interstitialAdIncrementCtr(Activity.FragmentManager, 2);
            searchServantName(etSearch.Text.ToLower());
        }

        /// <summary>
        /// Refills myServantList with every row whose US name contains the text, ignoring case. The
        /// class spinner is not consulted, so a search spans all classes. Empty text keeps every
        /// row, because Contains with an empty string is true.
        /// </summary>
        void searchServantName(string name)
        {
            if(myServantList != null)
            {
                myServantList.Clear();
            }
            for(int ctr = 0; ctr <servantIDList.Count; ctr++)
            {
                if (servantNameUSList[ctr].ToLower().Contains(name.ToLower()) == true)
                {
                    // Commas are stripped from Max HP and Max ATK before giveAdditionalZero(…, 8);
                    // for example "12,345" is passed on as "12345". checkSort's descending
                    // comparisons and the Int32 parse in MyList_ItemClick both read these
                    // converted values.
                    myServantList.Add(new ServantListClass
                    {
                        servantId = servantIDList[ctr],
                        servantNameUS = servantNameUSList[ctr],
                        servantNameJP = servantNameJPList[ctr],

                        servantRarity = servantRarityList[ctr],
                        servantCost = servantCostList[ctr],
                        servantMaxHP = MyHelperClass.giveAdditionalZero(servantMaxHPList[ctr].Replace(",", ""), 8),

                        servantMaxATK = MyHelperClass.giveAdditionalZero(servantMaxATKList[ctr].Replace(",",""), 8),

                        servantImage1 = servantImage1List[ctr],
                        servantImage2 = servantImage2List[ctr],
                        servantThumbnail = servantThumbnailList[ctr],

                        servantClass = servantClassList[ctr],
                        servantNPGain = servantNPGainList[ctr],

                        servantStarWeight = servantStarWeightList[ctr],
                        servantStarRate = servantStarRateList[ctr],
                        servantDeathRate = servantDeathRateList[ctr],

                        servantAttribute = servantAttributeList[ctr],
                        servantTraits = servantTraitList[ctr],

                        servantDeck = servantDeckList[ctr],
                        servantQuickHit = servantQuickHitList[ctr],
                        servantArtHit = servantArtHitList[ctr],
                        servantBusterHit = servantBusterHitList[ctr],
                        servantExtraHit = servantExtraHitList[ctr],
                        servantNPHit = servantNPHitList[ctr],

                        servantSkill1 = servantSkill1List[ctr],
                        servantSkill2 = servantSkill2List[ctr],
                        servantSkill3 = servantSkill3List[ctr],
                        servantSkill4 = servantSkill4List[ctr],
                        servantSkill5 = servantSkill5List[ctr],
                        servantSkill6 = servantSkill6List[ctr],
                        servantSkill7 = servantSkill7List[ctr],
                        servantSkill8 = servantSkill8List[ctr],
                        servantSkill9 = servantSkill9List[ctr],
                        servantSkillNP = servantSkillNPList[ctr],

                    });
                }

            }
            updateList();
        }

        /// <summary>
        /// Refills myServantList from the column lists. An empty className keeps every class; any
        /// other value keeps only exact matches. With isFavorite true, each kept row must also be
        /// in the stored favourites. spChange maps the spinner labels to these arguments.
        /// </summary>
        void fillServantList(string className, bool isFavorite)
        {
            if (myServantList != null)
            {
                myServantList.Clear();
            }

            for (int ctr = 0; ctr < servantIDList.Count; ctr++)
            {
                if (servantClassList[ctr] == className || className == "")
                {
                    if(isFavorite == false)
                    {
                        myServantList.Add(new ServantListClass
                        {
                            servantId = servantIDList[ctr],
                            servantNameUS = servantNameUSList[ctr],
                            servantNameJP = servantNameJPList[ctr],

                            servantRarity = servantRarityList[ctr],
                            servantCost = servantCostList[ctr],
                            servantMaxHP = MyHelperClass.giveAdditionalZero(servantMaxHPList[ctr].Replace(",", ""), 8),

                            servantMaxATK = MyHelperClass.giveAdditionalZero(servantMaxATKList[ctr].Replace(",",""), 8),

                            servantImage1 = servantImage1List[ctr],
                            servantImage2 = servantImage2List[ctr],
                            servantThumbnail = servantThumbnailList[ctr],

                            servantClass = servantClassList[ctr],
                            servantNPGain = servantNPGainList[ctr],

                            servantStarWeight = servantStarWeightList[ctr],
                            servantStarRate = servantStarRateList[ctr],
                            servantDeathRate = servantDeathRateList[ctr],

                            servantAttribute = servantAttributeList[ctr],
                            servantTraits = servantTraitList[ctr],

                            servantDeck = servantDeckList[ctr],
                            servantQuickHit = servantQuickHitList[ctr],
                            servantArtHit = servantArtHitList[ctr],
                            servantBusterHit = servantBusterHitList[ctr],
                            servantExtraHit = servantExtraHitList[ctr],
                            servantNPHit = servantNPHitList[ctr],

                            servantSkill1 = servantSkill1List[ctr],
                            servantSkill2 = servantSkill2List[ctr],
                            servantSkill3 = servantSkill3List[ctr],
                            servantSkill4 = servantSkill4List[ctr],
                            servantSkill5 = servantSkill5List[ctr],
                            servantSkill6 = servantSkill6List[ctr],
                            servantSkill7 = servantSkill7List[ctr],
                            servantSkill8 = servantSkill8List[ctr],
                            servantSkill9 = servantSkill9List[ctr],
                            servantSkillNP = servantSkillNPList[ctr],

                        });
                    }
                    else
                    {
                        // isServantFavorite reopens the preferences for each row that passes the
                        // class test, so the favourite set is read fresh on every refill.
                        if(isServantFavorite(servantIDList[ctr]) == true)
                        {
                            myServantList.Add(new ServantListClass
                            {
                                servantId = servantIDList[ctr],
                                servantNameUS = servantNameUSList[ctr],
                                servantNameJP = servantNameJPList[ctr],

                                servantRarity = servantRarityList[ctr],
                                servantCost = servantCostList[ctr],
                                servantMaxHP = MyHelperClass.giveAdditionalZero(servantMaxHPList[ctr].Replace(",", ""), 8),

                                servantMaxATK = MyHelperClass.giveAdditionalZero(servantMaxATKList[ctr].Replace(",",""), 8),

                                servantImage1 = servantImage1List[ctr],
                                servantImage2 = servantImage2List[ctr],
                                servantThumbnail = servantThumbnailList[ctr],

                                servantClass = servantClassList[ctr],
                                servantNPGain = servantNPGainList[ctr],

                                servantStarWeight = servantStarWeightList[ctr],
                                servantStarRate = servantStarRateList[ctr],
                                servantDeathRate = servantDeathRateList[ctr],

                                servantAttribute = servantAttributeList[ctr],
                                servantTraits = servantTraitList[ctr],

                                servantDeck = servantDeckList[ctr],
                                servantQuickHit = servantQuickHitList[ctr],
                                servantArtHit = servantArtHitList[ctr],
                                servantBusterHit = servantBusterHitList[ctr],
                                servantExtraHit = servantExtraHitList[ctr],
                                servantNPHit = servantNPHitList[ctr],

                                servantSkill1 = servantSkill1List[ctr],
                                servantSkill2 = servantSkill2List[ctr],
                                servantSkill3 = servantSkill3List[ctr],
                                servantSkill4 = servantSkill4List[ctr],
                                servantSkill5 = servantSkill5List[ctr],
                                servantSkill6 = servantSkill6List[ctr],
                                servantSkill7 = servantSkill7List[ctr],
                                servantSkill8 = servantSkill8List[ctr],
                                servantSkill9 = servantSkill9List[ctr],
                                servantSkillNP = servantSkillNPList[ctr],

                            });
                        }
                    }
                    
                }

            }
            // Ends in updateList, so the filtered rows are sorted by the current spSort choice
            // before they are shown.
            updateList();
        }

        /// <summary>
        /// Drops rows with an empty US name, then sorts by the option at spSort's position. All
        /// keys are compared as strings; IDs are padded first, so they order by value.
        /// </summary>
        void checkSort()
        {
            // Walks by index and steps ctr back after each RemoveAt, so the row that shifts into
            // the freed slot is checked too. For example, empty names at positions 3 and 4 are
            // both removed: after removing 3, ctr returns to 3 and finds the former 4.
            for(int ctr = 0; ctr <myServantList.Count; ctr++)
            {
                if(myServantList[ctr].servantNameUS == "")
                {
                    myServantList.RemoveAt(ctr);
                    ctr--;
                }
            }
            // SelectedItemPosition indexes sortList, which OnCreateView fills before any refresh,
            // so the spinner's adapter and sortList must keep the same order.
            string giveSortType = sortList[spSort.SelectedItemPosition];
            if (giveSortType == "ID")
            {
                // Both IDs go through giveAdditionalZero with width 8 before the comparison, so
                // the order here is ascending on the converted strings.
                myServantList.Sort((a, b) => MyHelperClass.giveAdditionalZero(a.servantId, 8).CompareTo(MyHelperClass.giveAdditionalZero(b.servantId, 8)));
            }
            else if (giveSortType == "Name")
            {
                // An ascending, culture-sensitive string comparison of the US names.
                myServantList.Sort((a, b) => a.servantNameUS.CompareTo(b.servantNameUS));
            }
            else if (giveSortType == "Class")
            {
                // Ascending by class text; rows within one class keep no defined order, because
                // List.Sort is not stable.
                myServantList.Sort((a, b) => a.servantClass.CompareTo(b.servantClass));
            }
            else if (giveSortType == "Rarity")
            {
                // Rarity is ordered by string length alone, longest first: a 5-character value
                // sorts before a 3-character one, and rows of equal length keep no defined order.
                myServantList.Sort((a, b) => b.servantRarity.Length.CompareTo(a.servantRarity.Length));
            }
            else if (giveSortType == "Max ATK")
            {
                // A descending string comparison of the stored text. It follows numeric order only
                // when both values have the same length, which is why the filters pass Max ATK
                // through giveAdditionalZero with width 8 first.
                myServantList.Sort((a, b) => b.servantMaxATK.CompareTo(a.servantMaxATK));
            }
            else if (giveSortType == "Max HP")
            {
                // Same descending string comparison for Max HP, which relies on the same width-8
                // conversion in the filters.
                myServantList.Sort((a, b) => b.servantMaxHP.CompareTo(a.servantMaxHP));
            }
        }

        //Wikia changes
        string convertToWikiaName(string src)
        {
            // Each Replace works on the previous result, left to right, so the name mappings run
            // before the space and bracket rewrites. For example, "Irisviel [Holy Grail]" becomes
            // "Irisviel (Dress of Heaven)" and then "Irisviel_(Dress_of_Heaven)". Matches are
            // substrings, so a key also changes any longer name that contains it.
            string targetName = src
                .Replace("Altria", "Artoria")
                .Replace("Mash", "Mashu")
                .Replace("Yagyuu Tajima-no-Kami Munenori", "Yagyu Munenori")
                .Replace("Altera", "Attila")
                .Replace("Atalante", "Atalanta")
                .Replace("Child Gil", "Young Gil")
                .Replace("Shinjuku Archer", "James Moriarty")
                .Replace("Archer Inferno", "Tomoe Gozen")
                .Replace("Altera the Sun [Ta]", "Attila the San(Ta)")
                .Replace("Leonidas I", "Leonidas")
                .Replace("Hektor", "Hector")
                .Replace("Jaguar Warrior", "Jaguar Man")
                .Replace("Georgios", "Saint George")
                .Replace("Queen Medb", "Medb")
                .Replace("Irisviel [Holy Grail]", "Irisviel (Dress of Heaven)")
                .Replace("Xuanzang Sanzang", "Xuanzang")
                .Replace("Fuyajo Caster", "Scheherazade")
                .Replace("Okeanos Caster", "Circe")
                .Replace("Midrash Caster", "Queen of Sheba")
                .Replace("Sasaki Kojirou", "Sasaki Kojirō")
                .Replace("Hassan of the Cursed Arm", "Cursed Arm Hassan")
                .Replace("Shuten-Douji", "Shuten Douji")
                .Replace("\"First Hassan\"", "\"The Old Man of the Mountain\"")
                .Replace("Shinjuku Assassin", "Yan Qing")
                .Replace("Fuyajo Assassin", "Wu Zetian")
                .Replace("Assassin Paraiso", "Mochizuki Chiyome")
                .Replace("Katou Danzou", "Katō Danzō")
                .Replace("Osakabe-hime", "Osakabehime")
                .Replace("Minamoto-no-Raikou", "Minamoto no Yorimitsu")
                .Replace("Ibaraki-Douji", "Ibaraki Douji")
                .Replace("Hijikata Toshizo", "Hijikata Toshizou")
                .Replace("El Dorado Berserker", "Penthesilea")
                .Replace("Count of Monte Cristo", "Edmond Dantes")
                .Replace("Shinjuku Avenger", "Hessian Lobo")
                .Replace("Meltryllis", "Meltlilith")
                .Replace("Mecha Eli-chan Mk.II", "Mecha Eli-chan MkII")
                .Replace(" ", "_")
                .Replace("[", "(")
                .Replace("]", ")")
            ;

            return targetName;
        }

        //GamePress changes
        string convertToGamePressName(string src)
        {
            // Turns spaces into hyphens and drops brackets, parentheses and apostrophes to form
            // the path segment; for example, "Irisviel [Holy Grail]" becomes
            // "Irisviel-[Holy-Grail]" and then "Irisviel-Holy-Grail".
            string targetName = src
            .Replace(" ", "-")
            .Replace("[", "")
            .Replace("]", "")
            .Replace("(", "")
            .Replace(")", "")
            .Replace("'", "")
            .Replace("Aŋra Mainiiu", "Angra Mainyu")
            ;
            return targetName;
        }

        /// <summary>
        /// Builds and shows the detail dialog for the tapped row. e.Position indexes myServantList,
        /// which lines up with the list rows because the adapter wraps that same list.
        /// </summary>
        void MyList_ItemClick(object sender, ListView.ItemClickEventArgs e)
        {
            if (myServantList[e.Position].servantNameUS == "")
            {
                return;
            }
            // Only rows with a US name count toward the interstitial ad; blank rows have already
            // returned above.
            MyHelperClass.interstitialAdIncrement(Activity.FragmentManager);
            // Any failure while the dialog is built ends in the catch, which shows the error
            // message instead of a dialog. Such failures include an unknown card drawable, a deck
            // with fewer than five parts, or a Max ATK or HP that will not parse.
            try
            {
                LayoutInflater layoutInflater = LayoutInflater.From(Activity);
                View view = layoutInflater.Inflate(Resource.Layout.ServantListDetailView, null);

                AlertDialog.Builder alertDialog = new AlertDialog.Builder(Activity);
                alertDialog.SetView(view);

                TextView tvServantName = view.FindViewById<TextView>(Resource.Id.tvServantName);
                TextView tvServantDetail = view.FindViewById<TextView>(Resource.Id.tvServantDetails);

                TextView tvServantSkill = view.FindViewById<TextView>(Resource.Id.tvServantSkill);

                ImageView ivServantPreview1 = view.FindViewById<ImageView>(Resource.Id.ivServantPreview1);
                ImageView ivServantPreview2 = view.FindViewById<ImageView>(Resource.Id.ivServantPreview2);

                //Deck cards
                ImageView ivB1 = view.FindViewById<ImageView>(Resource.Id.ivB1);
                ImageView ivB2 = view.FindViewById<ImageView>(Resource.Id.ivB2);
                ImageView ivB3 = view.FindViewById<ImageView>(Resource.Id.ivB3);
                ImageView ivB4 = view.FindViewById<ImageView>(Resource.Id.ivB4);
                ImageView ivB5 = view.FindViewById<ImageView>(Resource.Id.ivB5);

                //servant note button
                string servantWikiaURL = "http://fategrandorder.wikia.com/wiki/" + convertToWikiaName(myServantList[e.Position].servantNameUS);
                // The three link addresses are built now from the tapped row and captured by the
                // More Info handlers, so those handlers do not read myServantList again.
                string servantGamePressURL = "https://grandorder.gamepress.gg/servant/" + convertToGamePressName(myServantList[e.Position].servantNameUS);
                string servantCirnopediaURL = "http://fate-go.cirnopedia.org/servant_profile.php?servant=" + myServantList[e.Position].servantId;

                //Servant Favorite Button
                bool isServantFav = isServantFavorite(myServantList[e.Position].servantId);

                // Convert.ToInt32 parses the converted digit string; "#,##0" then formats 12345 as
                // "12,345" with the current culture's group separator, and 0 as "0".
                int maxATKInt = System.Convert.ToInt32(myServantList[e.Position].servantMaxATK);
                int maxHPInt = System.Convert.ToInt32(myServantList[e.Position].servantMaxHP);

                string servantMaxATK = maxATKInt.ToString("#,##0");
                string servantMaxHP = maxHPInt.ToString("#,##0");


                // Tabs roughly align the labels; the traits text follows on its own line exactly
                // as stored.
                string addedDetail = "Class \t\t\t: " + myServantList[e.Position].servantClass + "\n"
                + "Cost \t\t\t: " + myServantList[e.Position].servantCost + "\n"
                + "Max ATK \t: " + servantMaxATK + "\n"
                + "Max HP \t: " + servantMaxHP + "\n \n"
                + "NP Gain \t\t\t: " + myServantList[e.Position].servantNPGain + "\n"
                + "Star Weight \t: " + myServantList[e.Position].servantStarWeight + "\n"
                + "Star Rate \t\t: " + myServantList[e.Position].servantStarRate + "\n"
                + "Death Rate \t: " + myServantList[e.Position].servantDeathRate + "\n"
                + "Attribute \t\t\t: " + myServantList[e.Position].servantAttribute + "\n"
                + "Traits: \n" + myServantList[e.Position].servantTraits;

                //deck image
                string[] deckImageSrc = myServantList[e.Position].servantDeck.Split(';');
                // imagePattern maps each of the first five deck parts to a drawable field name,
                // which the reflection lookups below resolve; any parts after the fifth are
                // ignored.
                string[] deckImg = new string[] { MyHelperClass.imagePattern(deckImageSrc[0]), MyHelperClass.imagePattern(deckImageSrc[1]), MyHelperClass.imagePattern(deckImageSrc[2]), MyHelperClass.imagePattern(deckImageSrc[3]), MyHelperClass.imagePattern(deckImageSrc[4]) };

                var hitInfo = "Quick Hit \t: " + myServantList[e.Position].servantQuickHit + "\n"
                + "Art Hit \t\t\t: " + myServantList[e.Position].servantArtHit + "\n"
                + "Buster Hit \t: " + myServantList[e.Position].servantBusterHit + "\n"
                + "Extra Hit \t\t: " + myServantList[e.Position].servantExtraHit + "\n"
                + "NP Hit \t\t\t: " + myServantList[e.Position].servantNPHit + "\n\n"
                + " - - - - - - - - - - "
                ;

                //add skill info
                string passInfo = "\n\nSkill: \n\n";
                // addSkillInfo returns an empty string for empty or malformed cells, so unused
                // slots add nothing to the text.
                passInfo += addSkillInfo(myServantList[e.Position].servantSkill1);
                passInfo += addSkillInfo(myServantList[e.Position].servantSkill2);
                passInfo += addSkillInfo(myServantList[e.Position].servantSkill3);
                passInfo += addSkillInfo(myServantList[e.Position].servantSkill4);
                passInfo += addSkillInfo(myServantList[e.Position].servantSkill5);
                passInfo += addSkillInfo(myServantList[e.Position].servantSkill6);
                passInfo += addSkillInfo(myServantList[e.Position].servantSkill7);
                passInfo += addSkillInfo(myServantList[e.Position].servantSkill8);
                passInfo += addSkillInfo(myServantList[e.Position].servantSkill9);
                passInfo += addSkillInfo(myServantList[e.Position].servantSkillNP);

                hitInfo += passInfo;

                // The name block shows the US name, the JP name and the rarity, each on its own
                // line.
                tvServantName.Text = myServantList[e.Position].servantNameUS + "\n" + myServantList[e.Position].servantNameJP + "\n" + myServantList[e.Position].servantRarity;

                // Picasso loads each preview image asynchronously into its view once the dialog's
                // views are set up.
                Picasso.With(Android.App.Application.Context)
                .Load(myServantList[e.Position].servantImage1)
                .Into(ivServantPreview1);

                Picasso.With(Android.App.Application.Context)
                .Load(myServantList[e.Position].servantImage2)
                .Into(ivServantPreview2);
                tvServantDetail.Text = addedDetail;


                // Each card looks up a drawable id by field name through reflection on
                // Resource.Drawable. An unknown name makes GetField return null, so GetValue
                // throws and the catch below runs.
                ivB1.SetImageResource((int)typeof(Resource.Drawable).GetField(deckImg[0]).GetValue(null));
                ivB2.SetImageResource((int)typeof(Resource.Drawable).GetField(deckImg[1]).GetValue(null));
                ivB3.SetImageResource((int)typeof(Resource.Drawable).GetField(deckImg[2]).GetValue(null));
                ivB4.SetImageResource((int)typeof(Resource.Drawable).GetField(deckImg[3]).GetValue(null));
                ivB5.SetImageResource((int)typeof(Resource.Drawable).GetField(deckImg[4]).GetValue(null));
                tvServantSkill.Text = hitInfo;

                // The button's label and its action both follow the favourite state read when the
                // dialog opened.
                string strFavorite = isServantFav == true ? "Un-Favorite" : "Favorite";
                alertDialog.SetNeutralButton(strFavorite, (a, b) => {

                    alertDialog.Dispose();

                    if (isServantFav == true)
                    {
                        removeServantFavorite(myServantList[e.Position].servantId);
                        MyHelperClass.msgBoxShort(myServantList[e.Position].servantNameUS + " is removed from favorites");
                        // The removal and the message read e.Position before spChange refills
                        // myServantList; running spChange first could make e.Position point at a
                        // different row. The refill happens only under the Favorites filter, so
                        // the removed servant drops out of that view.
                        if(classList[spClass.SelectedItemPosition] == "Favorites")
                        {
                            spChange();
                        }
                    }
                    else
                    {
                        setServantFavorite(myServantList[e.Position].servantId);
                        MyHelperClass.msgBoxShort(myServantList[e.Position].servantNameUS + " is added to favorites");
                    }

                });

                alertDialog.SetPositiveButton("More Info", (a, b) => {

                    alertDialog.Dispose();
                    try
                    {
                        AlertDialog.Builder alertDialogOther = new AlertDialog.Builder(Activity);
                        alertDialogOther.SetCancelable(true);
                        alertDialogOther.SetTitle("More Info");
                        alertDialogOther.SetMessage("Pick one of the source\n");
                        // Each of the three source buttons counts toward the interstitial ad,
                        // waits for waitInterstititalAdsFinished, and then opens its prebuilt
                        // address with an ACTION_VIEW intent.
                        alertDialogOther.SetNeutralButton("Wikia", async (ie, v) => {
                            alertDialogOther.Dispose();

                            MyHelperClass.interstitialAdIncrement(FragmentManager);

                            await MyHelperClass.waitInterstititalAdsFinished(FragmentManager);

                            var uri = Android.Net.Uri.Parse(servantWikiaURL);
                            Intent intent = new Intent(Intent.ActionView, uri);
                            StartActivity(intent);
                        });

                        alertDialogOther.SetNegativeButton("GamePress", async (ie, v) => {
                            alertDialogOther.Dispose();
                            MyHelperClass.interstitialAdIncrement(FragmentManager);

                            await MyHelperClass.waitInterstititalAdsFinished(FragmentManager);

                            var uri = Android.Net.Uri.Parse(servantGamePressURL);
                            Intent intent = new Intent(Intent.ActionView, uri);
                            StartActivity(intent);
                        });

                        alertDialogOther.SetPositiveButton("Cirnopedia", async (ie, v) => {
                            alertDialogOther.Dispose();
                            MyHelperClass.interstitialAdIncrement(FragmentManager);

                            await MyHelperClass.waitInterstititalAdsFinished(FragmentManager);

                            var uri = Android.Net.Uri.Parse(servantCirnopediaURL);
                            Intent intent = new Intent(Intent.ActionView, uri);
                            StartActivity(intent);
                        });

                        alertDialogOther.Show();
                    }
                    catch (System.Exception)
                    {

                    }

                });


                alertDialog.Show();
            }
            catch (System.Exception)
            {
                MyHelperClass.msgBoxLong("Error Getting Servant Data");
            }
        }

        /// <summary>
        /// Formats one "name;description;target" cell, checking in order: "Passive" as the target
        /// gives a passive block; otherwise a description containing &lt;LEVEL&gt; or
        /// &lt;OVERCHARGE&gt;, in any case, gives a Noble Phantasm block; anything else gives a
        /// plain skill. For example, "Skill A;Raises ATK;Self" gives a name line, the description
        /// line and "Target: Self". An empty cell, or one with fewer than three parts, returns an
        /// empty string.
        /// </summary>
        string addSkillInfo(string val)
        {
            string skillInfo = "";
            try
            {
                string skillText = "";
                if (val != "")
                {
                    string[] skillParts = val.Split(';');
                    if (skillParts[2] == "Passive")
                    {
                        skillText += skillParts[0] + " (Passive)\n"
                    + skillParts[1] + "\n\n";
                    }
                    else if ((skillParts[1].ToLower().Contains(("<LEVEL>").ToLower()) == true) || (skillParts[1].ToLower().Contains(("<OVERCHARGE>").ToLower()) == true))
                    {
                        skillText += "Noble Phantasm: \n" + skillParts[0] + "\n"
                    + skillParts[1] + "\nTarget: " + skillParts[2] + "\n\n";
                    }
                    else
                    {
                        skillText += skillParts[0] + "\n"
                    + skillParts[1] + "\nTarget: " + skillParts[2] + "\n\n";
                    }

                }


                skillInfo = skillText;
            }
            catch (System.Exception)
            {

            }
            return skillInfo;
        }

        /// <summary>
        /// Every selection, including the first event, refills the list through spChange; only the
        /// ad counter is skipped the first time.
        /// </summary>
        void SpClass_ItemSelected(object sender, Spinner.ItemSelectedEventArgs e)
        {
            if (spClassOnlyOnce == 1)
            {
                MyHelperClass.interstitialAdIncrement(Activity.FragmentManager);
            }
            spClassOnlyOnce = 1;
            spChange();
        }

        /// <summary>
        /// Changing the sort only reorders the current contents, so an active class filter or
        /// search result is kept.
        /// </summary>
        void SpSort_ItemSelected(object sender, Spinner.ItemSelectedEventArgs e)
        {
            updateList();
        }

        /// <summary>
        /// Maps the spinner label to fillServantList's arguments. "All Class" and "Favorites" both
        /// clear the class name, "Favorites" also sets the favourite flag, and any other label is
        /// matched as an exact class.
        /// </summary>
        void spChange()
        {
            bool isFavorite = false;
            string giveClassName = classList[spClass.SelectedItemPosition];
            if (giveClassName == "All Class")
            {
                giveClassName = "";
                isFavorite = false;
            }
            else if (giveClassName == "Favorites")
            {
                giveClassName = "";
                isFavorite = true;
            }
            else
            {
                isFavorite = false;
            }

            fillServantList(giveClassName, isFavorite);
        }

        /// <summary>
        /// Collects distinct class names in first-seen order with a nested scan, then sorts. "All
        /// Class" is added before the sort, so it is ordered among the class names; "Favorites" is
        /// added afterwards and is always last. For example, Saber, Archer, Saber gives "All
        /// Class", "Archer", "Saber", "Favorites". Names count as duplicates only on an exact
        /// match.
        /// </summary>
        List<string> getClassData()
        {
            classList = new List<string>();

            classList.Add("All Class");
            for (int ctr = 0; ctr < servantClassList.Count; ctr++)
            {
                bool isExisted = false;
                for (int c = 0; c < classList.Count; c++)
                {
                    if (classList[c] == servantClassList[ctr])
                    {
                        isExisted = true;
                    }
                }

                if (isExisted == false)
                {
                    classList.Add(servantClassList[ctr]);
                }
            }

            classList.Sort();
            classList.Add("Favorites");

            return classList;
        }

        /// <summary>
        /// A fixed list of sort labels. Their order sets the spSort positions, and their text must
        /// match the cases in checkSort.
        /// </summary>
        List<string> getSortData()
        {
            sortList = new List<string>();
            sortList.Add("ID");
            sortList.Add("Name");
            sortList.Add("Class");
            sortList.Add("Rarity");
            sortList.Add("Max ATK");
            sortList.Add("Max HP");

            return sortList;
        }

    }
}
