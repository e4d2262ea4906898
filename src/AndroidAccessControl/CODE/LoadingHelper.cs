/*
 * Switches a screen between three panels: a loading view, the main content view and an optional
 * no-hits view. The constructor hides all of them. ShowLoad fades the loading view in over
 * whichever panel is showing, and ShowResult fades in the content on success or the no-hits panel
 * on failure. Views are held weakly, and each fade-in ends with an EndListener that sets the
 * faded-out view to Gone, so only one panel stays visible.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Views;
using Android.Widget;
using VelviRio.Shared;

namespace AndroidAccessControl.CODE
{
    public class LoadingHelper
    {
        /// <summary>
        /// One millisecond, so the fades act as near-instant switches while still firing the end
        /// listeners.
        /// </summary>
        private const long Duration = 1L;
        
        private WeakReference _loadingView, _searchView, _noHitsView;

        /// <summary>
        /// noHitsView may be null; the other two views must not be, because they are hidden right
        /// away.
        /// </summary>
        public LoadingHelper(Context con, View loadingView, View mainView, View noHitsView, int noHitsText = 0)
        {

            _loadingView = new WeakReference(loadingView, false);
            _searchView = new WeakReference(mainView, false);
            _noHitsView = new WeakReference(noHitsView, false);
            loadingView.Visibility = ViewStates.Gone;
            mainView.Visibility = ViewStates.Gone;
            if (noHitsView != null)
                noHitsView.Visibility = ViewStates.Gone;

        }


        /// <summary>
        /// Maps a service response to a result. Success shows the content, a CouldNotConnect error
        /// shows the no-network variant of the no-hits panel, and any other failure shows the plain
        /// no-hits panel.
        /// </summary>
        public void ShowResult(Response resp)
        {
            if (resp.IsSuccess)
            {
                ShowResult(true);
            }
            else
            {
                if (resp.Error != null && resp.Error.ErrorMode == ErrorMode.CouldNotConnect)
                {
                    ShowResult(false, true);
                }
                else
                {
                    ShowResult(false);
                }
            }
        }

        public void ShowResult(bool isSuccess, bool isNetworkError = false)
        {
            bool showNoHitsLayout = false;
            View lView = _loadingView.Target as View;
            View sView = _searchView.Target as View;
            View nhView = _noHitsView.Target as View;

            // Without a no-hits view, a failure takes the else branch below and shows the main
            // view just as a success would.
            if (!isSuccess && nhView != null)
            {
                showNoHitsLayout = true;
                sView.Visibility = ViewStates.Gone;
                lView.Visibility = ViewStates.Gone;
                // Runs before the panel fades in, so it never appears with the text and image of
                // an earlier result.
                PrepareView(isNetworkError);
            }

            lView.Animate()
                .Alpha(0.0f)
                .SetDuration(Duration)
                .SetListener(null);

            if (showNoHitsLayout)
            {
                // Starts transparent so the panel fades up from 0 to 1 instead of popping in.
                nhView.Alpha = 0.0f;
                nhView.Visibility = ViewStates.Visible;
                nhView.Animate()
                        .Alpha(1f)
                        .SetDuration(Duration)
                        .SetListener(new EndListener(lView));
            }
            else
            {
                sView.Alpha = 0.0f;
                sView.Visibility = ViewStates.Visible;
                sView.Animate()
                        .Alpha(1f)
                        .SetDuration(Duration)
                        .SetListener(new EndListener(lView));
            }

        }

        /// <summary>
        /// Reads the image and text from the no-hits view, which ShowResult has already checked is
        /// present.
        /// </summary>
        void PrepareView(bool isNetworkError)
        {
            ImageView img = (_noHitsView.Target as View).FindViewById(Resource.Id.img) as ImageView;
            TextView txt = (_noHitsView.Target as View).FindViewById(Resource.Id.textNoHits) as TextView;

            if (isNetworkError)
            {
                img.SetImageResource(Resource.Drawable.nohitsnoWifi);
                txt.SetText(Resource.String.error_no_network_connection);
            }
            else
            {
                // A network error shown before must not stay on a later no-hits result.
                img.SetImageResource(Resource.Drawable.nohits);
                txt.SetText(Resource.String.label_nohits);
            }
        }

        public void ShowLoad()
        {
            View lView = _loadingView.Target as View;
            View nhView = _noHitsView.Target as View;
            View sView = _searchView.Target as View;

            // Alpha is zeroed before the view is made visible, so it fades in rather than flashing
            // at full opacity.
            lView.Alpha = 0.0f;
            lView.Visibility = ViewStates.Visible;

            //When the search button has been pressed, switch from noHits or searchView based on current visibility
            if (nhView != null && nhView.Visibility != ViewStates.Gone)
            {
                //First use case, show loadingview switch from noHits to loadingView
                nhView.Animate()
                        .Alpha(0.0f)
                        .SetDuration(Duration)
                        .SetListener(null);

                lView.Animate()
                    .Alpha(1f)
                    .SetDuration(Duration)
                    .SetListener(new EndListener(nhView));
            }
            else
            {
                // The no-hits panel is absent or already hidden, so the main view is the one being
                // replaced.
                sView.Animate()
                    .Alpha(0.0f)
                    .SetDuration(Duration)
                    .SetListener(null);

                lView.Animate()
                    .Alpha(1f)
                    .SetDuration(Duration)
                    .SetListener(new EndListener(sView));
            }
        }

        private class EndListener : AnimatorListenerAdapter
        {
            private readonly WeakReference _hideView;

            public EndListener(View hideView)
            {
                _hideView = new WeakReference(hideView);
            }

            /// <summary>
            /// Runs once the fade-in finishes and removes the panel it replaced from the layout.
            /// </summary>
            public override void OnAnimationEnd(Animator animation)
            {
                base.OnAnimationEnd(animation);
                (_hideView.Target as View).Visibility = ViewStates.Gone;
            }
        }
    }
}
