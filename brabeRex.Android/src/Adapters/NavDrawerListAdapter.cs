/*
 * Backs the navigation drawer's list view with an ObservableCollection of NavDrawerItem, binding
 * each row's icon, title and optional counter. The constructor subscribes to the collection's
 * CollectionChanged event, so any add, remove or replace on that collection calls
 * NotifyDataSetChanged and the list redraws without the caller refreshing the adapter. Item ids
 * are simply positions.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using brabeRex.Android.Core.Models;

namespace brabeRex.Android.Adapters
{
    /// <summary>
    ///     Creates a navigation drawer listview.
    /// </summary>
    public class NavDrawerListAdapter : BaseAdapter<NavDrawerItem>
    {
        /// <summary>
        /// Same object as NavDrawerItems, held through its INotifyCollectionChanged interface for
        /// the event subscription.
        /// </summary>
        INotifyCollectionChanged _notifier;

        Context Context { get; set; }
        ObservableCollection<NavDrawerItem> NavDrawerItems { get; set; }

        void NotifierCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyDataSetChanged();
        }

        public NavDrawerListAdapter(Context context, ObservableCollection<NavDrawerItem> navDrawerItems)
        {
            Context = context;
            NavDrawerItems = navDrawerItems;

            _notifier = NavDrawerItems;
            _notifier.CollectionChanged += NotifierCollectionChanged;
        }

        public override int Count
        {
            get { return NavDrawerItems.Count; }
        }

        public override NavDrawerItem this[int position]
        {
            get { return NavDrawerItems[position]; }
        }

        /// <summary>
        /// The id is the position, so an item's id shifts when items before it are inserted or
        /// removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused as is and only a null convertView inflates a new layout, so
            // every field below must be set on each call.
            if (convertView == null) convertView =
                    ((LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService)).Inflate(
                        Resource.Layout._item_for_drawer_list, null);

            Typeface typeface = Typeface.CreateFromAsset(Context.Assets, "font/Gotham-Book.otf");

            var imgIcon = (ImageView)convertView.FindViewById(Resource.Id.icon);
            var txtTitle = (TextView)convertView.FindViewById(Resource.Id.title);
            var txtCounter = (TextView)convertView.FindViewById(Resource.Id.counter);

            txtTitle.SetTypeface(typeface, TypefaceStyle.Normal);
            imgIcon.SetImageResource(NavDrawerItems[position].getIcon());

            imgIcon.SetScaleType(ImageView.ScaleType.FitCenter);

            txtTitle.Text = NavDrawerItems[position].getTitle();

            // Set tag 
            convertView.Tag = position;

            //  displaying count
            //  check whether it set visible or not
            if (NavDrawerItems[position].getCounterVisibility())
            {
                // Visibility is set in both branches because a recycled row may still show the
                // counter from an earlier item.
                txtCounter.Visibility = ViewStates.Visible;
                txtCounter.Text = NavDrawerItems[position].getCount();
            }
            else
                // hiding the counter view
                txtCounter.Visibility = ViewStates.Gone;

            return convertView;
        }
    }
}
