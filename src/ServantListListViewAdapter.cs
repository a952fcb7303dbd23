/*
 * Adapts a list of ServantListClass items for a list view. Count and the indexer read the list
 * handed to the constructor, and each item's id is its position. GetView fills a recycled or newly
 * inflated row with the servant's thumbnail, name, class and rarity.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Square.Picasso;
using System.Collections.Generic;

namespace FGO_Helper
{
    /// <summary>
    /// List adapter that binds servant rows to the ServantList_row layout.
    /// </summary>
    class ServantListListViewAdapter : BaseAdapter<ServantListClass>
    {
        /// <summary>
        /// Held by reference, not copied: later changes to the caller's list reach the view only
        /// once NotifyDataSetChanged is called.
        /// </summary>
        private List<ServantListClass> mItems;
        private Context mContext;

        public ServantListListViewAdapter(Context context, List<ServantListClass> items)
        {
            mItems = items;

            mContext = context;
        }

        public override int Count
        {
            get { return mItems.Count; }
        }

        public override long GetItemId(int position)
        {
            // Ids are positions, so an item's id changes when the list is reordered.
            return position;
        }

        public override ServantListClass this[int position]
        {
            get { return mItems[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;

            // Rows are recycled, so inflate only when no view is passed in.
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.ServantList_row, null, false);
            }

            ImageView ivThumbnail = row.FindViewById<ImageView>(Resource.Id.ivServantThumbnail);
            TextView tvName = row.FindViewById<TextView>(Resource.Id.tvServantNameList);
            TextView tvClass = row.FindViewById<TextView>(Resource.Id.tvServantClassList);
            TextView tvRarity = row.FindViewById<TextView>(Resource.Id.tvServantRarityList);

            // Picasso cancels any earlier request into the same ImageView, so a recycled row does
            // not go on loading the previous servant's picture.
            Picasso.With(Application.Context).Load(mItems[position].servantThumbnail).Into(ivThumbnail);

            tvName.Text = mItems[position].servantNameUS;
            tvClass.Text = "Class: " + mItems[position].servantClass;
            tvRarity.Text = "Rarity: " + mItems[position].servantRarity;

            return row;
        }
    }
}
