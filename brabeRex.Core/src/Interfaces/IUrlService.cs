/*
 * Declares a contract that returns URL strings, one getter per page, each taking an IUiCommands
 * argument, plus an environment name and a change notification.
 */
using System;

namespace brabeRex.Core.Interfaces
{
    /// <summary>
    /// Builds page URLs for the current environment.
    /// </summary>
    public interface IUrlService
    {
        /// <summary>
        /// Read-only through this interface; implementations decide how this value is set.
        /// </summary>
        string CurrentEnvironment { get; }

        /// <summary>
        /// Each getter shares this signature, so callers must supply an IUiCommands instance for
        /// every URL requested.
        /// </summary>
        string GetPurchaseUrl(IUiCommands uiCommands);

        string GetCheckUrl(IUiCommands uiCommands);

        string GetClaimUrl(IUiCommands uiCommands);

        string GetAddVignetteUrl(IUiCommands uiCommands);

        string GetCorrectionUrl(IUiCommands uiCommands);

        string GetShowMessagesUrl(IUiCommands uiCommands);

        string GetInformationUrl(IUiCommands uiCommands);

        string GetTermsUrl(IUiCommands uiCommands);

        string GetHelpUrl(IUiCommands uiCommands);

        string GetErrorUrl(IUiCommands uiCommands);

        string GetMobileUrl(IUiCommands uiCommands);

        /// <summary>
        /// Raised when the change-vignette flow setting changes.
        /// </summary>
        event EventHandler<EventArgs> NewChangeVignetteFlowEvent;
    }
}
