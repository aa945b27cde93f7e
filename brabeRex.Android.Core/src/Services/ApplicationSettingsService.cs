namespace brabeRex.Android.Core.Services
{
    #region Using
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;

    using brabeRex.Core.Enums;
    using brabeRex.Core.Interfaces;

    using System;
    #endregion Using

    public class ApplicationSettingsService : IApplicationSettingsService
    {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSettingsService"/> class.
        /// </summary>
        /// <param name="deviceService">
        /// The device service.
        /// </param>
        /// <param name="networkService">
        /// The network service.
        /// </param>
        /// <param name="urls">
        /// The Urls.
        /// </param>
        public ApplicationSettingsService(IDeviceService deviceService, INetworkService networkService, IUrlService urls)
        {
            this.UrlService = urls;
        }

        #endregion

        #region Properties

        private IUrlService UrlService { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether event extension enable.
        /// </summary>
        public bool ExtensionEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether event full feature enable.
        /// </summary>
        public bool FullFeatureEnabled { get; set; }

        /// <summary>
        /// Gets event path for nano aps.
        /// </summary>
        public string NanoAppsPath => Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// Gets the selected nano appname.
        /// </summary>
        public string SelectedNanoApp => string.Empty;

        public string AppVersion
        {
            get
            {
                var appInfo = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.Services);
                return $"{appInfo.VersionName} {this.UrlService.CurrentEnvironment}";
            }
        }
        #endregion
    }
}
