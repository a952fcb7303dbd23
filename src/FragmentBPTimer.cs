/*
 * Computes how long battle points take to refill at sixty minutes per point and can schedule a
 * notification for that time. OnCreateView wires the buttons and calls loadDateTimeSharedPref,
 * which reads the time saved under alarmTimeBP in the shared MyAlarm preferences and, if it is
 * still ahead, schedules the notification with id 1 again and shows it. BtnCheck_Click only
 * reports the wait, while BtnSetAlarm_Click confirms, counts toward the interstitial ad, schedules
 * the notification, shows a notice and saves the time. etCurrentAP and etMaximumAP hold the battle
 * point inputs here.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Gms.Ads;
using Android.Content;
using Android.Util;
using Android.Database.Sqlite;
using Newtonsoft.Json.Linq;
using Android.Text.Method;
using Android.Support.V7.App;
using Android.Support.V4.Util;
using static Android.App.ActionBar;
using Android.Views.InputMethods;
using Android.Text;
using static Android.Support.V7.Widget.RecyclerView;
using Square.Picasso;
using Android.Net.Wifi;
using Android.Text.Style;
using Java.Net;
using static Android.Content.ClipData;
using System.Globalization;
using static Android.App.DatePickerDialog;
using static Android.App.TimePickerDialog;

namespace FGO_Helper
{
    public class FragmentBPTimer : Fragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        
        #region variables and interfaces
        private EditText etCurrentAP;
        private EditText etMaximumAP;
        private Button btnCheck;
        private Button btnSetAlarm;
        private TextView tvNextAlarm;
        #endregion

        #region UI Control
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_bp_timer, container, false);

            etCurrentAP = view.FindViewById<EditText>(Resource.Id.editText);
            etMaximumAP = view.FindViewById<EditText>(Resource.Id.editText1);
            btnCheck = view.FindViewById<Button>(Resource.Id.button);
            btnSetAlarm = view.FindViewById<Button>(Resource.Id.button1);
            tvNextAlarm = view.FindViewById<TextView>(Resource.Id.textView2);

            btnCheck.Click += BtnCheck_Click;
            btnSetAlarm.Click += BtnSetAlarm_Click;

            // Called after tvNextAlarm is found, as it writes the saved alarm there.
            loadDateTimeSharedPref();

            return view;
        }
        #endregion

        #region Button Methods

        /// <summary>
        /// BtnCheck Method
        /// </summary>
        private void BtnCheck_Click(object sender, EventArgs e)
        {
            // Blank fields are stopped before int.Parse, which cannot read an empty string.
            if (etCurrentAP.Text == "" || etMaximumAP.Text == "")
            {
                MyHelperClass.msgBoxLong("Both value cannot be empty");
                return;
            }

            int currentAP = int.Parse(etCurrentAP.Text);
            int maximumAP = int.Parse(etMaximumAP.Text);

            // Equal or higher current values have no wait and go to the message in the else
            // branch.
            if (currentAP < maximumAP)
            {
                int remaining = maximumAP - currentAP;
                // Sixty minutes per missing point: 2 of 5 leaves 3 points, so 180 minutes.
                int recovertime = remaining * 60;

                string str = "Your BP: {0}/{1}\n\nYou need to wait {2} minutes or at {3} for your BP to fully recover.\n";
                // "hh:mm tt" gives a 12-hour time in the device culture without the date, so a
                // wait past midnight shows only the hour.
                string message = string.Format(str, currentAP.ToString(), maximumAP.ToString(), recovertime.ToString(), DateTime.Now.AddMinutes(recovertime).ToString("hh:mm tt"));

                MyHelperClass.alertDialogShow("Result", message, Activity);
            }
            else
            {
                MyHelperClass.msgBoxLong("Current BP must be lower than Maximum BP");
                return;
            }
        }

        /// <summary>
        /// BtnSetAlarm_Click Method
        /// </summary>
        private void BtnSetAlarm_Click(object sender, EventArgs e)
        {
            if (etCurrentAP.Text == "" || etMaximumAP.Text == "")
            {
                MyHelperClass.msgBoxLong("Both value cannot be empty");
                return;
            }

            int currentAP = int.Parse(etCurrentAP.Text);
            int maximumAP = int.Parse(etMaximumAP.Text);
            if (currentAP < maximumAP)
            {
                int remaining = maximumAP - currentAP;
                // Same rate as BtnCheck_Click: 0 of 5 gives 300 minutes.
                int RecoverTime = remaining * 60;

                string str = "Your BP: {0}/{1}\n\nYou need to wait {2} minutes or at {3} for your BP to fully recover.\n\nSet alarm {2} minutes from now?\n";
                string message = string.Format(str, currentAP.ToString(), maximumAP.ToString(), RecoverTime.ToString(), DateTime.Now.AddMinutes(RecoverTime).ToString("hh:mm tt"));


                // A failure while building or showing the dialog is caught and dropped, leaving
                // the click without a visible result.
                try
                {
                    Android.App.AlertDialog.Builder alertDialog = new Android.App.AlertDialog.Builder(Activity);
                    alertDialog.SetTitle("Set Alarm");
                    alertDialog.SetMessage(message);
                    // Set Alarm is the negative button and Cancel the positive one; each handler
                    // disposes the builder.
                    alertDialog.SetNegativeButton("Set Alarm", (senderAlert, args) =>
                    {
                        alertDialog.Dispose();

                        MyHelperClass.interstitialAdIncrement(FragmentManager);
                        // Passes 1 for BP, where the AP timer passes 0 for its alarm.
                        NotificationHelperClass.showNotificationAlarm(Activity, 1, DateTime.Now.AddMinutes(RecoverTime), "FGO2 Helper Notification", "Battle Points is fully recovered!");
                        // The invariant culture keeps the day and month names in English whatever
                        // the device language.
                        MyHelperClass.alertDialogShow("Notice", "Alarm set " + RecoverTime.ToString() + " minutes from now\n\n" + DateTime.Now.AddMinutes(RecoverTime).ToString("dddd, MMMM dd 'at' hh:mm tt", CultureInfo.InvariantCulture), Activity);

                        // Saves a time from a fresh DateTime.Now, a moment later than the one
                        // scheduled above.
                        saveDateTimeSharedPref(DateTime.Now.AddMinutes(RecoverTime));

                    });
                    alertDialog.SetPositiveButton("Cancel", (senderAlert, args) =>
                    {
                        alertDialog.Dispose();
                    });
                    alertDialog.Show();
                }
                catch (Exception)
                {

                }
            }
            else
            {
                MyHelperClass.msgBoxLong("Current BP must be lower than Maximum BP");
                return;
            }
        }
        #endregion

        #region Shared Preferences
        /// <summary>
        /// Writes under alarmTimeBP, beside the AP timer's alarmTimeAP in the same MyAlarm
        /// preferences, then updates tvNextAlarm.
        /// </summary>
        private void saveDateTimeSharedPref(DateTime dateVal)
        {
            ISharedPreferences sm = Application.Context.GetSharedPreferences("MyAlarm", FileCreationMode.Private);
            ISharedPreferencesEditor edSm = sm.Edit();
            // The invariant culture keeps the stored text readable by loadDateTimeSharedPref after
            // the device language changes.
            edSm.PutString("alarmTimeBP", dateVal.ToString(CultureInfo.InvariantCulture));
            edSm.Commit();

            TimeSpan TS = dateVal.Subtract(DateTime.Now);
            // Rounded to the nearest minute, halves to even: 179.6 minutes shows as 180.
            int diff = Convert.ToInt32(TS.TotalMinutes);
            tvNextAlarm.Text = "Next Alarm:\n" + dateVal.ToString("dddd, MMMM dd 'at' hh:mm tt", CultureInfo.InvariantCulture) + "\n\nBP will be fully recovered within " + diff.ToString() + " minutes";
        }

        private void loadDateTimeSharedPref()
        {
            ISharedPreferences sm = Application.Context.GetSharedPreferences("MyAlarm", FileCreationMode.Private);
            // With nothing saved, the default of ten years ago parses to a past time and the alarm
            // reads as not set.
            string strDateTime = sm.GetString("alarmTimeBP", DateTime.Now.AddYears(-10).ToString(CultureInfo.InvariantCulture));
            // A value that does not parse, such as one saved in another culture's format, gives
            // DateTime.MinValue, which also reads as not set.
            DateTime.TryParse(strDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTime);

            TimeSpan TS = dateTime.Subtract(DateTime.Now);
            // Only shown in the branch where the time is ahead, so the displayed value is positive
            // there.
            int diff = Convert.ToInt32(TS.TotalMinutes);

            // Strictly later than now; a saved time equal to now reads as not set.
            if (DateTime.Now < dateTime)
            {
                // Schedules again on each view creation while the saved time is ahead, with the
                // same id 1 as the Set Alarm path.
                NotificationHelperClass.showNotificationAlarm(Activity, 1, dateTime, "FGO2 Helper Notification", "Battle Points is fully recovered!");
                tvNextAlarm.Text = "Next Alarm:\n" + dateTime.ToString("dddd, MMMM dd 'at' hh:mm tt", CultureInfo.InvariantCulture) + "\n\nBP will be fully recovered within " + diff.ToString() + " minutes";
            }
            else
            {
                tvNextAlarm.Text = "Alarm is not set";
            }
        }
        #endregion
    }
}
