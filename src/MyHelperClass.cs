/*
 * Gathers static helpers shared across the app: toasts and alert dialogs, store launching and
 * sharing, connectivity checks, string formatting, fixed-offset server clocks, an update checker,
 * a launch-count review prompt, and lookups that forward to an ad fragment. Much of the state is
 * static and lasts for the whole process, such as askUpdate, firstOpen and the review counter
 * mirror. The review counter and the rated flag are also kept in the AskToReview shared
 * preferences. Toasts, preferences and store launches use Application.Context, while dialogs and
 * share choosers use the context the caller passes. The update dialog and the review dialogs both
 * end in rateTheApp.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Widget;
using Newtonsoft.Json;

namespace FGO_Helper
{
    public class MyHelperClass
    {
        //hosts of the sheet web app and the news site, set through the environment (AndroidEnvironment)
        public static string scriptHost = Environment.GetEnvironmentVariable("FGO_SCRIPT_HOST") ?? "https://script.google.com";
        /// <summary>
        /// Read once at class initialization like scriptHost; a set variable replaces the whole
        /// default host.
        /// </summary>
        public static string newsSite = Environment.GetEnvironmentVariable("FGO_NEWS_SITE") ?? "https://webview.fate-go.us";

        //backpress twice   
        public static bool doubleBackToExitPressedOnce = false;

        //for progress
        public static ProgressDialog loadingProgress;

        //for toast
        public static void msgBoxShort(string myText)
        {
            // Uses the application context, so it can be called without an activity.
            Toast.MakeText(Application.Context, myText, ToastLength.Short).Show();
        }

        public static void msgBoxLong(string myText)
        {
            Toast.MakeText(Application.Context, myText, ToastLength.Long).Show();
        }
            
        //get version name
        public static string curVerName = Application.Context.ApplicationContext.PackageManager
                .GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionName;
        /// <summary>
        /// Both version fields are static initializers, so the package manager is queried once,
        /// when MyHelperClass is first touched; curVerNumber is the integer VersionCode that
        /// appUpdaterChecker compares with each sheet row's version_number.
        /// </summary>
        public static int curVerNumber = Application.Context.ApplicationContext.PackageManager
            .GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionCode;

        //Rate the App
        public static void rateTheApp()
        {
            // The market: URI is tried first; when no installed app handles it, StartActivity
            // throws ActivityNotFoundException and the catch retries with the web store page. Any
            // other exception goes to the caller.
            Intent intent;
            try
            {
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + Application.Context.PackageName));
                // NewTask is needed because the activity is started from the application context
                // rather than an activity; the fallback sets it for the same reason.
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                // No store app: the store page opens in the browser instead.
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + Application.Context.PackageName));
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
        }

        //Share the App
        public static void shareApp(Android.Content.Context appContext, string message)
        {

            // Appends two line breaks and the Play Store link, so "Try it" is sent as "Try it", a
            // blank line, then the link. The chooser is started from appContext without NewTask,
            // unlike rateTheApp, so appContext is expected to be an activity.
            Intent intent = new Intent(Intent.ActionSend);
            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraSubject, "Share");
            intent.PutExtra(Intent.ExtraText, message + "\n\n" + "https://play.google.com/store/apps/details?id=" + Application.Context.PackageName);
            intent.PutExtra(Intent.ExtraTitle, "Share");
            appContext.StartActivity(Intent.CreateChooser(intent, "Share Option"));
        }

        //Share content
        public static void shareContent(Android.Content.Context appContext, string content)
        {

            // Same chooser as shareApp, but the content is sent unchanged, with no store link
            // added.
            Intent intent = new Intent(Intent.ActionSend);
            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraSubject, "Share");
            intent.PutExtra(Intent.ExtraText, content);
            intent.PutExtra(Intent.ExtraTitle, "Share");
            appContext.StartActivity(Intent.CreateChooser(intent, "Share Option"));
        }

        //check if online
        public static bool isOnline()
        {
            // ActiveNetworkInfo is null when no network is active, which leaves the result false;
            // otherwise IsConnected decides. An offline result also shows a long toast, so callers
            // need not report it themselves.
            bool isOnline = false;
            ConnectivityManager connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);

            NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;

            if (networkInfo != null)
            {
                isOnline = networkInfo.IsConnected;
            }

            if (!isOnline)
            {
                MyHelperClass.msgBoxLong("Please make sure you have an stable Internet Connection and Try again");
            }

            return isOnline;
        }

        //check if online
        public static bool isOnlineNoNotif()
        {
            // Same check as isOnline without the toast; appUpdaterChecker uses it so an offline
            // start shows nothing.
            bool isOnline = false;
            ConnectivityManager connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);

            NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;

            if (networkInfo != null)
            {
                isOnline = networkInfo.IsConnected;
            }

            return isOnline;
        }

        //alert dialog
        public static void alertDialogShow(string title, string msg, Android.Content.Context appContext)
        {
            // Shows a one-button dialog whose OK handler disposes the builder. If building or
            // showing throws, the catch falls back to a long toast of the message alone, so the
            // title is dropped.
            try
            {
                AlertDialog.Builder alertDialog = new AlertDialog.Builder(appContext);
                alertDialog.SetTitle(title);
                alertDialog.SetMessage(msg);
                alertDialog.SetNeutralButton("OK", (c, ev) =>
                {
                    alertDialog.Dispose();
                });

                alertDialog.Show();
            }
            catch (Exception) {
                MyHelperClass.msgBoxLong(msg);
            }
        }

        //get between string between two string
        public static string betweenStrings(string text, string start, string end)
        {
            // p1 is the index just past the first occurrence of start, and p2 is the first end
            // found at or after p1. Example: text "a[b]c", start "[", end "]": p1 = 1 + 1 = 2, p2
            // = 3, and Substring(2, 1) gives "b".
            int p1 = text.IndexOf(start) + start.Length;
            int p2 = text.IndexOf(end, p1);

            // An empty end means everything after start. When a non-empty end is not found after
            // p1, p2 is -1 and Substring throws ArgumentOutOfRangeException; when start is absent,
            // IndexOf gives -1 and p1 becomes start.Length - 1.
            if (end == "") { return text.Substring(p1); }
            else
            {
                return text.Substring(p1, p2 - p1);
            }

        }

        //set html decode values
        public static string htmlDecode(string val)
        {
            // The replacements run in order, and &amp; is replaced first. So "&amp;lt;" becomes
            // "<", not "&lt;".
            return val.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">")
                .Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&#39;", "'").Replace("&laquo;", "<<").Replace("&raquo;", ">>");
        }

        //add 0 in front in input if not maxlength
        public static string giveAdditionalZero(string val, int maxLength)
        {
            // Pads with leading zeros until the length reaches maxLength, in at most maxLength
            // rounds; once it is reached, a value containing a dot gets one more zero and the loop
            // stops. Examples with maxLength 3: "5" becomes "05", then "005"; "1.5" is already 3
            // long and has a dot, so it becomes "01.5"; "7." becomes "07.", then "007.". With
            // maxLength 0 or less the value is returned unchanged.
            string tempVal = val;
            for (int i = 0; i < maxLength; i++)
            {
                if (tempVal.Length < maxLength)
                {
                    tempVal = "0" + tempVal;
                }
                else if (tempVal.Contains("."))
                {
                    tempVal = "0" + tempVal;
                    break;
                }
            }

            return tempVal;
        }

        //remove zero in front 
        public static string removeZeroInFront(string val)
        {
            // TrimStart removes every leading zero; an all-zero or empty input such as "000" trims
            // to empty and is turned back into "0", so the result is never empty.
            string newValue = val.TrimStart('0');
            newValue = newValue.Length > 0 ? newValue : "0";
            return newValue;
        }

        //set max text length
        public static string setMaxTextLength(string val, int maxLength)
        {
            // Cuts the text to maxLength characters and appends "...", so the result can be three
            // characters longer than maxLength: "Hello world" with 5 gives "Hello...". Text at or
            // under the limit comes back unchanged.
            string value = val;
            if (val.Length > maxLength)
            {
                value = val.Substring(0, maxLength) + "...";
            }
            return value;
        }

        //globa server time
        public static DateTime utcTime, pdtTime, jpTime;
        /// <summary>
        /// Sets the three static clocks from separate UtcNow reads with fixed offsets of -7 and +9
        /// hours, with no daylight-saving switch: at 12:00 UTC, pdtTime is 05:00 and jpTime is
        /// 21:00. AddHours keeps the Utc kind, so the shifted values are clock readings, not zone
        /// conversions. The fields keep their values until this is called again.
        /// </summary>
        public static void refreshGameTime()
        {
            utcTime = DateTime.UtcNow;
            pdtTime = DateTime.UtcNow.AddHours(-7);
            jpTime = DateTime.UtcNow.AddHours(9);
        }

        //image name
        public static string imagePattern(string val)
        {
            // Maps "Q", "A" or "B" to an image name. Matching is exact and case-sensitive, and any
            // other value, including "q", null or empty, gives "pattern_quick".
            string imgName = "pattern_quick";
            if (val == "Q")
            {
                imgName = "pattern_quick";
            }
            else if (val == "A")
            {
                imgName = "pattern_art";
            }
            else if (val == "B")
            {
                imgName = "pattern_buster";
            }
            return imgName;
        }

        //show Progressbar
        public static void showProgressBar(ProgressBar pb)
        {
            pb.Visibility = Android.Views.ViewStates.Visible;
        }

        //hide Progressbar
        public static void hideProgressBar(ProgressBar pb)
        {
            // Gone also removes the bar's space from the layout, unlike Invisible.
            pb.Visibility = Android.Views.ViewStates.Gone;
        }

        //bool For Asking Update for once
        public static bool askUpdate = true;

        //Update App Checking
        public static void appUpdaterChecker(Android.Content.Context appContext)
        {
            // Runs only when online and while askUpdate is true, and each such call downloads the
            // update sheet again. The completion handler decodes the bytes as UTF-8 JSON into
            // sheetToJSONClass and walks its rows.
            if (isOnlineNoNotif())
            {
                if (askUpdate)
                {
                    try
                    {
                        // WebClient raises DownloadDataCompleted when the request ends; reading
                        // e.Result then throws if the download failed. The inner catch swallows
                        // that, so a failed fetch shows nothing and leaves askUpdate unchanged.
                        var webClientUpdate = new System.Net.WebClient();
                        var urlUpdate = new System.Uri(scriptHost + "/macros/s/YOUR_SCRIPT_ID/exec?sheetID=YOUR_SHEET_ID&sheetName=UpdateSheet");
                        //load every list of Info
                        webClientUpdate.DownloadDataAsync(urlUpdate);
                        webClientUpdate.DownloadDataCompleted += (sender, e) =>
                        {
                            try
                            {
                                //set downloaded Value
                                var data = System.Text.Encoding.UTF8.GetString(e.Result);

                                //convert json to readable class
                                sheetToJSONClass myDeserializedClass = JsonConvert.DeserializeObject<sheetToJSONClass>(data);

                                //read myDeserializedClass
                                foreach (var updateRow in myDeserializedClass.rows)
                                {
                                    // Each row is judged on its own: a row newer than curVerNumber
                                    // shows its own dialog, and any row that is not newer sets
                                    // askUpdate to false, even after an earlier row showed a
                                    // dialog. Example: with curVerNumber 12, a row with
                                    // version_number 13 prompts, and a row with 12 turns off later
                                    // checks.
                                    if (curVerNumber < updateRow.version_number)
                                    {
                                        try
                                        {
                                            AlertDialog.Builder alertDialog = new AlertDialog.Builder(appContext);
                                            alertDialog.SetTitle("Update");
                                            string featureText = updateRow.update_feature;
                                            // A non-empty feature note is placed two line breaks
                                            // below the main message.
                                            if (featureText != "")
                                            {
                                                featureText = "\n\n" + featureText;
                                            }
                                            // force_update 0 adds a Not Now button that sets
                                            // askUpdate to false, so later calls in this process
                                            // skip the check. With 1 the only button is Update,
                                            // and the dialog is also not cancelable. Any other
                                            // value leaves the message unset.
                                            if (updateRow.force_update == 0)
                                            {
                                                alertDialog.SetMessage("There are new version for this app.\nDo you want to update now?" + featureText);
                                                alertDialog.SetNegativeButton("Not Now", (c, ev) =>
                                                {
                                                    askUpdate = false;
                                                    alertDialog.Dispose();
                                                });
                                            }
                                            else if (updateRow.force_update == 1)
                                            {
                                                alertDialog.SetMessage("There are important update for this app.\nPlease Update the App." + featureText);
                                            }
                                            // Update opens the store page through rateTheApp; it
                                            // does not set askUpdate, so another call can prompt
                                            // again.
                                            alertDialog.SetNeutralButton("Update", (c, ev) =>
                                            {
                                                MyHelperClass.rateTheApp();
                                            });

                                            alertDialog.SetCancelable(false);
                                            alertDialog.Show();
                                        }
                                        catch (Exception)
                                        {
                                            // If the dialog cannot be built or shown, a long toast
                                            // replaces it.
                                            MyHelperClass.msgBoxLong("New Version for this app is available at Playstore");
                                        }

                                    }
                                    else
                                    {
                                        askUpdate = false;
                                    }
                                }

                            }
                            catch (Exception) { }
                        };
                    }
                    catch (Exception) { askUpdate = false; }
                }
            }
        }

        //ask to user to rate the app incremental counter
        public static int askReviewMaxCtr = 10;
        /// <summary>
        /// Mirrors the stored count for callers to read: askToReviewIncrementCtr sets it to the
        /// stored value plus one before deciding, and askToReviewSetCtr sets it to the value it
        /// writes.
        /// </summary>
        public static int askReviewCurrentCtr = 0;

        /// <summary>
        /// Static, so the stored counter goes up at most once per process, on the first
        /// askToReviewIncrementCtr call; later calls in the same process only save or check it
        /// again.
        /// </summary>
        public static bool firstOpen = true;
        /// <summary>
        /// Reads the launch counter and the rated flag from the AskToReview preferences. When the
        /// user has not rated, the first call of each process raises the counter, and the prompt
        /// opens once it reaches askReviewMaxCtr (10). When the rated flag is set, the counter is
        /// kept at 0 and no prompt appears.
        /// </summary>
        public static void askToReviewIncrementCtr(Android.Content.Context appContext)
        {
            ISharedPreferences asktoreview = Application.Context.GetSharedPreferences("AskToReview", FileCreationMode.Private);
            ISharedPreferencesEditor editor = asktoreview.Edit();
            int savedCtr = asktoreview.GetInt("askCtr", 0);
            int isRated = asktoreview.GetInt("userRated", 0);

            askReviewCurrentCtr = savedCtr + 1;
            if (isRated == 0)
            {
                if (firstOpen)
                {
                    savedCtr++;
                    firstOpen = false;
                }

                // When the threshold is reached the raised count is not saved. The stored value
                // stays one lower until an answer in the follow-up dialogs writes 0, so if the app
                // is closed without an answer, the next launch asks again. Example: a stored 9
                // becomes 10 in memory, the prompt shows, and 9 stays on disk.
                if (savedCtr >= askReviewMaxCtr)
                {
                    askToReview(appContext);
                }
                else
                {
                    editor.PutInt("askCtr", savedCtr);
                }
            }
            else
            {
                savedCtr = 0;
                editor.PutInt("askCtr", savedCtr);
            }

            // Commit writes synchronously; in the prompt branch nothing has been put, because the
            // dialogs save their own changes later through separate editors.
            editor.Commit();
        }

        /// <summary>
        /// Writes the stored counter and the in-memory mirror together; the review dialogs call it
        /// with 0 to restart the count.
        /// </summary>
        public static void askToReviewSetCtr(int value)
        {
            ISharedPreferences asktoreview = Application.Context.GetSharedPreferences("AskToReview", FileCreationMode.Private);
            ISharedPreferencesEditor editor = asktoreview.Edit();
            editor.PutInt("askCtr", value);
            askReviewCurrentCtr = value;
            editor.Commit();
        }

        //ask to user to rate the app userRated
        public static void askToReviewSetUserRated(int value)
        {
            // Any non-zero value stops future prompts, because askToReviewIncrementCtr then resets
            // the counter instead of counting.
            ISharedPreferences asktoreview = Application.Context.GetSharedPreferences("AskToReview", FileCreationMode.Private);
            ISharedPreferencesEditor editor = asktoreview.Edit();
            editor.PutInt("userRated", value);
            editor.Commit();
        }

        //ask to user to rate the app
        public static void askToReview(Android.Content.Context appContext)
        {
            // First step of the prompt: Yes! leads to askToReviewYes and Not really to
            // askToReviewNo. It is not cancelable, so only a button closes it. If showing throws,
            // nothing appears and the counter stays unsaved, so the next launch tries again.
            try
            {
                AlertDialog.Builder alertDialog = new AlertDialog.Builder(appContext);
                alertDialog.SetMessage("Are you enjoy using this FGO Helper app?");
                alertDialog.SetPositiveButton("Yes!", (c, ev) =>
                {
                    askToReviewYes(appContext);
                    alertDialog.Dispose();
                });
                alertDialog.SetNegativeButton("Not really", (c, ev) =>
                {
                    askToReviewNo(appContext);
                    alertDialog.Dispose();
                });

                alertDialog.SetCancelable(false);
                alertDialog.Show();
            }
            catch (Exception) { }
        }

        //ask to user to rate the app
        public static void askToReviewYes(Android.Content.Context appContext)
        {
            // Ok, sure marks the app as rated, zeroes the counter and opens the store through
            // rateTheApp. Not now zeroes the counter and clears the rated flag, so the prompt
            // returns after another askReviewMaxCtr launches.
            try
            {
                AlertDialog.Builder alertDialog = new AlertDialog.Builder(appContext);
                alertDialog.SetMessage("Yay!\nHow about a rating on PlayStore then? :)");
                alertDialog.SetPositiveButton("Ok, sure", (c, ev) =>
                {
                    askToReviewSetCtr(0);
                    MyHelperClass.askToReviewSetUserRated(1);
                    MyHelperClass.rateTheApp();
                    alertDialog.Dispose();
                });
                alertDialog.SetNegativeButton("Not now", (c, ev) =>
                {
                    askToReviewSetCtr(0);
                    MyHelperClass.askToReviewSetUserRated(0);
                    alertDialog.Dispose();
                });

                alertDialog.SetCancelable(false);
                alertDialog.Show();
            }
            catch (Exception) { }
        }

        //ask to user to rate the app
        public static void askToReviewNo(Android.Content.Context appContext)
        {
            // Both buttons do the same as in askToReviewYes, and Ok, sure also opens the store
            // page; only the message differs.
            try
            {
                AlertDialog.Builder alertDialog = new AlertDialog.Builder(appContext);
                alertDialog.SetMessage("Sorry.. :(\nWould you mind giving us some feedback?");
                alertDialog.SetPositiveButton("Ok, sure", (c, ev) =>
                {
                    askToReviewSetCtr(0);
                    MyHelperClass.askToReviewSetUserRated(1);
                    MyHelperClass.rateTheApp();
                    alertDialog.Dispose();
                });
                alertDialog.SetNegativeButton("Not now", (c, ev) =>
                {
                    askToReviewSetCtr(0);
                    MyHelperClass.askToReviewSetUserRated(0);
                    alertDialog.Dispose();
                });

                alertDialog.SetCancelable(false);
                alertDialog.Show();
            }
            catch (Exception) { }
            
        }

        //app version xy.z
        public static string getVersionNameXY()
        {
            // Keeps the first two dot-separated parts of curVerName: "2.5.1" gives "2.5". A name
            // without a dot has only one part, and words[1] then throws IndexOutOfRangeException.
            string[] words = curVerName.Split('.');
            return words[0] + "." + words[1];
        }

        public static string getVersionNameX()
        {
            // "2.5.1" gives "2"; a name without a dot is returned whole.
            string[] words = curVerName.Split('.');
            return words[0];
        }

        //add to APP AD Incrementer
        public static void interstitialAdIncrement(Android.App.FragmentManager fm)
        {
            // Each ad helper looks up the fragment tagged "FragmentAdMob" in the given manager and
            // forwards the call to it; when no such fragment is attached, the call is skipped or a
            // fixed default is returned.
            FragmentAdMob fragmentAdmob = (FragmentAdMob)fm.FindFragmentByTag("FragmentAdMob");
            if (fragmentAdmob != null)
            {
                fragmentAdmob.incrementInterstitialAdCounter();
            }
        }

        public static void interstitialAdIncrementCtr(Android.App.FragmentManager fm, int ctr)
        {
            FragmentAdMob fragmentAdmob = (FragmentAdMob)fm.FindFragmentByTag("FragmentAdMob");
            if (fragmentAdmob != null)
            {
                fragmentAdmob.incrementInterstitialAdCounterCtr(ctr);
            }
        }

        //set visibility for Banner from Fragment Ads
        public static void setBannerAdVisibility(Android.App.FragmentManager fm, Android.Views.ViewStates v)
        {
            FragmentAdMob fragmentAdmob = (FragmentAdMob)fm.FindFragmentByTag("FragmentAdMob");
            if (fragmentAdmob != null)
            {
                fragmentAdmob.setBannerVisibility(v);
            }
        }

        public static int getMaxInterstitialAdCtr(Android.App.FragmentManager fm)
        {
            FragmentAdMob fragmentAdmob = (FragmentAdMob)fm.FindFragmentByTag("FragmentAdMob");
            if (fragmentAdmob != null)
            {
                return fragmentAdmob.getMaxInterstitialAdCtr();
            }
            // The default of 5, together with getInterstitialAdCtr's default of 0, makes
            // waitInterstititalAdsFinished return at once when no ad fragment exists.
            return 5;
        }
        public static int getInterstitialAdCtr(Android.App.FragmentManager fm)
        {
            FragmentAdMob fragmentAdmob = (FragmentAdMob)fm.FindFragmentByTag("FragmentAdMob");
            if (fragmentAdmob != null)
            {
                return fragmentAdmob.getInterstitialAdCtr();
            }
            return 0;
        }

        public static bool getIsInterstitialAdClosed(Android.App.FragmentManager fm)
        {
            FragmentAdMob fragmentAdmob = (FragmentAdMob)fm.FindFragmentByTag("FragmentAdMob");
            if (fragmentAdmob != null)
            {
                return fragmentAdmob.getIsInterstitialAdClosed();
            }
            // Reports the ad as closed when no fragment exists, so no wait can hang on a missing
            // ad.
            return true;
        }

        public static async Task waitInterstititalAdsFinished(Android.App.FragmentManager fm)
        {
            // Polls every 50 ms while the counter is at or above the maximum and the ad is not
            // closed. Example: counter 5, maximum 5, ad still open: it waits until the ad closes
            // or the counter drops below 5. Each round repeats the fragment lookups, so a fragment
            // removed during the wait ends the loop through the defaults.
            while (getInterstitialAdCtr(fm) >= getMaxInterstitialAdCtr(fm))
            {
                if (getIsInterstitialAdClosed(fm))
                    break;

                await Task.Delay(50);
            }
        }
    }
}
