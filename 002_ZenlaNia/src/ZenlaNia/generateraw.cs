namespace ZenlaNia {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="EDefterWSServiceSoapBinding", Namespace="http://webservice.edefter.gib.gov.tr/")]
    public class EDefterWSService : GibWsServiceBase {
        
        private System.Threading.SendOrPostCallback sendDocumentFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback getBatchStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback receiveDocumentFileOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public EDefterWSService() {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            if (ImzalamaIslemleri.TestOrCanli=="Test")
            this.Url = "https://uygtest.edefter.gov.tr/edefter/services/EDefterWSPort?wsdl";
            else
            this.Url = "https://uyg.edefter.gov.tr/edefter/services/EDefterWSPort?wsdl";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        public new string Url 
        {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }

        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event sendDocumentFileCompletedEventHandler sendDocumentFileCompleted;
        
        public event getBatchStatusCompletedEventHandler getBatchStatusCompleted;
        
        public event receiveDocumentFileCompletedEventHandler receiveDocumentFileCompleted;

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:SendDocumentFile", ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped, RequestNamespace="http://webservice.edefter.gib.gov.tr/", ResponseNamespace="http://webservice.edefter.gib.gov.tr/", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sendDocumentFile([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] attachment Attachment) {
            object[] results = this.Invoke("sendDocumentFile", new object[] {
                        Attachment});
            return ((string)(results[0]));
        }
        
        public void sendDocumentFileAsync(attachment Attachment) {
            this.sendDocumentFileAsync(Attachment, null);
        }
        
        public void sendDocumentFileAsync(attachment Attachment, object userState) {
            if ((this.sendDocumentFileOperationCompleted == null)) {
                this.sendDocumentFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsendDocumentFileOperationCompleted);
            }
            this.InvokeAsync("sendDocumentFile", new object[] {
                        Attachment}, this.sendDocumentFileOperationCompleted, userState);
        }
        
        private void OnsendDocumentFileOperationCompleted(object arg) {
            if ((this.sendDocumentFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.sendDocumentFileCompleted(this, new sendDocumentFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:GetBatchStatus", ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped, RequestNamespace="http://webservice.edefter.gib.gov.tr/", ResponseNamespace="http://webservice.edefter.gib.gov.tr/", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public durum getBatchStatus([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string paketID) {
            object[] results = this.Invoke("getBatchStatus", new object[] {
                        paketID});
            return ((durum)(results[0]));
        }
        
        public void getBatchStatusAsync(string paketID) {
            this.getBatchStatusAsync(paketID, null);
        }
        
        public void getBatchStatusAsync(string paketID, object userState) {
            if ((this.getBatchStatusOperationCompleted == null)) {
                this.getBatchStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetBatchStatusOperationCompleted);
            }
            this.InvokeAsync("getBatchStatus", new object[] {
                        paketID}, this.getBatchStatusOperationCompleted, userState);
        }
        
        private void OngetBatchStatusOperationCompleted(object arg) {
            if ((this.getBatchStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getBatchStatusCompleted(this, new getBatchStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:ReceiveDocumentFile", ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped, RequestNamespace="http://webservice.edefter.gib.gov.tr/", ResponseNamespace="http://webservice.edefter.gib.gov.tr/", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public attachment receiveDocumentFile([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string PaketID) {
            object[] results = this.Invoke("receiveDocumentFile", new object[] {
                        PaketID});
            return ((attachment)(results[0]));
        }
        
        public void receiveDocumentFileAsync(string PaketID) {
            this.receiveDocumentFileAsync(PaketID, null);
        }
        
        public void receiveDocumentFileAsync(string PaketID, object userState) {
            if ((this.receiveDocumentFileOperationCompleted == null)) {
                this.receiveDocumentFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnreceiveDocumentFileOperationCompleted);
            }
            this.InvokeAsync("receiveDocumentFile", new object[] {
                        PaketID}, this.receiveDocumentFileOperationCompleted, userState);
        }
        
        private void OnreceiveDocumentFileOperationCompleted(object arg) {
            if ((this.receiveDocumentFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.receiveDocumentFileCompleted(this, new receiveDocumentFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }

    public partial class getBatchStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getBatchStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public durum Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((durum)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    public delegate void getBatchStatusCompletedEventHandler(object sender, getBatchStatusCompletedEventArgs e);

    public partial class receiveDocumentFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal receiveDocumentFileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public attachment Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((attachment)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    public delegate void receiveDocumentFileCompletedEventHandler(object sender, receiveDocumentFileCompletedEventArgs e);

    public partial class sendDocumentFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal sendDocumentFileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    public delegate void sendDocumentFileCompletedEventHandler(object sender, sendDocumentFileCompletedEventArgs e);
}
