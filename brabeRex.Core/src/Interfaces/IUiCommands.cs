/*
 * Platform UI operations called from shared code: navigation, menu, progress bar, soft keyboard,
 * alerts, a date picker, PDF download and resource strings. Confirmation and date picking hand
 * their results back through Action<string> callbacks rather than through return values.
 */
using System;

namespace brabeRex.Core.Interfaces
{
    public interface IUiCommands
    {
        void NavigateHome();

        void ShowMenu();

        void ShowProgressBar();

        void HideProgressBar();

        void HideSoftKeyboard();

        void ShowAlert(string title, string text, Action okAction = null);

        void ShowModalAlert(string title, string text, Action okAction);

        void ProcessConfirmationAlertAsync(string title, string text, string onConfirm, string onCancel, Action<string> okAction);

        void ShowDatePicker(DateTime date, DateTime minDate, DateTime maxDate, string callbackFunctionName, string culture, Action<string> loadUrl);

        object GetContext();

        void DownloadPDF(string fileName, string completeUrl);

        string GetLocalString(int resourceId);
    }
}
