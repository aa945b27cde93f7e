/*
 * Resolves, for each device telephone number, a base web address and environment name, caches them
 * in BaseUrl, and builds page URLs from that base or returns fixed local asset pages. On the first
 * request for a number it asks the link providers in list order until one answers. It follows
 * answers flagged as redirects to further providers, and falls back to a fixed portal address when
 * nothing usable comes back. It then stores a new change-vignette flow flag for that entry. When
 * the flag differs from the user's saved value, it saves the new value and raises
 * NewChangeVignetteFlowEvent.
 */
using System;
using System.Collections.Generic;
using System.Net;
using brabeRex.Core.Enums;
using brabeRex.Core.Interfaces;
using brabeRex.Core.Models;
using brabeRex.Android.Core.EnvironmentLinkProvider;

namespace brabeRex.Android.Core.Services
{
    public partial class UrlServiceDev : IUrlService
    {
        public UrlServiceDev(IDeviceService deviceService, INetworkService networkService, IUserService user)
        {
            DeviceService = deviceService;
            NetworkService = networkService;
            User = user;

            BaseUrl = new Dictionary<string, EnvironmentModel>();
            EnvironmentLinkProvidersUrls = new List<string>
            {
                "https://portal.example/scm/EnvironmentLinkProviderService",
                "https://provider-two.example/scm/EnvironmentLinkProviderService",
                "https://provider-three.example/EnvironmentLinkProviderService",
                "http://dev-provider.example:8888/main-scm/EnvironmentLinkProviderService"
            };
            // This is a process-wide setting, so requests made anywhere in the app after
            // construction stop sending the Expect: 100-continue header.
            ServicePointManager.Expect100Continue = false;

            // A single provider service is shared by all lookups; GetBaseUrl rewrites its Url
            // before each attempt, so the index read here only matters when the value is first
            // created.
            LinkService = new Lazy<EnvironmentLinkProviderService>(() =>
            {
                return new EnvironmentLinkProviderService
                {
                    Url = EnvironmentLinkProvidersUrls[CurrentEnvironmentLinkProviderIndex]
                };
            });

        }

        private IDeviceService DeviceService { get; set; }
        private IUserService User { get; set; }
        private INetworkService NetworkService { get; set; }
        private Lazy<EnvironmentLinkProviderService> LinkService { get; set; }
        /// <summary>
        /// Keyed by telephone number, with a null number stored under the empty string; once an
        /// entry exists, later calls reuse it without any network request.
        /// </summary>
        private Dictionary<string, EnvironmentModel> BaseUrl { get; set; }
        public string CurrentEnvironment { get; private set; }
        private List<string> EnvironmentLinkProvidersUrls { get; set; }
        private int CurrentEnvironmentLinkProviderIndex { get; set; }

        /// <summary>
        /// create url to purchase page
        /// </summary>
        public string GetPurchaseUrl(IUiCommands uiCommands)
        {
            string url = GetBaseUrl(uiCommands);
            return !string.IsNullOrEmpty(url) ? (string.Format("{0}/purchase/", url)) : null;
        }

        /// <summary>
        /// create url to check page
        /// </summary>
        public string GetCheckUrl(IUiCommands uiCommands)
        {
            string url = GetBaseUrl(uiCommands);
            return !string.IsNullOrEmpty(url) ? (string.Format("{0}/check/", url)) : null;
        }

        /// <summary>
        /// create url to claim page
        /// </summary>
        public string GetClaimUrl(IUiCommands uiCommands)
        {
            string url = GetBaseUrl(uiCommands);
            return !string.IsNullOrEmpty(url) ? (string.Format("{0}/claim/", url)) : null;
        }

        public string GetAddVignetteUrl(IUiCommands uiCommands)
        {
            string url = GetBaseUrl(uiCommands);
            return !string.IsNullOrEmpty(url) ? (string.Format("{0}/carrie/addvignette/", url)) : null;
        }

        /// <summary>
        /// create url to correction page
        /// </summary>
        public string GetCorrectionUrl(IUiCommands uiCommands)
        {
            string url = GetBaseUrl(uiCommands);
            return !string.IsNullOrEmpty(url) ? (string.Format("{0}/correction/", url)) : null;
        }

        /// <summary>
        /// create url to show messages
        /// </summary>
        public string GetShowMessagesUrl(IUiCommands uiCommands)
        {
            // Local asset pages need no base lookup, network or progress bar.
            return "file:///android_asset/inbox-view.html";
        }

        public string GetInformationUrl(IUiCommands uiCommands)
        {
            return "file:///android_asset/info.html";
        }
        public string GetTermsUrl(IUiCommands uiCommands)
        {
            return "file:///android_asset/terms.html";
        }

        public string GetHelpUrl(IUiCommands uiCommands)
        {
            return "file:///android_asset/help.html";
        }

        public string GetErrorUrl(IUiCommands uiCommands)
        {
            return "file:///android_asset/localerror.html";
        }

        public string GetMobileUrl(IUiCommands uiCommands)
        {
            // Returns the raw base, which may be null when offline and nothing is cached yet.
            return GetBaseUrl(uiCommands);
        }

        public event EventHandler<EventArgs> NewChangeVignetteFlowEvent;
        /// <summary>
        /// Raised only from GetBaseUrl, after the user's stored flag has been updated.
        /// </summary>
        protected void OnNewChangeVignetteFlowChanged()
        {
            NewChangeVignetteFlowEvent?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// get base url
        /// </summary>
        private string GetBaseUrl(IUiCommands uiCommands)
        {
            // The progress bar is hidden on both the offline return and the normal return below.
            uiCommands.ShowProgressBar();
            var tn = DeviceService.TelephoneNumber;

            if (!BaseUrl.ContainsKey(tn ?? string.Empty))
            {
                // When offline, nothing is cached and null is returned, so the next call tries the
                // lookup again.
                if (NetworkService.Status != NetworkStatus.NotReachable)
                {
                    try
                    {
                        // Each new number starts again from the first provider, whatever index an
                        // earlier lookup ended on.
                        CurrentEnvironmentLinkProviderIndex = 0;
                        LinkService.Value.Url = EnvironmentLinkProvidersUrls[CurrentEnvironmentLinkProviderIndex];
                        string[] urlParams = null;
                        while (urlParams == null)
                        {
                            urlParams = GetEnvironmentLink(LinkService, tn);
                            // Stops at the first answer or at the last provider; with four
                            // providers that all fail, indices 0 to 3 are tried and urlParams
                            // stays null.
                            if (urlParams != null || CurrentEnvironmentLinkProviderIndex >= EnvironmentLinkProvidersUrls.Count - 1)
                            {
                                break;
                            }
                            CurrentEnvironmentLinkProviderIndex++;
                            LinkService.Value.Url = EnvironmentLinkProvidersUrls[CurrentEnvironmentLinkProviderIndex];
                        }

                        int loopControl = 0;

                        // An answer is split on '|' into an address, an environment name and, when
                        // the third field equals "True", a flag meaning the address is another
                        // provider to ask.
                        while (urlParams != null && urlParams.Length > 2 && urlParams[2] == bool.TrueString)
                        {
                            // The lambda reads urlParams when GetEnvironmentLink first touches
                            // Value, before urlParams is reassigned, so each hop queries the
                            // address from the previous answer.
                            var linkService = new Lazy<EnvironmentLinkProviderService>(() =>
                            {
                                return new EnvironmentLinkProviderService
                                {
                                    Url = urlParams[0]
                                };
                            });
                            urlParams = GetEnvironmentLink(linkService, tn);
                            loopControl++;
                            // The counter reaches 8 on the eighth redirect request, and that
                            // request's answer is replaced by null, so only answers from the first
                            // seven requests can be kept.
                            if (loopControl > 7)
                            {
                                urlParams = null;
                                break;
                            }
                        }
                        if (urlParams != null)
                        {
                            // Field 0 becomes the base address and field 1 the environment name,
                            // with an empty name when the answer has a single field.
                            BaseUrl[tn ?? string.Empty] = new EnvironmentModel(urlParams.Length > 1 ? urlParams[1] : string.Empty, urlParams[0]);
                            CurrentEnvironment = urlParams.Length > 1 ? urlParams[1] : string.Empty;
                        }
                        else
                        {
                            // When no provider gives a usable answer, a fixed portal base with an
                            // empty environment name is cached for this number.
                            BaseUrl[tn ?? string.Empty] = new EnvironmentModel(string.Empty, "https://portal.example/scm/");
                            CurrentEnvironment = string.Empty;
                        }
                    }
                    catch
                    {
                        // Any exception during the lookup leads to the same fallback, so an entry
                        // always exists before the flag step reads it.
                        BaseUrl[tn ?? string.Empty] = new EnvironmentModel(string.Empty, "https://portal.example/scm/");
                        CurrentEnvironment = string.Empty;
                    }

                    try
                    {
                        // The flag is fetched using the base just cached; a null result or any
                        // exception sets it to false.
                        NewChangeVignetteFlow newChangeVignetteFlow = GetConfigKeyNewChangeVignetteFlow(BaseUrl[tn ?? string.Empty].EnvironmentBaseUrl);
                        if (newChangeVignetteFlow != null)
                        {
                            BaseUrl[tn ?? string.Empty].NewChangeVignetteFlow = newChangeVignetteFlow.Value;
                        }
                        else
                        {
                            BaseUrl[tn ?? string.Empty].NewChangeVignetteFlow = false;
                        }
                    }
                    catch
                    {
                        BaseUrl[tn ?? string.Empty].NewChangeVignetteFlow = false;
                    }
                }
                else
                {
                    uiCommands.HideProgressBar();
                    return null;
                }
            }
            else
            {
                // A cached entry only refreshes CurrentEnvironment, with no network access.
                CurrentEnvironment = BaseUrl[tn ?? string.Empty].EnvironmentName;
            }
            uiCommands.HideProgressBar();
            // This comparison runs on every call, cached or not, and the event fires only when the
            // entry's flag differs from the user's saved one.
            if (User.GetNewChangeVignetteFlow() != BaseUrl[tn ?? string.Empty].NewChangeVignetteFlow)
            {
                User.SaveNewChangeVignetteFlow(BaseUrl[tn ?? string.Empty].NewChangeVignetteFlow);
                OnNewChangeVignetteFlowChanged();
            }
            return BaseUrl[tn ?? string.Empty].EnvironmentBaseUrl;
        }

        /// <summary>
        /// Each query gets a 5000 ms timeout and sends the number, or an empty string for null. A
        /// timeout, any other exception, or a null reply that makes Split throw all return null,
        /// which callers treat as no answer.
        /// </summary>
        private string[] GetEnvironmentLink(Lazy<EnvironmentLinkProviderService> linkService, string telNumber)
        {
            try
            {
                linkService.Value.Timeout = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;
                return linkService?.Value?.GetEnvironmentLink(telNumber ?? string.Empty).Split('|');
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
