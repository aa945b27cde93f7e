/*
 * User profile mapped to camelCase JSON names through JsonProperty, so the C# property names can
 * change without altering the serialized form. Every field is a string.
 */
using Newtonsoft.Json;

namespace brabeRex.Core.Models
{
    public class UserInfo
    {
        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("middleName")]
        public string MiddleName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("zip")]
        public string Zip { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        /// <summary>
        /// Stored as text; a numeric JSON value arrives here as its string form.
        /// </summary>
        [JsonProperty("yearOfBirth")]
        public string YearOfBirth { get; set; }
    }
}
