// Stand-in for Mono.Android's Java binding base types and for the namespaces that src/ names in a
// using but calls nothing from (each holds one empty type so that the namespace exists).
namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        /// <summary>
        /// This does nothing here, whereas Mono.Android's Java.Lang.Object.Dispose releases the
        /// object's handle to its Java peer.
        /// </summary>
        public void Dispose() { }
    }

    public class IllegalStateException : System.InvalidOperationException
    {
        public IllegalStateException(string message) : base(message) { }
    }
}

namespace Java.Net { public class URL { } }
namespace Android.Runtime { public static class JNIEnv { } }
namespace Android.Util { public static class Log { } }
namespace Android.Graphics { public class Bitmap { } }
namespace Android.Database.Sqlite { public class SQLiteDatabase { } }
namespace Android.Net.Wifi { public class WifiManager { } }
namespace Android.Nfc { public class NfcAdapter { } }
namespace Android.Webkit { public class WebView { } }
namespace Android.Provider { public static class Settings { } }
namespace Android.Preferences { public static class PreferenceManager { } }
namespace Android.Text.Style { public class URLSpan { } }
namespace Android.Views.InputMethods { public class InputMethodManager { } }
namespace Android.Gms.Ads.Formats { public class NativeAd { } }
namespace Android.Gms.Ads.Reward { public interface IRewardItem { } }
namespace Android.Support.V4.App { public class NotificationManagerCompat { } }
namespace Android.Support.V4.Util { public static class ObjectsCompat { } }
namespace Android.Support.V4.View { public class ViewPager { } }
namespace Android.Support.V7.Cardview { public static class CardViewCompat { } }
namespace Android.Support.V7.Widget { public class RecyclerView { } }
namespace Android.App
{
    public class ActionBar { }
    public class DatePickerDialog { }
    public class TimePickerDialog { }
    public class ProgressDialog { }
}
namespace Android.Content { public class ClipData { } }
