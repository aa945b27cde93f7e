using System;

namespace brabeRex.Core.Interfaces
{
    /// <summary>
    /// Builds page URLs for the current environment.
    /// </summary>
    public interface IUrlService
    {
        string CurrentEnvironment { get; }

        string GetPurchaseUrl(IUiCommands uiCommads);

        string GetCheckUrl(IUiCommands uiCommads);

        string GetClaimUrl(IUiCommands uiCommads);

        string GetAddVignetteUrl(IUiCommands uiCommads);

        string GetCorrectionUrl(IUiCommands uiCommads);

        string GetShowMessagesUrl(IUiCommands uiCommads);

        string GetInformationUlr(IUiCommands uiCommads);

        string GetTermsUlr(IUiCommands uiCommads);

        string GetHelpUlr(IUiCommands uiCommads);

        string GetErrorUrl(IUiCommands uiCommads);

        string GetMobileUrl(IUiCommands uiCommads);

        /// <summary>
        /// Raised when the change-vignette flow setting changes.
        /// </summary>
        event EventHandler<EventArgs> NewChangeVignetteFlowEvent;
    }
}
