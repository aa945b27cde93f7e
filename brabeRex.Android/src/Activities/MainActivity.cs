/*
 * Runs the launcher screen: a list of stored vignettes read from the local database, plus a
 * slide-out navigation drawer whose entries open web pages in WebActivity, open the settings
 * screen, or exit the app. OnCreate resolves services from the Autofac container, builds the
 * drawer and wires the click handlers. A drawer item click only records the position, and the
 * DrawerClosed handler then acts on it. UpdateVignetteList rebuilds the list adapter, and the
 * long-press context menu looks rows up in it by position to show or download an invoice PDF,
 * delete an entry, or buy next year's vignette. Results from WebActivity and SettingsActivity come
 * back through OnActivityResult, which refreshes the list or recreates the activity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Autofac;
using Android.Content.PM;
using Android.Net;
using Java.IO;
using Permission = Android.Content.PM.Permission;
using brabeRex.Android.Adapters;
using brabeRex.Android.Core.Extensions;
using brabeRex.Android.Core.Helpers;
using brabeRex.Android.Core.Models;
using brabeRex.Core;
using brabeRex.Core.Enums;
using brabeRex.Core.Helpers;
using brabeRex.Core.Interfaces;
using brabeRex.Core.Models;
using Activity = Android.App.Activity;
using ApplicationContext = Android.Content.Context;
using Console = System.Console;
using IMenu = Android.Views.IMenu;
using IOException = System.IO.IOException;
using IUiCommands = brabeRex.Core.Interfaces.IUiCommands;
using Manifest = Android.Manifest;
using Math = System.Math;
using Path = System.IO.Path;
using Uri = Android.Net.Uri;
using View = Android.Views.View;
using WebView = Android.Webkit.WebView;

namespace brabeRex.Android.Activities
{
    /// <summary>
    /// Marked as the launcher activity with a splash theme. AdjustPan pans the window rather than
    /// resizing it when the soft keyboard opens.
    /// </summary>
    [Activity(Theme = "@style/Theme.Splash", Icon = "@drawable/icon", MainLauncher = true, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class MainActivity : ActivityBase, IUiCommands, ActivityCompat.IOnRequestPermissionsResultCallback
    {
        /// <summary>
        /// Request codes passed to StartActivityForResult. OnActivityResult compares them to tell a
        /// returning WebActivity (0) from a returning SettingsActivity (1).
        /// </summary>
        private const int WebActivityResult = 0;
        private const int SettingsResult = 1;

        /// <summary>
        /// Drawer titles, read once in OnCreate. RefreshMenuItems pairs them by index with icons
        /// that it reads afresh on each call.
        /// </summary>
        private string[] navMenuTitles;
        private TypedArray navMenuIcons;

        private DrawerLayout NavigationDrawer { get; set; }
        /// <summary>
        /// Set by listView_ItemClick, then read and reset by the DrawerClosed handler, so the
        /// chosen action runs only after the drawer has finished closing. The position indexes
        /// NavDrawerItems, not navMenuTitles.
        /// </summary>
        private bool NavigationDrawerClicked { get; set; }
        private int NavigationDrawerPosition { get; set; }

        /// <summary>
        /// Shared with MenuListAdapter. RefreshMenuItems clears and refills this same instance
        /// rather than replacing it.
        /// </summary>
        private ObservableCollection<NavDrawerItem> NavDrawerItems { get; set; }

        private NavDrawerListAdapter MenuListAdapter { get; set; }

        private IDbService DbService { get; set; }
        private IUrlService UrlService { get; set; }
        private IApplicationSettingsService Settings { get; set; }
        private INetworkService NetworkService { get; set; }
        private IUserService User { get; set; }
        /// <summary>
        /// Replaced by every UpdateVignetteList call. The context menu handlers look up the
        /// long-pressed entry in it by list position.
        /// </summary>
        private VignetteListAdapter VignettesAdapter { get; set; }

        private ProgressBar Progress { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Adds ValidateCertificate to the process-wide ServicePointManager callback. HTTPS
            // connections that consult it then accept a server certificate only when there are no
            // SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback += ValidateCertificate;

            // When this instance is not the root of its task, it finishes at once. None of the
            // setup below runs then, and fields such as Progress stay null.
            if (!IsTaskRoot)
            {
                Finish();
                return;
            }

            // These must be resolved before RefreshMenuItems, which reads User, and before
            // UpdateVignetteList, which uses DbService and Settings.
            DbService = BraberexApplication.Container.Resolve<IDbService>();
            Settings = BraberexApplication.Container.Resolve<IApplicationSettingsService>();
            NetworkService = BraberexApplication.Container.Resolve<INetworkService>();
            UrlService = BraberexApplication.Container.Resolve<IUrlService>();
            User = BraberexApplication.Container.Resolve<IUserService>();

            SetContentView(Resource.Layout.DrawerMainLayout);

            Progress = FindViewById<ProgressBar>(Resource.Id.progress);
            Progress.Visibility = ViewStates.Gone;

            navMenuTitles = Resources.GetStringArray(Resource.Array.nav_drawer_items);
            NavDrawerItems = new ObservableCollection<NavDrawerItem>();

            UrlService.GetPurchaseUrl(this);
            
            // Builds the drawer items before the adapter is created over the same collection. The
            // event subscription then rebuilds them whenever the change-vignette flow setting
            // changes.
            RefreshMenuItems();
            UrlService.NewChangeVignetteFlowEvent += NewChangeVignetteFlowChanged;

            ListView drawerListView = FindViewById<ListView>(Resource.Id.list_slidermenu);
            MenuListAdapter = new NavDrawerListAdapter(this, NavDrawerItems);
            drawerListView.Adapter = MenuListAdapter;
            drawerListView.ItemClick += listView_ItemClick;

            NavigationDrawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            // Matches the tapped item by its localized title rather than its index, because the
            // index shifts when the optional entry is present. Example: with the flow off,
            // position 4 holds navMenuTitles[5].
            NavigationDrawer.DrawerClosed += async (s, e) =>
            {
                if (NavigationDrawerClicked)
                {
                    string title = NavDrawerItems[NavigationDrawerPosition].getTitle();
                    if (title == GetString(Resource.String.kupi_vinjeto))
                    {
                        BrowseTo(UrlService.GetPurchaseUrl(this)); 
                    }
                    else if (title == GetString(Resource.String.dodaj_vinjeto))
                    {
                        BrowseTo(UrlService.GetAddVignetteUrl(this));
                    }
                    else if (title == GetString(Resource.String.preveri_obveljavljenost))
                    {
                        BrowseTo(UrlService.GetCheckUrl(this));
                    }
                    else if (title == GetString(Resource.String.odskodninski_zahtevek_title))
                    {
                        BrowseTo(UrlService.GetClaimUrl(this));
                    }
                    else if (title == GetString(Resource.String.preklic_vinjete))
                    {
                        BrowseTo(UrlService.GetCorrectionUrl(this));
                    }
                    else if (title == GetString(Resource.String.informacije_o_izdajatelju))
                    {
                        BrowseTo(UrlService.GetInformationUrl(this));
                    }
                    else if (title == GetString(Resource.String.pomoc_title))
                    {
                        BrowseTo(UrlService.GetHelpUrl(this));
                    }
                    else if (title == GetString(Resource.String.settings))
                    {
                        UrlService.GetPurchaseUrl(this);
                        // Settings opens for a result. An Ok result makes OnActivityResult
                        // recreate this activity, so OnCreate runs again with the new settings.
                        Intent i = new Intent(this, typeof(SettingsActivity));
                        StartActivityForResult(i, SettingsResult);
                    }
                    else if (title == GetString(Resource.String.izhod))
                    {
                        // Exit shows the spinner, finishes this activity and then hands over to
                        // ExitActivity.ExitApplication.
                        ShowProgressBar();
                        Finish();
                        ExitActivity.ExitApplication(this);
                    }
                }

                // Reset on every close, so a drawer closed by the menu button or by Back, without
                // a tap on an item, does nothing.
                NavigationDrawerClicked = false;
            };

            var btnMenu = FindViewById<ImageView>(Resource.Id.btn_menu);
            // Toggles the drawer on the start edge, using the same logic as ShowMenu and
            // OnBackPressed.
            btnMenu.Click += delegate
            {
                if (NavigationDrawer.IsDrawerOpen((int)GravityFlags.Start))
                {
                    NavigationDrawer.CloseDrawer((int)GravityFlags.Start);
                    NavigationDrawer.Pressed = false;
                }
                else
                {
                    NavigationDrawer.OpenDrawer((int)GravityFlags.Start);
                }
            };

            var listView = FindViewById<ListView>(Resource.Id.vignettes);
            // Registering the vignette list lets a long press raise OnCreateContextMenu with an
            // AdapterContextMenuInfo for the pressed row.
            RegisterForContextMenu(listView);

            var btnMessage = FindViewById<ImageView>(Resource.Id.btnMessage);
            btnMessage.Click += delegate
            {
                BrowseTo(UrlService.GetShowMessagesUrl(this)); 
            };

            var btnBuy = FindViewById<Button>(Resource.Id.btnBuy);
            btnBuy.Click += delegate
            {
                BrowseTo(UrlService.GetPurchaseUrl(this));
            };

            // Fills the vignette list now. It is filled again after a WebActivity returns Ok and
            // after a delete.
            UpdateVignetteList();

            var gothamBook = Typeface.CreateFromAsset(Assets, "font/Gotham-Book.otf");
            var gothamMedium = Typeface.CreateFromAsset(Assets, "font/Gotham-Medium.otf");

            FindViewById<TextView>(Resource.Id.label).SetTypeface(gothamBook, TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.labelSecond).SetTypeface(gothamBook, TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.label).SetTypeface(gothamBook, TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.labelVignettePartBottom).SetTypeface(gothamMedium, TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.labelVignettePartCount).SetTypeface(gothamMedium, TypefaceStyle.Normal);
            // Caps the label at the screen width less 120 dp. At density 2.0 on a 1080 px wide
            // screen, that is 1080 - 240 = 840 px.
            FindViewById<TextView>(Resource.Id.labelVignettePartBottom).SetMaxWidth(Resources.DisplayMetrics.WidthPixels - DpToPx(120));
            FindViewById<TextView>(Resource.Id.userMessage).SetTypeface(gothamMedium, TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.userMessage).SetTextSize(ComplexUnitType.Dip, 13);


            // isTablet is a resource boolean, so its value follows the device's resource
            // qualifiers. Tablets get a 260 dp wide drawer.
            if (Resources.GetBoolean(Resource.Boolean.isTablet))
            {
                FindViewById<LinearLayout>(Resource.Id.left_drawer).LayoutParameters.Width = DpToPx(260);
            }
        }

        /// <summary>
        /// Rebuilds the drawer entries from the title array and the icon TypedArray, and
        /// GetResourceId falls back to -1 when an icon entry has no resource. Recycle must stay
        /// after the last GetResourceId call, because the TypedArray cannot be read once recycled.
        /// </summary>
        private void RefreshMenuItems()
        {
            navMenuIcons = Resources.ObtainTypedArray(Resource.Array.nav_drawer_icons);
            NavDrawerItems.Clear();
            // The drawer position does not equal the array index: entry 4 appears only when the
            // new change-vignette flow is on. Both arrays need at least nine entries.
            NavDrawerItems.Add(new NavDrawerItem(navMenuTitles[0], navMenuIcons.GetResourceId(0, -1)));
            NavDrawerItems.Add(new NavDrawerItem(navMenuTitles[1], navMenuIcons.GetResourceId(1, -1)));
            NavDrawerItems.Add(new NavDrawerItem(navMenuTitles[2], navMenuIcons.GetResourceId(2, -1)));
            NavDrawerItems.Add(new NavDrawerItem(navMenuTitles[3], navMenuIcons.GetResourceId(3, -1)));
            if (User.GetNewChangeVignetteFlow())
                NavDrawerItems.Add(new NavDrawerItem(navMenuTitles[4], navMenuIcons.GetResourceId(4, -1)));
            NavDrawerItems.Add(new NavDrawerItem(navMenuTitles[5], navMenuIcons.GetResourceId(5, -1)));
            NavDrawerItems.Add(new NavDrawerItem(navMenuTitles[6], navMenuIcons.GetResourceId(6, -1)));
            NavDrawerItems.Add(new NavDrawerItem(navMenuTitles[7], navMenuIcons.GetResourceId(7, -1)));
            NavDrawerItems.Add(new NavDrawerItem(navMenuTitles[8], navMenuIcons.GetResourceId(8, -1)));
            navMenuIcons.Recycle();
        }

        /// <summary>
        /// Handler for UrlService.NewChangeVignetteFlowEvent. It rebuilds the items in place, in
        /// the collection the drawer adapter was given.
        /// </summary>
        private void NewChangeVignetteFlowChanged(object sender, EventArgs e)
        {
            RefreshMenuItems();
        }

        /// <summary>
        /// Converts density-independent pixels to device pixels, adding 0.5 before truncation to
        /// round to the nearest pixel. Example: 260 dp at density 1.5 gives 390 + 0.5 = 390.5,
        /// truncated to 390; 13 dp at 2.75 gives 35.75 + 0.5 = 36.25, so 36.
        /// </summary>
        public int DpToPx(double sizeInDp)
        {
            float scale = Application.Context.Resources.DisplayMetrics.Density;
            return (int)(sizeInDp * scale + 0.5);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Clears any spinner still showing when the screen comes back to the foreground.
            HideProgressBar();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Every return from WebActivity forces a garbage collection. Only an Ok result rereads
            // the vignettes from the database.
            if (requestCode == WebActivityResult)
            {
                GC.Collect();
                if (resultCode == Result.Ok)
                {
                    UpdateVignetteList();
                }
            }
            // An Ok result from SettingsActivity recreates the activity, which runs OnCreate again
            // and rereads the drawer, the services and the vignette list.
            if (requestCode == SettingsResult && resultCode == Result.Ok)
            {
                Recreate();
            }
        }

        /// <summary>
        /// Rebuilds the vignette list from the database connected for Settings.SelectedNanoApp. A
        /// null result from GetVignettes is treated as an empty list, so the list and the count
        /// label are hidden and the noVignettes panel is shown. Because the work runs inside
        /// RunOnUiThread, the method can be called from any thread.
        /// </summary>
        private void UpdateVignetteList()
        {
            RunOnUiThread(() =>
            {
                DbService.Connect(Settings.SelectedNanoApp);
                var vignettes = DbService.GetVignettes() ?? new List<VignetteItem>();
                ListView listview = FindViewById<ListView>(Resource.Id.vignettes);
                VignettesAdapter = new VignetteListAdapter(this, vignettes);

                FindViewById<TextView>(Resource.Id.labelVignettePartCount).Text = vignettes.Count.ToString();

                listview.Adapter = VignettesAdapter;

                listview.Visibility = vignettes.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
                FindViewById<RelativeLayout>(Resource.Id.noVignettes).Visibility = vignettes.Count > 0 ? ViewStates.Gone : ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.labelVignettePartCount).Visibility = vignettes.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        /// <summary>
        /// Item ids 0, 1 and 2 match the cases in OnContextItemSelected, and the next-year entry
        /// (id 2) is added only for an expired vignette. The cast holds because the vignette
        /// ListView is the view registered for a context menu in OnCreate.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            var info = (AdapterView.AdapterContextMenuInfo)menuInfo;

            if (v.Id == Resource.Id.vignettes)
            {
                menu.Add(0, 0, 0, GetString(Resource.String.pokaziRacun));
                menu.Add(0, 1, 1, GetString(Resource.String.deleteLicensePlateVignette));
                if (VignettesAdapter[info.Position].VignetteExpired)
                {
                    menu.Add(0, 2, 2, GetString(Resource.String.vignetteNextYear));
                }
            }
        }


        /// <summary>
        /// Acts on the long-pressed vignette, found by info.Position in the current
        /// VignettesAdapter.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            var info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;

            switch (item.ItemId)
            {
                case 0:
                    // Cached invoices are stored under FilesDir. The name is the Base64 of the
                    // UTF-8 bytes of the invoice GUID, followed by .pdf, and a null GUID is
                    // encoded as an empty string.
                    var fileName = $"{Convert.ToBase64String(Encoding.UTF8.GetBytes(VignettesAdapter[info.Position].InvoiceDocumentGuid ?? string.Empty))}.pdf";
                    var fileUri = Uri.FromFile(new File(Path.Combine(FilesDir.AbsolutePath, fileName)));

                    // Lookup order: first the cached PDF under that name, then a file named by the
                    // matching invoice-document record, and, if neither exists, a download. The
                    // download is refused for an expired vignette or when there is no network.
                    if (FilesDir.List().Contains(fileName))
                    {
                        Show(new File(fileUri.Path));
                        return true;
                    }

                    DbService.Connect(Settings.SelectedNanoApp);

                    var invoices = DbService.GetInvoiceDocuments();

                    // Find returns null when no record has the same GUID, and the stored-file
                    // branch is then skipped. The record's file name must also be listed in
                    // FilesDir.
                    if (invoices.Count > 0 && invoices.Find(d => d.InvoiceDocumentGuid == VignettesAdapter[info.Position].InvoiceDocumentGuid) != null)
                    {
                        var invoiceFileName = invoices.Find(d => d.InvoiceDocumentGuid == VignettesAdapter[info.Position].InvoiceDocumentGuid).FileName;
                        if (invoiceFileName != null && FilesDir.List().Contains(invoiceFileName))
                        {
                            var fileUriInvoice = Uri.FromFile(new File(Path.Combine(FilesDir.AbsolutePath, invoiceFileName)));
                            Show(new File(fileUriInvoice.Path));
                            return true;
                        }
                    }

                    DateTime validToDate; string localizedValidToDate;
                    // Only a ValidTo that parses and is strictly before today counts as expired.
                    // An unparsable date falls through to the network check and the download.
                    if (DateTimeHelper.TryConvertUnknownDateToDateTime(VignettesAdapter[info.Position].ValidTo, out validToDate, out localizedValidToDate)
                        && validToDate < DateTime.Today)
                    {
                        ShowAlert(GetString(Resource.String.error_vignette_next_year), GetString(Resource.String.no_invoice_for_expired_vignette), null);
                        return true;
                    }

                    if (NetworkService.Status == NetworkStatus.NotReachable)
                    {
                        ShowAlert(GetString(Resource.String.no_internet), GetString(Resource.String.no_internet_documents), null);
                        return true;
                    }

                    // The document is fetched from the mobile base URL's carrie/GetDocument
                    // endpoint, using the invoice id and GUID.
                    var completeUrl =
                        $"{UrlService.GetMobileUrl(this)}/carrie/GetDocument?id={VignettesAdapter[info.Position].InvoiceDocumentId}&guid={VignettesAdapter[info.Position].InvoiceDocumentGuid}";

                    // The download runs on a thread-pool task, so this method returns true before
                    // it finishes. The bytes are written to the cache path built above, so the
                    // next request for this vignette opens the local file. Any exception from the
                    // download or the write shows an alert, and the spinner is hidden either way.
                    Task.Run(async () =>
                        {
                            using (WebClientWithTimeout client = new WebClientWithTimeout((int)TimeSpan.FromSeconds(30).TotalMilliseconds))
                            {
                                try
                                {
                                    ShowProgressBar();
                                    var fileData = await client.DownloadDataTaskAsync(completeUrl);
                                    System.IO.File.WriteAllBytes(fileUri.Path, fileData);
                                    Show(new File(fileUri.Path));
                                }
                                catch (Exception)
                                {
                                    ShowAlert(GetString(Resource.String.title_downloads_page_download_unavilable), GetString(Resource.String.no_internet_documents), null);
                                }
                                finally
                                {
                                    HideProgressBar();
                                }
                            }
                        }
                        );

                    return true;

                case 1:

                    // Deletes by vignette id and licence plate, then rebuilds the adapter so list
                    // positions match the database again.
                    DbService.DeleteVignette(VignettesAdapter[info.Position].VignetteId, VignettesAdapter[info.Position].LicensePlate);
                    UpdateVignetteList();
                    return true;

                case 2:
                    // A vignette without a country code gets an alert. Otherwise the purchase page
                    // opens with the vignette id and licence plate in the query string.
                    if (string.IsNullOrEmpty(VignettesAdapter[info.Position].CountryCode))
                    {
                        ShowAlert(GetString(Resource.String.error_vignette_next_year), GetString(Resource.String.problem_vignette_next_year), null);
                    }
                    else
                    {
                        BrowseTo($"{UrlService.GetPurchaseUrl(this)}/?vignetteId={VignettesAdapter[info.Position].VignetteId}&licensePlateNumber={VignettesAdapter[info.Position].LicensePlate}");
                    }
                    return true;

                default:
                    return base.OnContextItemSelected(item);
            }
        }

        /// <summary>
        /// Only records which drawer row was tapped and closes the drawer. The action itself runs
        /// in the DrawerClosed handler.
        /// </summary>
        private void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (NavigationDrawer != null)
            {
                NavigationDrawerPosition = e.Position;
                NavigationDrawerClicked = true;
                NavigationDrawer.CloseDrawer((int)GravityFlags.Start);
                NavigationDrawer.Pressed = false;
            }
        }

        private void BrowseTo(string url)
        {
            if ((!String.IsNullOrEmpty(url) && url.StartsWith("file:///android_asset/")) ||
                NetworkService.Status != NetworkStatus.NotReachable && !String.IsNullOrEmpty(url))
            {
                // HTTP and HTTPS URLs are first probed with HttpHelper.UrlTest. A result of 1
                // opens the URL, and any other result opens UrlService's error page. The
                // continuation may run off the UI thread, which is why NavigateToWebActivity and
                // HideProgressBar marshal their work onto it.
                if (url.StartsWith("http"))
                {
                    ShowProgressBar();
                    HttpHelper.UrlTest(url).ContinueWith(async response =>
                    {
                        if (await response == 1)
                        {
                            NavigateToWebActivity(url);
                        }
                        else
                        {
                            NavigateToWebActivity(UrlService.GetErrorUrl(this));
                        }
                        HideProgressBar();
                    }
                        );
                }
                else
                {
                    // Non-HTTP URLs, such as bundled assets, open without the probe.
                    NavigateToWebActivity(url);
                }
            }
            else
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                var alertDialog = builder.Create();
                alertDialog.SetMessage(GetString(Resource.String.no_internet_documents));
                alertDialog.SetTitle(GetString(Resource.String.no_internet));
                alertDialog.SetButton(GetString(Resource.String.close), (s, e) =>
                {
                    alertDialog.Dismiss();
                });
                alertDialog.Show();
            }
        }
        
        /// <summary>
        /// Shows a confirmation first when Android reports that a rationale should be shown, and
        /// requests the permission only if the user confirms; otherwise it requests the permission
        /// directly. The answer arrives in OnRequestPermissionsResult under REQUEST_PHONE_STATE.
        /// </summary>
        private async Task RequestPhoneStatePermissions()
        {
            if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.ReadPhoneState))
            {
                bool result = await ShowConfirmationAlert("title", "text");
                if (result)
                {
                    ActivityCompat.RequestPermissions(this, PERMISSIONS_PHONE_STATE, REQUEST_PHONE_STATE);
                }
            }
            else
            {
                ActivityCompat.RequestPermissions(this, PERMISSIONS_PHONE_STATE, REQUEST_PHONE_STATE);
            }
        }

        /// <summary>
        /// Request code for the phone-state permission. It shares the value 0 with
        /// WebActivityResult but arrives through OnRequestPermissionsResult, not OnActivityResult.
        /// </summary>
        private static readonly int REQUEST_PHONE_STATE = 0;
        private static string[] PERMISSIONS_PHONE_STATE = { Manifest.Permission.ReadPhoneState };

        /// <summary>
        /// When PermissionUtil.VerifyPermissions accepts the phone-state grant results, opens
        /// settings for a result, with the same steps as the drawer's settings entry. Any other
        /// outcome does nothing.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == REQUEST_PHONE_STATE && PermissionUtil.VerifyPermissions(grantResults))
            {
                UrlService.GetPurchaseUrl(this);
                Intent i = new Intent(this, typeof(SettingsActivity));
                StartActivityForResult(i, SettingsResult);
            }
        }

        /// <summary>
        /// Starts WebActivity on the UI thread with the URL in the "url" extra. Its result comes
        /// back under WebActivityResult.
        /// </summary>
        private void NavigateToWebActivity(string url)
        {
            RunOnUiThread(() =>
            {
                Intent i = new Intent(this, typeof(WebActivity));
                i.PutExtra("url", url);
                StartActivityForResult(i, WebActivityResult);
            });
        }

        /// <summary>
        /// Back first closes an open drawer, and only leaves the screen when the drawer is already
        /// closed.
        /// </summary>
        public override void OnBackPressed()
        {
            if (NavigationDrawer.IsDrawerOpen((int)GravityFlags.Start))
            {
                NavigationDrawer.CloseDrawer((int)GravityFlags.Start);
                NavigationDrawer.Pressed = false;
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Progress is null when OnCreate finished early, and these calls then do nothing.
        /// Otherwise the change is posted to the UI thread, so background tasks may call them.
        /// </summary>
        public override void ShowProgressBar()
        {
            if (Progress != null)
            {
                RunOnUiThread(() =>
                {
                    Progress.Indeterminate = true;
                    Progress.Visibility = ViewStates.Visible;
                });
            }
        }

        /// <summary>
        /// Also resets the bar to non-indeterminate with zero progress before hiding it.
        /// </summary>
        public override void HideProgressBar()
        {
            if (Progress != null)
            {
                RunOnUiThread(() =>
                {
                    Progress.Indeterminate = false;
                    Progress.Progress = 0;
                    Progress.Visibility = ViewStates.Gone;
                });
            }
        }

        /// <summary>
        /// Toggles the drawer in the same way as the menu button handler.
        /// </summary>
        public override void ShowMenu()
        {
            if (NavigationDrawer.IsDrawerOpen((int)GravityFlags.Start))
            {
                NavigationDrawer.CloseDrawer((int)GravityFlags.Start);
                NavigationDrawer.Pressed = false;
            }
            else
            {
                NavigationDrawer.OpenDrawer((int)GravityFlags.Start);
            }
        }

		/// <summary>
		/// Accepts a certificate only when the checks report SslPolicyErrors.None. Any reported
		/// policy error rejects the connection.
		/// </summary>
		protected bool ValidateCertificate(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

    }
}
