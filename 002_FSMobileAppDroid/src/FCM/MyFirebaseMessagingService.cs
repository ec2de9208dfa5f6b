using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Util;

using Firebase.Messaging;

namespace FSMobileApp.Droid.FCM
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        public override void OnMessageReceived(RemoteMessage message)
        {
            // The body comes from the notification payload; data-only messages leave it empty and
            // only the data payload carries content.
            string messageBody = message.GetNotification()?.Body ?? string.Empty;
            Log.Debug(TAG, "From: " + message.From);
            Log.Debug(TAG, "Notification Message Body: " + messageBody);
            // Data payload is forwarded whole; the notification tap hands each key/value to
            // MainActivity as an intent extra.
            SendNotification(messageBody, message.Data);
        }
        void SendNotification(string messageBody, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop brings an existing MainActivity forward instead of stacking a new one above
            // it.
            intent.AddFlags(ActivityFlags.ClearTop);
            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            // The same request code is reused for every message, so with UpdateCurrent each new
            // notification replaces the previous pending intent's extras.
            var pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

            var notificationBuilder = new Android.Support.V4.App.NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.logo_smaller)
                .SetContentTitle("Field Service")
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            var notificationManager = Android.Support.V4.App.NotificationManagerCompat.From(this);
            // A fixed notification id means each new message overwrites the one already shown
            // rather than adding another.
            notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
        }
    }
}
