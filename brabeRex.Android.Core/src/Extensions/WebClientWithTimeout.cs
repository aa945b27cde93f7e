/*
 * A WebClient that applies its Timeout, in milliseconds, to every request it creates; changing
 * Timeout after construction affects requests created afterwards.
 */
namespace brabeRex.Android.Core.Extensions
{
    using System;
    using System.Net;

    public class WebClientWithTimeout : WebClient
    {
        public WebClientWithTimeout(int timeout)
        {
            this.Timeout = timeout;
        }

        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest webRequest = base.GetWebRequest(uri);
            webRequest.Timeout = this.Timeout;
            return webRequest;
        }
    }
}
