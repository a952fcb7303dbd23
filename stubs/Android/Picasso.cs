// Stand-in for Square's Picasso: With(context).Load(url).Into(imageView) downloads the URL off the
// main loop and sets the image on it when it arrives; a newer request for the same view wins, and
// CancelRequest drops a pending one.
using System;
using System.Net.Http;
using Android.Content;
using Android.Widget;
using StandIn;

namespace Square.Picasso
{
    public class Picasso : Java.Lang.Object
    {
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public static Picasso With(Context context) => new Picasso();

        /// <summary>A load still pending for the view no longer sets its image.</summary>
        public void CancelRequest(ImageView view) => view.Request = null;

        public RequestCreator Load(string path)
        {
            if (path != null && path.Trim() == "") throw new ArgumentException("Path must not be empty.");
            return new RequestCreator(path);
        }

        public class RequestCreator : Java.Lang.Object
        {
            readonly string url;
            internal RequestCreator(string url) { this.url = url; }

            public void Into(ImageView target)
            {
                var token = new object();
                target.Request = token;
                if (url == null) { target.Source = null; return; }
                Device.Loop.OperationStarted();
                Http.GetByteArrayAsync(url).ContinueWith(t => Device.Loop.Enqueue(() =>
                {
                    Device.Loop.OperationCompleted();
                    if (target.Request != token) return;
                    if (t.IsCompletedSuccessfully) target.Source = url;
                    else Device.Log("picasso: failed to load " + url);
                }));
            }
        }
    }
}
