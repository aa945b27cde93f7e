namespace brabeRex.Android.Core.EnvironmentLinkProvider
{
    #region Using

    using System.CodeDom.Compiler;

    #endregion Using

    [GeneratedCode("System.Web.Services", "4.7.3056.0")]
    public delegate void GetEnvironmentLinkCompletedEventHandler(object sender, GetEnvironmentLinkCompletedEventArgs e);
}
