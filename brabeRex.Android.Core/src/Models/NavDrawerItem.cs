/*
 * Holds one navigation drawer entry: a title, an integer icon id, a counter text and whether the
 * counter is shown. The backing properties are private, so all access goes through the get/set
 * method pairs.
 */
namespace brabeRex.Android.Core.Models
{
    #region Using

    #endregion Using

    #region NavDrawerItem

    public class NavDrawerItem
    {
        #region Properties

        private string Title { get; set; }

        private int Icon { get; set; }

        private string Count { get; set; }

        // boolean to set visiblity of the counter
        private bool IsCounterVisible { get; set; }

        #endregion

        #region Ctor

        public NavDrawerItem(string title, int icon)
        {
            Title = title;
            Icon = icon;
            // Count starts as the text "0" and the counter stays hidden, because IsCounterVisible
            // keeps its default of false.
            Count = "0";
        }

        public NavDrawerItem(string title, int icon, bool isCounterVisible, string count)
        {
            Title = title;
            Icon = icon;
            IsCounterVisible = isCounterVisible;
            // Count is stored exactly as given, so a null argument stays null.
            Count = count;
        }

        #endregion

        #region Public members

        public string getTitle() => Title;

        public int getIcon() => Icon;

        public string getCount() => Count;

        public bool getCounterVisibility() => IsCounterVisible;

        public void setTitle(string title) => Title = title;

        public void setIcon(int icon) => Icon = icon;

        public void setCount(string count) => Count = count;

        public void setCounterVisibility(bool isCounterVisible) => IsCounterVisible = isCounterVisible;

        #endregion
    }

    #endregion NavDrawerItem
}
