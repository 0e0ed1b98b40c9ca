/*
 * Wraps a SOAP web service over HTTP. GetStudyUrl makes a synchronous document/literal call named
 * GetStudyUrl with one studyId parameter, and casts the first entry of the array that Invoke
 * returns to a string. The four event-argument classes each hold the results array of an
 * asynchronous call, together with its error, its cancelled flag and its user state. Reading
 * Result first calls RaiseExceptionIfNecessary, so a failed or cancelled call throws. Otherwise
 * Result casts the first entry to the result type of that call.
 */
namespace MelsaTia.StudyViewerService.Dispatcher {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;

    /// <summary>
    /// SOAP client of the Dispatcher web service, which tells where each study is stored.
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name="DispatcherSoap", Namespace="http://tempuri.org/")]
    public partial class Dispatcher : SoapHttpClientProtocol {

        /// <summary>Answers "host;user;password;/folder/&lt;scanner guid&gt;", or an empty string for an unknown study.</summary>
        [SoapDocumentMethod("http://tempuri.org/GetStudyUrl", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GetStudyUrl(string studyId) {
            // Invoke sends the arguments in the order of this array. A SOAP fault from the server
            // surfaces here as an exception, not as an empty string.
            object[] results = this.Invoke("GetStudyUrl", new object[] { studyId });
            return (string)results[0];
        }
    }

    public partial class GetConfigurationCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal GetConfigurationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public Configuration Result {
            // When Error is set, RaiseExceptionIfNecessary throws a TargetInvocationException that
            // wraps it. When the call was cancelled, it throws an InvalidOperationException. The
            // cast runs only on success.
            get { this.RaiseExceptionIfNecessary(); return (Configuration)this.results[0]; }
        }
    }

    public partial class GetStorageServerCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal GetStorageServerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public StorageServer Result {
            get { this.RaiseExceptionIfNecessary(); return (StorageServer)this.results[0]; }
        }
    }

    public partial class GetStudyUrlByScannerAndNameCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal GetStudyUrlByScannerAndNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get { this.RaiseExceptionIfNecessary(); return (string)this.results[0]; }
        }
    }

    public partial class GetStudyUrlCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal GetStudyUrlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get { this.RaiseExceptionIfNecessary(); return (string)this.results[0]; }
        }
    }
}
