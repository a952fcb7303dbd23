/*
 * Shows mystic code skill rows in a list. MysticCodeListClass holds the texts of one row. The
 * adapter inflates or reuses an mc_list_item view and fills its four text views from the item at
 * the given position. It keeps a reference to the list it was given rather than a copy.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace FGO_Helper
{
    class MysticCodeListClass
    {
        public string MCSkillName { get; set; }
        public string MCSkillDescription { get; set; }
        public string MCSkillLevel1 { get; set; }
        public string MCSkillLevel10 { get; set; }
        public string MCImageMale { get; set; }
        public string MCImageFemale { get; set; }
    }


    class MysticCodeListListViewAdapter : BaseAdapter<MysticCodeListClass>
    {
        List<MysticCodeListClass> mItems;
        Context mContext;

        public MysticCodeListListViewAdapter(Context context, List<MysticCodeListClass> items) : base()
        {
            mItems = items;
            mContext = context;
        }

        public override int Count
        {
            get
            {
                return mItems.Count;
            }
        }

        /// <summary>
        /// The position doubles as the item ID, so an item's ID changes if the list order changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override MysticCodeListClass this[int position]
        {
            get
            {
                return mItems[position];
            }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            // convertView is a recycled row when the list view offers one; a new row is inflated
            // only when it does not.
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.mc_list_item, null, false);
            }

            TextView mcSkillName = row.FindViewById<TextView>(Resource.Id.mcSkillName);
            TextView mcSkillDescription = row.FindViewById<TextView>(Resource.Id.mcSkillDescription);
            TextView mcSkillLevel1 = row.FindViewById<TextView>(Resource.Id.mcSkillLevel1);
            TextView mcSkillLevel10 = row.FindViewById<TextView>(Resource.Id.mcSkillLevel10);

            // An empty skill name hides all four texts with Invisible, which still keeps the row's
            // space. The else branch sets them back to Visible because a recycled row may arrive
            // hidden.
            if (mItems[position].MCSkillName == "")
            {
                mcSkillName.Visibility = ViewStates.Invisible;
                mcSkillDescription.Visibility = ViewStates.Invisible;
                mcSkillLevel1.Visibility = ViewStates.Invisible;
                mcSkillLevel10.Visibility = ViewStates.Invisible;
            }
            else {
                mcSkillName.Visibility = ViewStates.Visible;
                mcSkillDescription.Visibility = ViewStates.Visible;
                mcSkillLevel1.Visibility = ViewStates.Visible;
                mcSkillLevel10.Visibility = ViewStates.Visible;
            }
            

            mcSkillName.Text = mItems[position].MCSkillName;
            mcSkillDescription.Text = mItems[position].MCSkillDescription;
            // The level labels get their prefixes even on hidden rows, so hidden rows still hold
            // "Level 1: " and "Level 10: " text.
            mcSkillLevel1.Text = "Level 1: " + mItems[position].MCSkillLevel1;
            mcSkillLevel10.Text = "Level 10: " + mItems[position].MCSkillLevel10;

            return row;
        }
    }
}
