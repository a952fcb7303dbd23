/*
 * Backs the settings page: OnCreateView inflates its layout, looks up three buttons and five image
 * views by id, and subscribes each one to its own click handler. Rating and sharing are handed to
 * MyHelperClass. Three of the image views open a fixed web address through a view intent, so the
 * system picks the app that displays it. The handlers keep no state, and the fields only hold view
 * references from the latest inflation.
 */
using System;

using System.Net.Http;
using Newtonsoft.Json;
using HtmlAgilityPack;

using Android.OS;
using Android.Media;
using Android.App;
using Android.Support.V4.App;
using Android.Graphics;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Nfc;
using Android.Webkit;
using Android.Support.V4.View;
using Android.Support.V7.Cardview;
using Android.Util;
using Android.Provider;
using Android.Preferences;
using Android.Gms.Ads;
using Android.Gms.Ads.Reward;
using Android.Gms.Ads.Formats;

using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace FGO_Helper {
    /// <summary>
    /// MainActivity adds this page lazily to its own container, hides it along with the other
    /// pages, and turns the banner ad off while it is shown.
    /// </summary>
    public class FragmentSettings : Android.App.Fragment {
        /// <summary>
        /// These references are reassigned on every OnCreateView, so after the view is recreated
        /// they point at the new layout's views.
        /// </summary>
        private Button btnRateUs;
        private Button btnShare;
        private Button btnRemoveAds;
        private ImageView ivFacebook;
        private ImageView ivTwitter;
        private ImageView ivInstagram;
        private ImageView ivPayPal;
        private ImageView ivPatreon;

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState) {
            // attachToRoot is false because the fragment manager attaches the returned view to the
            // container itself.
            View view = inflater.Inflate(Resource.Layout.SettingsFragment, container, false);

            btnRateUs = view.FindViewById<Button>(Resource.Id.btnRate);
            btnShare = view.FindViewById<Button>(Resource.Id.btnShare);
            btnRemoveAds = view.FindViewById<Button>(Resource.Id.btnRemoveAds);

            ivFacebook = view.FindViewById<ImageView>(Resource.Id.imageViewFacebook);
            ivTwitter = view.FindViewById<ImageView>(Resource.Id.imageViewTwitter);
            ivInstagram = view.FindViewById<ImageView>(Resource.Id.imageViewInstagram);
            ivPayPal = view.FindViewById<ImageView>(Resource.Id.imageViewPayPal);
            ivPatreon = view.FindViewById<ImageView>(Resource.Id.imageViewPatreon);

            // Handlers are attached once per inflation, and each inflation creates fresh views, so
            // no view gets the same handler twice.
            btnRateUs.Click += BtnRateUs_Click;
            btnShare.Click += BtnShare_Click;
            btnRemoveAds.Click += BtnRemoveAds_Click;
            ivFacebook.Click += IvFacebook_Click;
            ivTwitter.Click += IvTwitter_Click;
            ivInstagram.Click += IvInstagram_Click;
            ivPayPal.Click += IvPayPal_Click;
            ivPatreon.Click += IvPatreon_Click;

            return view;
        }

        private void BtnRateUs_Click(object sender, EventArgs e) {
            MyHelperClass.rateTheApp();
        }

        private void BtnShare_Click(object sender, EventArgs e) {
            // The hosting activity is passed as the context for sharing, together with the fixed
            // message text.
            MyHelperClass.shareApp(this.Activity, 
                "Check out this app for Fate/Grand Order Player! #FGO #FateGrandOrder");
        }

        private void BtnRemoveAds_Click(object sender, EventArgs e) {
            
        }

        private void IvFacebook_Click(object sender, EventArgs e) {
            // Intent.ActionView with an https URI lets the system choose the app that handles the
            // link; the next two handlers use the same three steps.
            var uri = Android.Net.Uri.Parse("https://www.facebook.com/sampleapp/");
            var intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        private void IvTwitter_Click(object sender, EventArgs e) {
            var uri = Android.Net.Uri.Parse("https://twitter.com/SampleApp");
            var intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        private void IvInstagram_Click(object sender, EventArgs e) {
            var uri = Android.Net.Uri.Parse("https://www.instagram.com/sample.app/");
            var intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        private void IvPayPal_Click(object sender, EventArgs e) {
            
        }

        private void IvPatreon_Click(object sender, EventArgs e) {
            
        }
    }
} 
