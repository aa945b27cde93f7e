/*
 * Sends one GET to the URL and reduces the outcome to 1 for a 2xx answer and 0 for anything else.
 */
namespace brabeRex.Android.Core.Helpers
{
    #region Using

    using System;
    using System.Net;
    using System.Threading.Tasks;

    #endregion Using

    public static class HttpHelper
    {
        /// <summary>
        /// 1 where the page answers with success, else 0.
        /// </summary>
        public static async Task<int> UrlTest(string url)
        {
            try
            {
                using (var response = (HttpWebResponse)await WebRequest.CreateHttp(url).GetResponseAsync())
                {
                    return (int)response.StatusCode >= 200 && (int)response.StatusCode < 300 ? 1 : 0;
                }
            }
            catch (Exception)
            {
                // HttpWebRequest throws WebException for 4xx and 5xx statuses, so those end here
                // as 0, as network failures do.
                return 0;
            }
        }
    }
}
