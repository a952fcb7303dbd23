// Stand-in for Google Play Services Ads: a plain stand-in with no ad network. An ad loads only while
// the device is online: the banner shows once loaded; an interstitial is loaded on the main loop, shown
// over the app until closed, and closing it tells its AdListener.
using Android.Content;
using Android.Views;
using StandIn;

namespace Android.Gms.Ads
{
    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdClosed() { }
    }

    public class AdView : View
    {
        bool loaded;
        public AdView(Context c) : base(c) { }
        public void LoadAd(AdRequest request) { loaded = Device.Online; }
        public void Pause() { }
        public void Resume() { }
        public void Destroy() { loaded = false; }
        internal override string Describe() => loaded ? "[banner ad]" : "[banner ad: not loaded]";
    }

    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context) { }

        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request)
        {
            if (AdUnitId == null) throw new Java.Lang.IllegalStateException("The ad unit ID must be set on InterstitialAd before loadAd is called.");
            if (Device.Online) Device.Loop.Enqueue(() => IsLoaded = true);
            else Device.Log("interstitial ad failed to load: no network");
        }

        public void Show()
        {
            if (!IsLoaded) { Device.Log("interstitial not ready"); return; }
            IsLoaded = false;
            Device.Interstitial = this;
        }

        internal void Close()
        {
            Device.Interstitial = null;
            AdListener?.OnAdClosed();
        }
    }
}
