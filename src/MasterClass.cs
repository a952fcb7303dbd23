/*
 * Holds material data and shows material drop entries in a list. MaterialClass wraps a list of
 * FGOMaterial records, each with a name, five string fields, an int and an image string.
 * MaterialListClass is one list row with area, quest, AP, drop rate and a sort key.
 * MaterialListListViewAdapter binds a list of those rows to a four-column row layout, recycling
 * views and hiding every column of a row whose area is empty.
 */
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

    class MaterialListListViewAdapter : BaseAdapter<MaterialListClass> {
        private List<MaterialListClass> mItems;
        private Context mContext;

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so Count and the indexer report
        /// whatever that list holds when the list view asks.
        /// </summary>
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

        /// <summary>
        /// Ids are positions, so an id follows its position rather than its item when the list
        /// changes.
        /// </summary>
        public override long GetItemId(int position) {
            return position;
        }

        public override MaterialListClass this[int position] {
            get {
                return mItems[position];
            }
        }

        #endregion

        /// <summary>
        /// Reuses convertView when the list view supplies one and inflates a new row otherwise. The
        /// row is inflated with no parent, so nothing attaches it here and the list view adds it
        /// itself.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) {
            View row = convertView;
            if (row == null) {
                row = LayoutInflater.From(mContext).Inflate(
                    Resource.Layout.MaterialListLayout, null, false);
            }

            TextView tvCol1Title = row.FindViewById<TextView>(Resource.Id.tv_material_col1_title);
            TextView tvCol2Title = row.FindViewById<TextView>(Resource.Id.tv_material_col2_title);
            TextView tvCol3Title = row.FindViewById<TextView>(Resource.Id.tv_material_col3_title);
            TextView tvCol4Title = row.FindViewById<TextView>(Resource.Id.tv_material_col4_title);
            TextView tvCol1 = row.FindViewById<TextView>(Resource.Id.tv_material_col1);
            TextView tvCol2 = row.FindViewById<TextView>(Resource.Id.tv_material_col2);
            TextView tvCol3 = row.FindViewById<TextView>(Resource.Id.tv_material_col3);
            TextView tvCol4 = row.FindViewById<TextView>(Resource.Id.tv_material_col4);

            // Visibility is set in both branches because a recycled row may still carry the state
            // of the row it showed before. Invisible keeps the space, so an empty-area row stays
            // as tall as the others and acts as a gap. Only the empty string takes this branch; a
            // null area still shows the row.
            if (mItems[position].materialArea == "") {
                tvCol1Title.Visibility = ViewStates.Invisible;
                tvCol2Title.Visibility = ViewStates.Invisible;
                tvCol3Title.Visibility = ViewStates.Invisible;
                tvCol4Title.Visibility = ViewStates.Invisible;
                tvCol1.Visibility = ViewStates.Invisible;
                tvCol2.Visibility = ViewStates.Invisible;
                tvCol3.Visibility = ViewStates.Invisible;
                tvCol4.Visibility = ViewStates.Invisible;
            } else {
                tvCol1Title.Visibility = ViewStates.Visible;
                tvCol2Title.Visibility = ViewStates.Visible;
                tvCol3Title.Visibility = ViewStates.Visible;
                tvCol4Title.Visibility = ViewStates.Visible;
                tvCol1.Visibility = ViewStates.Visible;
                tvCol2.Visibility = ViewStates.Visible;
                tvCol3.Visibility = ViewStates.Visible;
                tvCol4.Visibility = ViewStates.Visible;
            }

            // Text is set even on hidden rows. AP and drop rate go through removeZeroInFront, and
            // " %" is appended to the drop rate after that.
            tvCol1.Text = mItems[position].materialArea;
            tvCol2.Text = mItems[position].materialQuest;
            tvCol3.Text = MyHelperClass.removeZeroInFront(mItems[position].materialAPUsed);
            tvCol4.Text = MyHelperClass.removeZeroInFront(mItems[position].materialDropRate) + " %";

            return row;
        }
    }
}
