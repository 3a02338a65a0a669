namespace FenlaVexClient.DALNERIXShopSrv {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void SendDataCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void ReceiveDataCompletedEventHandler(object sender, ReceiveDataCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ShopSrvSoap", Namespace="http://tempuri.org/")]
    public partial class ShopSrv : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SendData", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SendData(int shopId, string hash, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] data, string encoding) {
            this.Invoke("SendData", new object[] {
                        shopId,
                        hash,
                        data,
                        encoding});
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ReceiveData", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] ReceiveData(int shopId, string hash, ReceiveOptions options) {
            object[] results = this.Invoke("ReceiveData", new object[] {
                        shopId,
                        hash,
                        options});
            return ((byte[])(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetHash", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int SetHash(int shopId, string acronym, string pin, string shopName, string hash) {
            object[] results = this.Invoke("SetHash", new object[] {
                        shopId,
                        acronym,
                        pin,
                        shopName,
                        hash});
            return ((int)(results[0]));
        }
    }

    /// <remarks/>
    [System.FlagsAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum ReceiveOptions {
        /// <remarks/>
        CDN_INFO = 1,
        /// <remarks/>
        CF_RECEIV_COMPL = 2,
        /// <remarks/>
        CS_FIELDS = 4,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public partial class ReceiveDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ReceiveDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <remarks/>
        public byte[] Result { get { this.RaiseExceptionIfNecessary(); return ((byte[])(this.results[0])); } }
    }

    /// <summary>
    /// The e-shop connector's client: every call carries the shop's id and hash given at creation.
    /// </summary>
    public class DalnerixShopSrvClient {
        private readonly ShopSrv service;
        private readonly int shopId;
        private readonly string hash;

        public DalnerixShopSrvClient(string url, int shopId, string hash) {
            this.service = new ShopSrv { Url = url };
            this.shopId = shopId;
            this.hash = hash;
        }

        public byte[] ReceiveData(ReceiveOptions options) {
            return service.ReceiveData(shopId, hash, options);
        }

        /// <summary>The data go as they are, with the name of the encoding they are written in.</summary>
        public void SendData(byte[] data, System.Text.Encoding encoding) {
            service.SendData(shopId, hash, data, encoding.WebName);
        }

        public void SendData(System.IO.Stream data, System.Text.Encoding encoding) {
            var buffer = new System.IO.MemoryStream();
            data.CopyTo(buffer);
            SendData(buffer.ToArray(), encoding);
        }

        public int SetHash(string acronym, string pin, string shopName, string hash) {
            return service.SetHash(shopId, acronym, pin, shopName, hash);
        }
    }
}
