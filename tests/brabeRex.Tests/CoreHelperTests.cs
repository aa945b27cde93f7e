/*
 * Checks the static date and localization helpers without starting the app.
 */
using System;
using brabeRex.Core.Helpers;
using Xunit;

namespace brabeRex.Tests
{
    public class CoreHelperTests
    {
        /// <summary>
        /// Each text must parse as 5 March 2024 and report the culture whose format matched. The
        /// last hu-HU row shows that writing back drops the spaces, so 2024. 03. 05. returns as
        /// 2024.03.05.
        /// </summary>
        [Theory]
        [InlineData("5. 3. 2024", "sk-SK", "05. 03. 2024")]
        [InlineData("05.03.2024", "de-DE", "05.03.2024")]
        [InlineData("2024-03-05", "pl-PL", "2024-03-05")]
        [InlineData("2024.03.05.", "hu-HU", "2024.03.05.")]
        [InlineData("2024. 03. 05.", "hu-HU", "2024.03.05.")]
        [InlineData("3/5/2024", "en-US", "3/5/2024")]
        public void DateTimeHelperFindsTheFormatAndWritesItBack(string text, string culture, string written)
        {
            Assert.True(DateTimeHelper.TryConvertUnknownDateToDateTime(text, out var date, out var found));
            Assert.Equal(new DateTime(2024, 3, 5), date);
            Assert.Equal(culture, found);
            Assert.Equal(written, DateTimeHelper.ConvertDateTimeToDate(date, found));
        }

        /// <summary>
        /// An empty text, a leading space and a day that does not exist all fail to parse.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData(" 05.03.2024")]
        [InlineData("31.02.2024")]
        public void DateTimeHelperReportsAnUnknownDate(string text)
        {
            Assert.False(DateTimeHelper.TryConvertUnknownDateToDateTime(text, out _, out _));
        }

        /// <summary>
        /// Language codes match case-sensitively, so lowercase de finds no entry and falls back to
        /// the English value.
        /// </summary>
        [Theory]
        [InlineData("DE", "Maut")]
        [InlineData("SK", "Toll")]
        [InlineData("de", "Toll")]
        public void LocalizationHelperPicksTheLanguageOrFallsBackToEnglish(string code, string expected)
        {
            Assert.Equal(expected, LocalizationHelper.GetLocalizedString("{\"List\":[{\"Language\":\"EN\",\"Value\":\"Toll\"},{\"Language\":\"DE\",\"Value\":\"Maut\"}]}", code));
        }

        /// <summary>
        /// With neither the requested language nor English present, or with no list at all, the
        /// result is empty.
        /// </summary>
        [Theory]
        [InlineData("{\"List\":[{\"Language\":\"SK\",\"Value\":\"Diaľnica\"}]}")]
        [InlineData("{}")]
        [InlineData("")]
        public void LocalizationHelperGivesEmptyWithoutAMatchOrAList(string json)
        {
            Assert.Equal(string.Empty, LocalizationHelper.GetLocalizedString(json, "DE"));
        }
    }
}
