/*
 * One translation: a language code and its text value.
 */
namespace brabeRex.Core.Models
{
    public class Localization
    {
        public string Language { get; set; }
        public string Value { get; set; }
    }
}
