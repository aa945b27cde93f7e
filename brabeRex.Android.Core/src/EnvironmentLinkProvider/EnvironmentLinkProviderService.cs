namespace brabeRex.Android.Core.EnvironmentLinkProvider
{
    #region Using

    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    #endregion Using

    [GeneratedCode("System.Web.Services", "4.7.3056.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "EnvironmentLinkProviderServiceSoap", Namespace = "http://tempuri.org/")]
    public partial class EnvironmentLinkProviderService : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/GetEnvironmentLink", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetEnvironmentLink(string telNumber)
        {
            object[] results = this.Invoke("GetEnvironmentLink", new object[] { telNumber });
            return (string)results[0];
        }
    }

    [GeneratedCode("System.Web.Services", "4.7.3056.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class GetEnvironmentLinkCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetEnvironmentLinkCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }
    }
}
