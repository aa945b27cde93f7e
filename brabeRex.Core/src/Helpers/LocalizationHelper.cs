/*
 * Picks one translated value from a JSON localization collection: the entry whose Language equals
 * the given code, then the English entry, then an empty string.
 */
using brabeRex.Core.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace brabeRex.Core.Helpers
{
    public static class LocalizationHelper
    {
        /// <summary>
        /// The language comparison is exact and case-sensitive, and for a duplicate language the
        /// first entry wins; malformed JSON makes the deserializer throw rather than return empty.
        /// </summary>
        public static string GetLocalizedString(string json, string countryCode)
        {
            var localizationCollection = JsonConvert.DeserializeObject<LocalizationCollection>(json);

            if (localizationCollection != null && localizationCollection.List != null)
            {
                if (localizationCollection.List.Any(o => o.Language == countryCode))
                    return localizationCollection.List.First(o => o.Language == countryCode).Value;

                if (localizationCollection.List.Any(o => o.Language == "EN"))
                    return localizationCollection.List.First(o => o.Language == "EN").Value;
            }

            return string.Empty;
        }
    }
}
