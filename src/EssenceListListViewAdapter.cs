/*
 * Binds a list of EssenceListClass entries to list rows, each showing a thumbnail and frame loaded
 * through Picasso, the name, the rarity and, when a thumbnail is given, max ATK and HP. Rows are
 * recycled through convertView, so GetView sets every view it uses on each call instead of
 * trusting what the row held before. An entry whose thumbnail is the empty string gets blank
 * images and hidden stat texts.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Square.Picasso;
using System.Collections.Generic;

namespace FGO_Helper
{
    class EssenceListListViewAdapter : BaseAdapter<EssenceListClass>
    {
        /// <summary>
        /// The list passed in is stored as given; Count and the indexer read straight from it.
        /// </summary>
        private List<EssenceListClass> mItems;
        private Context mContext;

        public EssenceListListViewAdapter(Context context, List<EssenceListClass> items)
        {
            mItems = items;

            mContext = context;
        }

        public override int Count
        {
            get { return mItems.Count; }
        }

        /// <summary>
        /// The position doubles as the id, so an id follows the slot and not the entry.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override EssenceListClass this[int position]
        {
            get { return mItems[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;

            if (row == null)
            {
                // Inflated without attaching to a parent; the list view adds the returned row
                // itself.
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.EssenceList_row, null, false);
            }

            ImageView ivImage = row.FindViewById<ImageView>(Resource.Id.imageView);
            ImageView ivImageFrame = row.FindViewById<ImageView>(Resource.Id.imageViewFrame);

            TextView tvName = row.FindViewById<TextView>(Resource.Id.tvName);
            TextView tvRarity = row.FindViewById<TextView>(Resource.Id.tvRarity);
            TextView tvMaxAtk = row.FindViewById<TextView>(Resource.Id.tvAtk);
            TextView tvMaxHP = row.FindViewById<TextView>(Resource.Id.tvHP);

            if (mItems[position].essenceThumbnailImage != "")
            {
                Picasso.With(Application.Context).Load(mItems[position].essenceThumbnailImage).Into(ivImage);
                Picasso.With(Application.Context).Load(mItems[position].essenceThumbnailFrame).Into(ivImageFrame);
                // Visibility is set in both branches because a recycled row may still carry the
                // hidden state of an entry without a thumbnail.
                tvMaxAtk.Visibility = ViewStates.Visible;
                tvMaxHP.Visibility = ViewStates.Visible;
            }
            else
            {
                // A load still pending for the recycled row is cancelled, so it cannot overwrite
                // the blank.
                Picasso.With(Application.Context).CancelRequest(ivImage);
                Picasso.With(Application.Context).CancelRequest(ivImageFrame);
                ivImage.SetImageResource(Resource.Drawable.Blank);
                ivImageFrame.SetImageResource(Resource.Drawable.Blank);
                tvMaxAtk.Visibility = ViewStates.Invisible;
                tvMaxHP.Visibility = ViewStates.Invisible;
            }

            tvName.Text = mItems[position].essenceName;
            tvRarity.Text = "Rarity: " + mItems[position].essenceRarity;
            // The stat texts are filled even when hidden; the trailing " | " separates ATK from
            // the HP text that follows.
            tvMaxAtk.Text = "Max ATK: " + MyHelperClass.removeZeroInFront(mItems[position].essenceMaxATK) +  " | ";
            tvMaxHP.Text = "Max HP: " + MyHelperClass.removeZeroInFront(mItems[position].essenceMaxHP);

            return row;
        }
    }
}
