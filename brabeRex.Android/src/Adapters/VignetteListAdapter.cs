/*
 * Fills the vignette list, one row per VignetteItem, and styles each row as active or expired.
 * GetView reuses or inflates a row, parses ValidTo to choose between SetExpiredVignette and
 * SetVignette, then formats both dates in a culture chosen from the countryCode string resource
 * and fills the text, icon and fonts. Country and vignette names arrive as JSON localisation lists
 * and are resolved by GetLocalizedString, falling back to English. Both styling methods also write
 * VignetteExpired back onto the item, so the model records the state last drawn. The row's dot
 * button opens the hosting activity's context menu for that row.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using brabeRex.Core.Helpers;
using brabeRex.Core.Models;
using Newtonsoft.Json;
using System;
using Android.Views;
using Java.Lang;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using System.Globalization;

namespace brabeRex.Android.Adapters
{
    public class VignetteListAdapter : BaseAdapter<VignetteItem>
    {
        /// <summary>
        /// Forwards a tap on the row's menu button to the activity's context menu, opened for the
        /// whole row view captured at bind time rather than for the tapped button.
        /// </summary>
        private class VignetteClickListener : Java.Lang.Object, View.IOnClickListener
        {
            Context context;
            View view;

            public VignetteClickListener(Context context, View view)
            {
                this.context = context;
                this.view = view;
            }

            /// <summary>
            /// The cast requires the adapter to have been built with an Activity as its context;
            /// any other Context throws here.
            /// </summary>
            public void OnClick(View v)
            {
                ((Activity)context).OpenContextMenu(view);
            }
        }

        #region Variables
        List<VignetteItem> Vignettes;
        Typeface gothamBookFont;
        Typeface gothamMediumFont;

        Context Context { get; set; }
        #endregion


        public VignetteListAdapter(Context context, List<VignetteItem> items)
        {
            Context = context;
            Vignettes = items;
            // Both typefaces are loaded once here and shared by every row GetView binds.
            gothamBookFont = Typeface.CreateFromAsset(Context.Assets, "font/Gotham-Book.otf");
            gothamMediumFont = Typeface.CreateFromAsset(Context.Assets, "font/Gotham-Medium.otf");
        }

        public override int Count
        {
            get
            {
                return Vignettes.Count;
            }
        }

        public override VignetteItem this[int position]
        {
            get
            {
                return Vignettes[position];
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Rows are recycled, so everything below, including colours and overlay visibility, is
            // set again on every call rather than only for new rows.
            if (convertView == null)
            {
                LayoutInflater inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.listview_item_vignette, null);
            }


            VignetteItem vignetteItem = Vignettes[position];

            // The parse result for ValidFrom is ignored; only ValidTo decides expiry.
            DateTimeHelper.TryConvertUnknownDateToDateTime(vignetteItem.ValidFrom, out DateTime dateFrom, out _);
            if(DateTimeHelper.TryConvertUnknownDateToDateTime(vignetteItem.ValidTo, out DateTime dateTo, out _))
            {
                // The comparison is against today's date at midnight, so a vignette whose ValidTo
                // is today still shows as active and turns expired from the next day.
                if(dateTo < DateTime.Today)
                {
                    SetExpiredVignette(convertView, vignetteItem);
                }else
                {
                    SetVignette(convertView, vignetteItem);
                }
            } else
            {
                // An unparseable ValidTo is drawn as active rather than expired.
                SetVignette(convertView, vignetteItem);
            }

            // en-US is the fallback for any country code not listed in the switch.
            CultureInfo cultureInfo = new CultureInfo("en-US");
            switch (Context.GetString(Resource.String.countryCode))
            {
                case "SK":
                    cultureInfo = new CultureInfo("sk-SK");
                    break;
                case "DE":
                    cultureInfo = new CultureInfo("de-DE");
                    break;
                case "PL":
                    cultureInfo = new CultureInfo("pl-PL");
                    break;
                case "RU":
                    cultureInfo = new CultureInfo("ru-RU");
                    break;
                case "HU":
                    cultureInfo = new CultureInfo("hu-HU");
                    break;
            }

            string language;


            // The "d" format is the culture's short date pattern, so the same date shows in
            // day.month.year order under de-DE but month/day/year under en-US.
            convertView.FindViewById<TextView>(Resource.Id.validFromTextView).Text = dateFrom.ToString("d", cultureInfo);
            convertView.FindViewById<TextView>(Resource.Id.validToTextView).Text = dateTo.ToString("d", cultureInfo);
            convertView.FindViewById<TextView>(Resource.Id.licensePlateTextView).Text = vignetteItem.LicensePlate;
            convertView.FindViewById<TextView>(Resource.Id.priceTextView).Text = vignetteItem.Price;
            // A new listener is attached on every bind and replaces the one set for the row's
            // previous item.
            convertView.FindViewById<ImageView>(Resource.Id.vignetteMenuButton).SetOnClickListener(new VignetteClickListener(Context, convertView));

            // Trailer or car icon
            if (GetLocalizedString(vignetteItem.VignetteNames, "EN").ToLower().Contains("trailer")){
                // The icon choice always uses the English vignette name, whatever the display
                // language: any name containing "trailer", in any letter case, gets the caravan
                // icon.
                convertView.FindViewById<ImageView>(Resource.Id.trailerOrCarImageView).SetImageResource(Resource.Drawable.ic_caravan_list);
            } else
            {
                convertView.FindViewById<ImageView>(Resource.Id.trailerOrCarImageView).SetImageResource(Resource.Drawable.ic_vignette_list);
            }

            // Reads the same countryCode resource as the culture switch above, here used as the
            // language key into the JSON name lists.
            language = convertView.Resources.GetString(Resource.String.countryCode);
            convertView.FindViewById<TextView>(Resource.Id.countryNameTextView).Text = GetLocalizedString(vignetteItem.CountryNames, language);
            convertView.FindViewById<TextView>(Resource.Id.vignetteNameTextView).Text = GetLocalizedString(vignetteItem.VignetteNames, language);

            // Fonts
            convertView.FindViewById<TextView>(Resource.Id.licensePlateTextView).SetTypeface(gothamMediumFont,
                TypefaceStyle.Normal);
            convertView.FindViewById<TextView>(Resource.Id.countryNameTextView).SetTypeface(gothamBookFont,
                TypefaceStyle.Normal);
            convertView.FindViewById<TextView>(Resource.Id.validForTextView).SetTypeface(gothamMediumFont,
                TypefaceStyle.Normal);
            convertView.FindViewById<TextView>(Resource.Id.validToLabelTextView).SetTypeface(gothamMediumFont,
                TypefaceStyle.Normal);
            convertView.FindViewById<TextView>(Resource.Id.descriptionTextView).SetTypeface(gothamBookFont,
                TypefaceStyle.Normal);
            convertView.FindViewById<TextView>(Resource.Id.priceLabelTextView).SetTypeface(gothamBookFont,
                TypefaceStyle.Normal);

            // Dates
            convertView.FindViewById<TextView>(Resource.Id.validFromTextView).SetTypeface(gothamMediumFont,
                TypefaceStyle.Normal);
            convertView.FindViewById<TextView>(Resource.Id.validToTextView).SetTypeface(gothamMediumFont,
                TypefaceStyle.Normal);
            convertView.FindViewById<TextView>(Resource.Id.priceTextView).SetTypeface(gothamMediumFont,
                TypefaceStyle.Normal);
            convertView.FindViewById<TextView>(Resource.Id.vignetteNameTextView).SetTypeface(gothamBookFont,
                TypefaceStyle.Normal);
            

            // Set item tag
            convertView.Tag = vignetteItem.VignetteId;

            return convertView;
        }

        /// <summary>
        /// Deserialises a LocalizationCollection from JSON and returns the Value of the first entry
        /// whose Language equals countryCode exactly, case-sensitively; if there is none, the first
        /// "EN" entry; if neither exists, or the JSON yields no collection or list, an empty
        /// string. For example, with only DE and EN entries, asking for "SK" returns the EN value.
        /// </summary>
        private string GetLocalizedString(string json, string countryCode)
        {
            var localizatioCollection = JsonConvert.DeserializeObject<LocalizationCollection>(json ?? string.Empty);
            if (localizatioCollection != null)
            {
                if (localizatioCollection.List != null)
                {
                    if (localizatioCollection.List.Any(o => o.Language == countryCode))
                    {
                        return localizatioCollection.List.First(o => o.Language == countryCode).Value;
                    }
                    else
                    {
                        if(localizatioCollection.List.Any(o => o.Language == "EN"))
                            return localizatioCollection.List.First(o => o.Language == "EN").Value;
                    }
                }
                   
            }

            return string.Empty;
        }

        /// <summary>
        /// Styles a row as active: restores the normal background, colours it by the vignette's
        /// English short name, hides the expired overlay and resets the text colours and button
        /// images that SetExpiredVignette may have changed on a recycled row.
        /// </summary>
        private void SetVignette(View convertView, VignetteItem item)
        {
            // Set background of item vignette
            convertView.FindViewById<RelativeLayout>(Resource.Id.backgroundRelativeLayout).SetBackgroundResource(Resource.Drawable.vignette_background);

            // The cast only holds while vignette_background is a shape drawable. The resource is
            // set again first, and mutated so the colour applies to this row's background alone.
            GradientDrawable backgroundDrawable =
                (GradientDrawable)convertView.FindViewById<RelativeLayout>(Resource.Id.backgroundRelativeLayout).Background.Mutate();

            // Color of background by validity period
            switch (GetLocalizedString(item.VignetteShortNames, "EN"))
            {
                // Known short names get their own colour; any other value, including an empty one
                // when no EN entry exists, falls to the default, which uses the same colour as
                // "10/D".
                case "1/Y":
                    backgroundDrawable.SetColor(Color.Rgb(132, 184, 43));
                    break;
                case "30/D":
                    backgroundDrawable.SetColor(Color.Rgb(243, 153, 41));
                    break;
                case "10/D":
                    backgroundDrawable.SetColor(Color.Rgb(225, 0, 35));
                    break;
                case "365/D":
                    backgroundDrawable.SetColor(Color.Rgb(69, 136, 209));
                    break;
                default:
                    backgroundDrawable.SetColor(Color.Rgb(225, 0, 35));
                    break;
            }

            // Hide expired validity overlay
            convertView.FindViewById<View>(Resource.Id.expiredValidityView).Visibility = ViewStates.Gone;
            // Text colours are reset to white here because SetExpiredVignette greys them and the
            // view may be reused.
            convertView.FindViewById<TextView>(Resource.Id.countryNameTextView).SetTextColor(Color.ParseColor("#ffffff"));
            convertView.FindViewById<TextView>(Resource.Id.licensePlateTextView).SetTextColor(Color.ParseColor("#ffffff"));

            // Set background of dot menu button
            convertView.FindViewById<ImageView>(Resource.Id.vignetteMenuButton).SetImageResource(Resource.Drawable.menu_button_vignette_red);

            // Set background of arrow menu button
            convertView.FindViewById<ImageView>(Resource.Id.moreInfoImageButton).SetImageResource(Resource.Drawable.arrow_up_white);

            // Records the drawn state on the model item, so the flag follows the latest bind of
            // that item.
            item.VignetteExpired = false;

        }

        /// <summary>
        /// Styles a row as expired: switches to the inactive background resource, greys the texts,
        /// shows the overlay and uses the gray menu and arrow images. No colour is applied to the
        /// background here, so it appears as the inactive resource defines it.
        /// </summary>
        private void SetExpiredVignette(View convertView, VignetteItem item)
        {
            // Set background of item vignette
            convertView.FindViewById<RelativeLayout>(Resource.Id.backgroundRelativeLayout).SetBackgroundResource(Resource.Drawable.vignette_background_inactive);

            // Display expired validity overlay
            convertView.FindViewById<TextView>(Resource.Id.countryNameTextView).SetTextColor(Color.ParseColor("#707070"));
            convertView.FindViewById<TextView>(Resource.Id.licensePlateTextView).SetTextColor(Color.ParseColor("#505050"));
            convertView.FindViewById<View>(Resource.Id.expiredValidityView).Visibility = ViewStates.Visible;

            // Set background of dot menu button
            convertView.FindViewById<ImageView>(Resource.Id.vignetteMenuButton).SetImageResource(Resource.Drawable.menu_button_vignette_gray);

            // Set background of arrow menu button
            convertView.FindViewById<ImageView>(Resource.Id.moreInfoImageButton).SetImageResource(Resource.Drawable.arrow_up_gray);


            // Marks the item expired; SetVignette clears this again if the same item is later
            // drawn as active.
            item.VignetteExpired = true;

        }
    }


}
