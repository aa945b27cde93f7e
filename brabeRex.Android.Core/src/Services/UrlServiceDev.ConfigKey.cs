/*
 * Reads one environment setting by downloading JSON from the base URL's carrie/GetConfigKey
 * endpoint and deserializing it into a NewChangeVignetteFlow, blocking the calling thread
 * meanwhile.
 */
using System;
using brabeRex.Android.Core.Extensions;
using brabeRex.Core.Models;
using Newtonsoft.Json;

namespace brabeRex.Android.Core.Services
{
    public partial class UrlServiceDev
    {
        /// <summary>
        /// reads the NewChangeVignetteFlow config key of the environment
        /// </summary>
        private NewChangeVignetteFlow GetConfigKeyNewChangeVignetteFlow(string baseUrl)
        {
            using (var client = new WebClientWithTimeout((int)TimeSpan.FromSeconds(30).TotalMilliseconds))
            {
                // Nothing here catches errors, so a network failure or timeout from DownloadString
                // reaches the caller.
                var json = client.DownloadString($"{baseUrl}/carrie/GetConfigKey?key=NewChangeVignetteFlow");
                return JsonConvert.DeserializeObject<NewChangeVignetteFlow>(json);
            }
        }
    }
}
