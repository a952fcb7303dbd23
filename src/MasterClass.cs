using System.Collections.Generic;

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
    /// Root shape for JSON deserialization. The FGOMaterial property has to match the JSON key;
    /// Newtonsoft matches names case-insensitively by default.
    /// </summary>
    public class MaterialClass {
        public List<FGOMaterial> FGOMaterial { get; set; }
    }

    public class FGOMaterial {
        public string Name { get; set; }
        public string R1 { get; set; }
        public string R2 { get; set; }
        public string R3 { get; set; }
        public string R4 { get; set; }
        public string R5 { get; set; }
        /// <summary>
        /// Col is an int, so a JSON value that is not an integer makes deserialization fail.
        /// </summary>
        public int Col { get; set; }
        public string MatImage { get; set; }
    }

    class MaterialListClass {
        public string materialArea { get; set; }
        public string materialQuest { get; set; }
        public string materialAPUsed { get; set; }
        public string materialDropRate { get; set; }
        public int materialSort { get; set; }
    }

    /// <summary>
    /// Keeps a reference to the caller's list, not a copy. Changes to that list only appear after
    /// NotifyDataSetChanged.
    /// </summary>
    class MaterialListListViewAdapter : BaseAdapter<MaterialListClass> {
        private List<MaterialListClass> mItems;
        private Context mContext;

        public MaterialListListViewAdapter(Context context, List<MaterialListClass> items) {
            mItems = items;
            mContext = context;
        }

        #region implement member

        public override int Count {
            get {
                return mItems.Count;
            }
        }

        public override long GetItemId(int position) {
            // The position doubles as the id, so ids are not stable when the list changes.
            return position;
        }

        public override MaterialListClass this[int position] {
            get {
                return mItems[position];
            }
        }

        #endregion

        public override View GetView(int position, View convertView, ViewGroup parent) {
            View _view = convertView;
            // Rows are recycled. A reused row keeps the visibility and text it had before until it
            // is set below.
            if (_view == null) {
                _view = LayoutInflater.From(mContext).Inflate(
                    Resource.Layout.MaterialListLayout, null, false);
            }

            TextView t1Col2 = _view.FindViewById<TextView>(Resource.Id.tv_material_col1_title);
            TextView t2Col2 = _view.FindViewById<TextView>(Resource.Id.tv_material_col2_title);
            TextView t3Col2 = _view.FindViewById<TextView>(Resource.Id.tv_material_col3_title);
            TextView t4Col2 = _view.FindViewById<TextView>(Resource.Id.tv_material_col4_title);
            TextView aCol2 = _view.FindViewById<TextView>(Resource.Id.tv_material_col1);
            TextView bCol2 = _view.FindViewById<TextView>(Resource.Id.tv_material_col2);
            TextView cCol2 = _view.FindViewById<TextView>(Resource.Id.tv_material_col3);
            TextView dCol2 = _view.FindViewById<TextView>(Resource.Id.tv_material_col4);

            // Visibility is set in both branches because recycled rows carry over their old state.
            // Invisible rather than Gone keeps the row height, so an entry with an empty area acts
            // as a blank spacer. Only an exact "" hides the row; a null area is shown.
            if (mItems[position].materialArea == "") {
                t1Col2.Visibility = ViewStates.Invisible;
                t2Col2.Visibility = ViewStates.Invisible;
                t3Col2.Visibility = ViewStates.Invisible;
                t4Col2.Visibility = ViewStates.Invisible;
                aCol2.Visibility = ViewStates.Invisible;
                bCol2.Visibility = ViewStates.Invisible;
                cCol2.Visibility = ViewStates.Invisible;
                dCol2.Visibility = ViewStates.Invisible;
            } else {
                t1Col2.Visibility = ViewStates.Visible;
                t2Col2.Visibility = ViewStates.Visible;
                t3Col2.Visibility = ViewStates.Visible;
                t4Col2.Visibility = ViewStates.Visible;
                aCol2.Visibility = ViewStates.Visible;
                bCol2.Visibility = ViewStates.Visible;
                cCol2.Visibility = ViewStates.Visible;
                dCol2.Visibility = ViewStates.Visible;
            }

            aCol2.Text = mItems[position].materialArea;
            bCol2.Text = mItems[position].materialQuest;
            cCol2.Text = MyHelperClass.removeZeroInFront(mItems[position].materialAPUsed);
            // The " %" suffix is added to whatever removeZeroInFront returns. Text is assigned
            // even on hidden spacer rows.
            dCol2.Text = MyHelperClass.removeZeroInFront(mItems[position].materialDropRate) + " %";

            return _view;
        }
    }
}
