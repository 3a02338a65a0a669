namespace FenlaVexClient.iGaleria24ERPSrv {
    using System.Web.Services;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    public delegate void ImportXMLCompletedEventHandler(object sender, ImportXMLCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Service_2_0Soap", Namespace="http://tempuri.org/")]
    public partial class Service_2_0 : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ImportXML", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Status ImportXML(ClientInfo clientInfo, XmlData xmlData, ref int packageId, int mode, bool lastPackage) {
            object[] results = this.Invoke("ImportXML", new object[] {
                        clientInfo,
                        xmlData,
                        packageId,
                        mode,
                        lastPackage});
            packageId = ((int)(results[1]));
            return ((Status)(results[0]));
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class ClientInfo {
        /// <remarks/>
        public int CustomerId { get; set; }
        /// <remarks/>
        public int ShopId { get; set; }
        /// <remarks/>
        public int Pin { get; set; }
        /// <remarks/>
        public string Hash { get; set; }
        /// <remarks/>
        public string Program { get; set; }
        /// <remarks/>
        public string Version { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class XmlData {
        /// <remarks/>
        public System.Xml.XmlNode Xml { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Status {
        /// <remarks/>
        public int Code { get; set; }
        /// <remarks/>
        public string Message { get; set; }
        /// <remarks/>
        public string Description { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    public partial class ImportXMLCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ImportXMLCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <remarks/>
        public Status Result { get { this.RaiseExceptionIfNecessary(); return ((Status)(this.results[0])); } }
        /// <remarks/>
        public int packageId { get { this.RaiseExceptionIfNecessary(); return ((int)(this.results[1])); } }
    }
}
