/*
 * Constant key strings for user preference entries; each constant's value is identical to its own
 * member name.
 */
namespace brabeRex.Core.Constants
{
    public static class PreferenceKeys
    {
        public const string Email = "Email";

        public const string TelephoneNumber = "TelephoneNumber";

        public const string PrefferedLanguage = "PrefferedLanguage";

        public const string NewChangeVignetteFlow = "NewChangeVignetteFlow";
    }
}
