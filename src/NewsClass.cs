/*
 * Data shapes for news. NewsClass is one entry with a link, a title and a date, as shown by
 * NewsListViewAdapter. NewsJPClass groups four category lists whose element classes share the same
 * three string fields.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace FGO_Helper
{
    class NewsClass
    {
        public String url { get; set; }
        public String title { get; set; }
        public String date { get; set; }
    }

    /// <summary>
    /// Each category has its own element class although the fields match, so a list of one category
    /// cannot be used where another is expected.
    /// </summary>
    class NewsJPClass
    {
        public List<News> News { get; set; }
        public List<Maintenance> Maintenance { get; set; }
        public List<Update> Update { get; set; }
        public List<Trouble> Trouble { get; set; }
    }

    public class News
    {
        public string news_date { get; set; }
        public string news_link { get; set; }
        public string news_title { get; set; }
    }

    public class Maintenance
    {
        public string news_date { get; set; }
        public string news_link { get; set; }
        public string news_title { get; set; }
    }

    public class Update
    {
        public string news_date { get; set; }
        public string news_link { get; set; }
        public string news_title { get; set; }
    }

    public class Trouble
    {
        public string news_date { get; set; }
        public string news_link { get; set; }
        public string news_title { get; set; }
    }
}
