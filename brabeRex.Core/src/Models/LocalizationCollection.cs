/*
 * JSON root holding the translations that LocalizationHelper searches; List may be null.
 */
using System.Collections.Generic;

namespace brabeRex.Core.Models
{
    public class LocalizationCollection
    {
        public List<Localization> List { get; set; }
    }
}
