/*
 * Names a deployment environment together with its base URL and a change-vignette flow flag.
 */
namespace brabeRex.Core.Models
{
    public class EnvironmentModel
    {
        public string EnvironmentName { get; set; }

        public string EnvironmentBaseUrl { get; set; }

        public bool NewChangeVignetteFlow { get; set; }

        /// <summary>
        /// Only the name and URL are set here; the flag stays false until it is assigned.
        /// </summary>
        public EnvironmentModel(string environmentName, string environmentBaseUrl)
        {
            EnvironmentName = environmentName;
            EnvironmentBaseUrl = environmentBaseUrl;
        }
    }
}
