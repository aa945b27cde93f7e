/*
 * JSON wrapper for a boolean flag, read from a lowercase value property.
 */
using Newtonsoft.Json;

namespace brabeRex.Core.Models
{
    public class NewChangeVignetteFlow
    {
        [JsonProperty("value")]
        public bool Value { get; set; }
    }
}
