/*
 * Posts local notifications and schedules them for later. showNotificationBasic and
 * showNotificationRunActivity share one static Notification.Builder and NotificationManager. The
 * builder exists only after showNotificationBasic has run once; until then
 * showNotificationRunActivity builds each notification from scratch. showNotificationAlarm puts
 * title, message and ID in a broadcast intent for AlarmManager. At the set time AlarmReceiver
 * reads them back and posts a notification that opens MainActivity, on Android O and later on a
 * channel whose ID is the package name.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Android.Media;
using Android.Support.V4.App;



namespace FGO_Helper
{
    public class NotificationHelperClass : Activity
    {
        /// <summary>
        /// Created by the first showNotificationBasic call and kept for the process. Later calls
        /// change only the title and text, so the defaults, icon and auto-cancel from the first
        /// call stay in effect.
        /// </summary>
        static Notification.Builder builder;
        static NotificationManager notificationManager;

        /// <summary>
        /// Notify replaces any shown notification with the same ID, so reusing an ID updates that
        /// notification in place.
        /// </summary>
        public static void showNotificationBasic(Android.Content.Context appContext, int notificationID, string Title, string Message)
        {
            if (builder == null)
            {
                builder = new Notification.Builder(appContext)
                    .SetContentTitle(Title)
                    .SetContentText(Message)
                    .SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Lights)
                    .SetSmallIcon(Resource.Drawable.notif_icon)
                    .SetAutoCancel(true);

                //get notification manager
                notificationManager = appContext.GetSystemService(Context.NotificationService) as NotificationManager;

                // From Android O onward, a notification needs a channel: the same one that
                // showNotificationRunActivity uses.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    notificationManager.CreateNotificationChannel(new NotificationChannel(appContext.PackageName, "FGOHelper Urgent", NotificationImportance.High));
                    builder.SetChannelId(appContext.PackageName);
                }
            }
            else
            {
                // A content intent that showNotificationRunActivity set on the shared builder
                // stays on it, so a later basic notification has the same tap action.
                builder.SetContentTitle(Title);
                builder.SetContentText(Message);
            }

            //build notification
            Notification notification = builder.Build();

            //show notification
            notificationManager.Notify(notificationID, notification);
        }

        public static void showNotificationRunActivity(Android.Content.Context appContext, int notificationID, string Title, string Message, Intent intent)
        {
            // notificationID is also the request code, so different IDs get separate pending
            // intents; OneShot lets each one be sent only once.
            PendingIntent pendingIntent = PendingIntent.GetActivity(appContext, notificationID, intent, PendingIntentFlags.OneShot);

            if (builder == null)
            {
                //build notification
                Notification notification;

                // Before O there are no channels, so sound and lights come from SetDefaults on the
                // notification itself.
                if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                {
                    //build notification
                    notification = new Notification.Builder(appContext)
                        .SetContentIntent(pendingIntent)
                        .SetContentTitle(Title)
                        .SetContentText(Message)
                        .SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Lights)
                        .SetSmallIcon(Resource.Drawable.notif_icon)
                        .SetAutoCancel(true)
                        .Build();
                }
                else
                {
                    var channelId = appContext.PackageName;

                    // Vibration, lights, sound and public lock-screen visibility are set on the
                    // channel. If a channel with this ID already exists, for example from
                    // showNotificationBasic, creating it again does not change those settings.
                    var notificationChannel = new NotificationChannel(channelId, "FGOHelper Urgent", NotificationImportance.High)
                    {
                        LockscreenVisibility = NotificationVisibility.Public
                    };
                    notificationChannel.EnableVibration(true);
                    notificationChannel.EnableLights(true);
                    notificationChannel.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification), new AudioAttributes.Builder().SetUsage(AudioUsageKind.Notification).Build());

                    // The manager goes into the shared static field, and both branches fetch it
                    // once more before Notify.
                    notificationManager = (NotificationManager)appContext.GetSystemService(Context.NotificationService);
                    notificationManager.CreateNotificationChannel(notificationChannel);

                    //build notification
                    notification = new Notification.Builder(appContext)
                        .SetChannelId(channelId)
                        .SetContentTitle(Title)
                        .SetContentText(Message)
                        .SetAutoCancel(true) // dismiss the notification from the notification area when the user clicks on it
                        .SetSmallIcon(Resource.Drawable.notif_icon) // Set the notification smallIcon                           
                        .SetContentIntent(pendingIntent) //ping activity
                        .Build();
                }

                //get notification manager
                notificationManager = appContext.GetSystemService(Context.NotificationService) as NotificationManager;

                //show notification
                notificationManager.Notify(notificationID, notification);
            }
            else
            {
                // This path reuses the shared builder, with the channel that showNotificationBasic
                // gave it on O and later.
                builder.SetContentIntent(pendingIntent);
                builder.SetContentTitle(Title);
                builder.SetContentText(Message);

                //build notification
                Notification notification = builder.Build();

                //show notification
                notificationManager.Notify(notificationID, notification);
            }

        }

        public static void showNotificationAlarm(Android.Content.Context appContext, int notificationID, DateTime dateTime, string Title, string Message)
        {
            // The alarm carries title, message and ID as extras, because AlarmReceiver rebuilds
            // the notification from these alone.
            Intent intent = new Intent(appContext, typeof(AlarmReceiver));
            intent.PutExtra("title", Title);
            intent.PutExtra("message", Message);
            intent.PutExtra("notificationID", notificationID);
            // With UpdateCurrent and notificationID as request code, scheduling again with the
            // same ID updates the extras. AlarmManager.Set with a matching pending intent replaces
            // the earlier alarm, so each ID has at most one pending alarm.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(appContext, notificationID, intent, PendingIntentFlags.UpdateCurrent);

            AlarmManager alarmManager = (AlarmManager)appContext.GetSystemService(Context.AlarmService);
            
            //fix the System Time Zone to Correctly Run the Notification
            DateTime utcDateTime = TimeZoneInfo.ConvertTimeToUtc(dateTime);
            // epochOffset is the offset from year 1 to 1970-01-01. Subtracting it turns .NET ticks
            // into time since the Unix epoch.
            TimeSpan epochOffset = new DateTime(1970, 1, 1) - DateTime.MinValue;
            // Example: a UTC time of 1970-01-01 00:00:01 is 10,000,000 ticks after the shift, and
            // dividing by 10,000 ticks per millisecond gives 1000 ms, the epoch milliseconds that
            // RTC alarms take.
            long milliSecSinceEpoch = utcDateTime.AddSeconds(-1 * epochOffset.TotalSeconds).Ticks / TimeSpan.TicksPerMillisecond;

            // RtcWakeup uses wall-clock time and wakes the device if it is asleep; alarms set this
            // way are cleared when the device reboots.
            alarmManager.Set(AlarmType.RtcWakeup, milliSecSinceEpoch, pendingIntent);
        }
    }

    /// <summary>
    /// Enabled = true registers the receiver in the generated manifest, so the explicit alarm
    /// intent can reach it.
    /// </summary>
    [BroadcastReceiver(Enabled = true)]
    public class AlarmReceiver : BroadcastReceiver
    {
        /// <summary>
        /// A missing notificationID extra reads as 0.
        /// </summary>
        public override void OnReceive(Android.Content.Context context, Intent intent)
        {
            string title = intent.GetStringExtra("title");
            string message = intent.GetStringExtra("message");
            int notificationID = intent.GetIntExtra("notificationID", 0);


            Intent newIntent = new Intent(context, typeof(MainActivity));

            PendingIntent pendingIntent = PendingIntent.GetActivity(context, notificationID, newIntent, PendingIntentFlags.CancelCurrent);

            // A new MainActivity intent is passed, and showNotificationRunActivity wraps it in a
            // OneShot pending intent keyed by the same ID.
            NotificationHelperClass.showNotificationRunActivity(context, notificationID, title, message, new Intent(context, typeof(MainActivity)));
        }
    }

    

}
