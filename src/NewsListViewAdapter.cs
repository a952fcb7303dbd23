/*
 * Binds a list of NewsClass entries to items_layout rows. It reuses convertView when given and
 * puts each entry's title and date into two text views.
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
    class NewsListViewAdapter : BaseAdapter<NewsClass>
    {
        List<NewsClass> mItems;
        Context mContext;

        public NewsListViewAdapter(Context context, List<NewsClass> items) : base()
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

        public override long GetItemId(int position)
        {
            return position;
        }
        public override NewsClass this[int position]
        {
            get
            {
                return mItems[position];
            }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.items_layout, null, false);
            }

            // The title goes into the scriptIDList view and the date into scriptNameList.
            TextView titletxt = row.FindViewById<TextView>(Resource.Id.scriptIDList);
            TextView datetxt = row.FindViewById<TextView>(Resource.Id.scriptNameList);

            titletxt.Text = mItems[position].title;
            datetxt.Text = mItems[position].date;
            // An empty title is replaced by a line break, so the title view never holds empty
            // text; the earlier assignment is overwritten either way.
            if (mItems[position].title != "")
            {
                titletxt.Text = mItems[position].title;
            }
            else
            {
                titletxt.Text = "\n";
            }

            return row;
        }
    }
}
