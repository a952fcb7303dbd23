/*
 * Hosts a banner ad and an interstitial ad, and shows the interstitial once a counter kept in the
 * AdsData preferences reaches maxInterstitialAdCtr. OnCreateView calls loadAd, which loads the
 * banner and creates the interstitial; the interstitial's first load request comes from OnResume,
 * and each later one from the listener after an ad is closed. The two increment methods add to the
 * stored counter, then either show the ad and reset the counter to zero when one is loaded, or
 * store the maximum so the next increment tries again. The static fields are shared by all
 * instances and mirror the latest counter and whether an interstitial is open.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Gms.Ads;
using Android.Util;
using Android.Support.V7.App;
using System.Timers;
using Android.Content;

namespace FGO_Helper
{
    public class FragmentAdMob : Fragment
    {
        /// <summary>
        /// Static, so the threshold, the counter copy and the closed flag are shared by every
        /// FragmentAdMob instance.
        /// </summary>
        public static int maxInterstitialAdCtr = 5;
        public static bool isInterstitialAdClosed = true;
        /// <summary>
        /// Holds the value after the last increment, before any reset to zero; getInterstitialAdCtr
        /// returns it.
        /// </summary>
        public static int interstitialAdCurrentCtr = 0;

        protected AdView mAdView;
        protected InterstitialAd mInterstitialAd;
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_admob, container, false);
            loadAd(view);
            return view;
        }

        private void loadAd(View v)
        {
            // Banner Ad
            mAdView = v.FindViewById<AdView>(Resource.Id.adView);
            var adRequest = new AdRequest.Builder().Build();
            mAdView.LoadAd(adRequest);

            // Interstitial Ad
            mInterstitialAd = new InterstitialAd(Application.Context);
            // The unit id is set here, before any load request, which RequestNewInterstitial makes
            // later.
            mInterstitialAd.AdUnitId = GetString(Resource.String.AdInterstitial_RealID);
            // The listener requests a new ad each time one is closed.
            mInterstitialAd.AdListener = new AdListener(this);
        }

        /// <summary>
        /// Works only after OnCreateView has assigned mAdView.
        /// </summary>
        public void setBannerVisibility(ViewStates v)
        {
            mAdView.Visibility = v;
        }

        public void loadInterstitialAd()
        {
            // Marks the ad as open before showing it; OnAdClosed sets the flag back to true.
            isInterstitialAdClosed = false;
            mInterstitialAd.Show();
        }

        public void incrementInterstitialAdCounter()
        {
            ISharedPreferences sm = Application.Context.GetSharedPreferences("AdsData", FileCreationMode.Private);
            ISharedPreferencesEditor edsm = sm.Edit();
            int val = sm.GetInt("InterstitialAdCtr", 0);

            // A negative stored value is taken as one step below the maximum, so this increment
            // reaches it: with max 5, -3 becomes 4, then 5, and the ad is due.
            if (val < 0)
            {
                val = maxInterstitialAdCtr - 1;
            }

            val++;
            interstitialAdCurrentCtr = val;
            // With max 5, a stored 4 becomes 5 and triggers the ad, while a stored 2 becomes 3 and
            // is saved.
            if (val >= maxInterstitialAdCtr)
            {
                if (mInterstitialAd.IsLoaded)
                {
                    loadInterstitialAd();
                    edsm.PutInt("InterstitialAdCtr", 0);
                }
                else
                {
                    // Storing the maximum keeps the ad due: the next increment gives 6, which
                    // still passes the check and tries again.
                    edsm.PutInt("InterstitialAdCtr", maxInterstitialAdCtr);
                }
            }
            else
            {
                edsm.PutInt("InterstitialAdCtr", val);
            }
            // Writes whichever value the branches chose; the ad is shown before this write.
            edsm.Commit();
        }

        /// <summary>
        /// Same rules as incrementInterstitialAdCounter but adds val instead of one: with max 5, a
        /// stored 2 plus 4 gives 6, which triggers the ad.
        /// </summary>
        public void incrementInterstitialAdCounterCtr(int val)
        {
            ISharedPreferences sm = Application.Context.GetSharedPreferences("AdsData", FileCreationMode.Private);
            ISharedPreferencesEditor edsm = sm.Edit();
            int oldVal = sm.GetInt("InterstitialAdCtr", 0);

            if (oldVal < 0)
            {
                oldVal = maxInterstitialAdCtr - 1;
            }

            oldVal += val;
            interstitialAdCurrentCtr = oldVal;
            if (oldVal >= maxInterstitialAdCtr)
            {
                if (mInterstitialAd.IsLoaded)
                {
                    loadInterstitialAd();
                    edsm.PutInt("InterstitialAdCtr", 0);
                }
                else
                {
                    edsm.PutInt("InterstitialAdCtr", maxInterstitialAdCtr);
                }
            }
            else
            {
                edsm.PutInt("InterstitialAdCtr", oldVal);
            }
            edsm.Commit();
        }

        public bool getIsInterstitialAdClosed()
        {
            return isInterstitialAdClosed;
        }

        public int getInterstitialAdCtr()
        {
            return interstitialAdCurrentCtr;
        }

        public int getMaxInterstitialAdCtr()
        {
            return maxInterstitialAdCtr;
        }

        /// <summary>
        /// Called from OnResume when no interstitial is loaded and from the listener after one
        /// closes.
        /// </summary>
        protected void RequestNewInterstitial()
        {
            var adRequest = new AdRequest.Builder().Build();
            mInterstitialAd.LoadAd(adRequest);
        }
        
        public override void OnPause()
        {
            // The null check covers a pause before OnCreateView has assigned the banner.
            if (mAdView != null)
            {
                mAdView.Pause();
            }
            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();
            if (mAdView != null)
            {
                mAdView.Resume();
            }

            // Requests an interstitial only if none is ready, so resuming does not replace a
            // loaded ad.
            if (!mInterstitialAd.IsLoaded)
            {
                RequestNewInterstitial();
            }
        }

        public override void OnDestroy()
        {
            if (mAdView != null)
            {
                mAdView.Destroy();
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Nested listener named like its base type; it keeps the fragment so it can request the
        /// next ad.
        /// </summary>
        private class AdListener : Android.Gms.Ads.AdListener
        {
            private FragmentAdMob that;

            public AdListener(FragmentAdMob t)
            {
                that = t;
            }

            public override void OnAdClosed()
            {
                // Resets the static flag that loadInterstitialAd cleared, then starts loading a
                // replacement.
                isInterstitialAdClosed = true;
                that.RequestNewInterstitial();
            }
        }
        /// <summary>
        /// Shows the interstitial on click only when one is loaded; it changes neither the counter
        /// nor the closed flag.
        /// </summary>
        private class OnClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private FragmentAdMob that;

            public OnClickListener(FragmentAdMob t)
            {
                that = t;
            }

            public void OnClick(View v)
            {
                if (that.mInterstitialAd.IsLoaded)
                {
                    that.mInterstitialAd.Show();
                }
            }
        }
    }
}
