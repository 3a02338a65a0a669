/*
 * Wraps a SOAP web-service proxy for COM callers. Each public method builds a new proxy, points it
 * at an address built from the server name, sets a 900000 ms timeout and makes one call: it
 * downloads a byte package into a file, uploads a file's bytes, or runs a SQL command on the
 * server and returns text or bytes. The plain methods build an http address through GetUrl. The
 * Secure variants build an https address through GetSecureUrl and attach a client certificate
 * found by fingerprint. No state is kept between calls, and the remaining classes are property
 * bags shaped for JSON through Newtonsoft.Json.
 */
using System;
using System.IO;

using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using System.Net.Http;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Npgsql;
using System.Threading;

namespace FenlaVexClient
{
  /// <summary>
  /// With ClassInterfaceType.None, COM clients reach this class only through IFenlaVexClient, and
  /// the ProgId lets them create it by name.
  /// </summary>
  [Guid("9BE68602-1818-4FFE-B86B-04F3B198C6D9")]
  [ProgId("CDN.XLOfflineClient.2022.1")]
  [ClassInterface(ClassInterfaceType.None)]
  public class FenlaVexClient: IFenlaVexClient
  {
    /// <summary>
    /// Returns 0 without contacting the server when serverName is empty, and returns 1 only after
    /// the downloaded bytes are on disk. A null serverName throws at the Length check.
    /// </summary>
    public int ReceiveData(int oddzialID, string fileName, string serverName)
    {
      int result = 0;
      if (serverName.Length == 0) return result;

      try
      {
        LORDAVELOfflineSrv.FenlaVexSrv xlOffline = new LORDAVELOfflineSrv.FenlaVexSrv();
        xlOffline.Url = GetUrl(serverName);
        // 900000 ms is 15 minutes per call.
        xlOffline.Timeout = 900000;

        byte[] data = xlOffline.ReceiveData(oddzialID);
        // The null payload is turned into an exception here, so no empty file is written and no
        // argument error comes from File.WriteAllBytes.
        if (data == null)
        {
          throw new Exception("Błąd podczas pobierania danych z serwera.");
        }

        File.WriteAllBytes(fileName, data);

        result = 1;
      }
      catch(Exception exc)
      {
        // Every failure reaches the caller as an exception, so the only way to get 0 back is an
        // empty serverName.
        throw exc;
      }

      return result;
    }

    public int SendData(int oddzialID, string fileName, string serverName)
    {
      int result = 0;

      try
      {
        LORDAVELOfflineSrv.FenlaVexSrv xlOffline = new LORDAVELOfflineSrv.FenlaVexSrv();
        xlOffline.Url = GetUrl(serverName);
        xlOffline.Timeout = 900000;

        // The whole file is read into memory and sent in a single call together with the id.
        xlOffline.SendData(File.ReadAllBytes(fileName), oddzialID);

        result = 1;
      }
      catch(Exception exc)
      {
        throw exc;
      }

      return result;
    }

    /// <summary>
    /// The SQL text is passed to the service unchanged, and the service's string reply is returned
    /// as it comes.
    /// </summary>
    public string ExecuteSQLCommand(string SQLCommand, string serverName)
    {
      string result = "";

      try
      {
        LORDAVELOfflineSrv.FenlaVexSrv xlOffline = new LORDAVELOfflineSrv.FenlaVexSrv();
        xlOffline.Url = GetUrl(serverName);
        xlOffline.Timeout = 900000;

        result = xlOffline.ExecuteSQLCommand(SQLCommand);
      }
      catch(Exception exc)
      {
        throw exc;
      }


      return result;
    }

    /// <summary>
    /// Works like ExecuteSQLCommand, but the reply is returned as a byte array.
    /// </summary>
    public byte[] ExecuteSQLXmlCommand(string SQLCommand, string serverName)
    {
      try
      {
        LORDAVELOfflineSrv.FenlaVexSrv xlOffline = new LORDAVELOfflineSrv.FenlaVexSrv();
        xlOffline.Url = GetUrl(serverName);
        xlOffline.Timeout = 900000;

        return xlOffline.ExecuteSQLXmlCommand(SQLCommand);
      }
      catch (Exception exc)
      {
        throw exc;
      }
    }

    private string GetUrl(string serverUrl)
    {
      if (serverUrl.StartsWith("http", StringComparison.Ordinal))
        return serverUrl + "/FenlaVexSrv/FenlaVexSrv.asmx";
      else
        return "http://" + serverUrl + "/FenlaVexSrv/FenlaVexSrv.asmx";
    }

     private string GetSecureUrl(string serverName)
    {
        if (serverName == null)
            throw new ArgumentException("Parameter null or empty", "serverName");

        if (serverName.Length == 0 )
            throw new ArgumentException("Parameter null or empty", "serverName");

        if (serverName.StartsWith("https://", StringComparison.Ordinal))
            return serverName + "/FenlaVexSrv/FenlaVexSrv.asmx";
        else
            return "https://" + serverName + "/FenlaVexSrv/FenlaVexSrv.asmx";
    }


        /// <summary>
        /// Unlike the plain methods, this has no try block and no result code. Success is shown
        /// only by returning normally, and any failure throws to the caller.
        /// </summary>
        public void SecureSendData(int oddzialID, string filename, string serverName, string certFingerprint)
    {
      LORDAVELOfflineSrv.FenlaVexSrv xlOffline = new LORDAVELOfflineSrv.FenlaVexSrv();
      xlOffline.Url = GetSecureUrl(serverName);
      xlOffline.Timeout = 900000;

            // Adding the certificate to the proxy lets the HTTPS connection present it as the
            // client's identity.
            var cert = FenlaVex.Common.Common.GetCertificate(certFingerprint);
            xlOffline.ClientCertificates.Add(cert);

            xlOffline.SendData(File.ReadAllBytes(filename), oddzialID);

    }

    public void SecureReceiveData(int oddzialID, string filename, string serverName, string certFingerprint)
    {
      LORDAVELOfflineSrv.FenlaVexSrv xlOffline = new LORDAVELOfflineSrv.FenlaVexSrv();
      xlOffline.Url = GetSecureUrl(serverName);
      xlOffline.Timeout = 900000;

      var cert = FenlaVex.Common.Common.GetCertificate(certFingerprint);
            xlOffline.ClientCertificates.Add(cert);

      // Here the reply goes straight to File.WriteAllBytes with no null check first.
      File.WriteAllBytes(filename, xlOffline.ReceiveData(oddzialID));
    }

    /// <summary>
    /// The initial empty string is always replaced, because any failure throws before the return.
    /// </summary>
    public string SecureExecuteSQLCommand(string SQLCommand, string serverName, string certFingerprint)
    {
      string result = "";

      LORDAVELOfflineSrv.FenlaVexSrv xlOffline = new LORDAVELOfflineSrv.FenlaVexSrv();
      xlOffline.Url = GetSecureUrl(serverName);
      xlOffline.Timeout = 900000;

            var cert = FenlaVex.Common.Common.GetCertificate(certFingerprint);
            xlOffline.ClientCertificates.Add(cert);

      result = xlOffline.ExecuteSQLCommand(SQLCommand);

      return result;
    }
                   
  }

    /// <summary>
    /// With Newtonsoft.Json and no attributes, each property name is also its JSON field name.
    /// Renaming a property in these classes therefore changes what it serializes to.
    /// </summary>
    public class Registration
    {
        public string deviceCode { get; set; }

        public string userCode { get; set; }

        public string verificationUri { get; set; }

        public string verificationUriComplete { get; set; }

        public string verificationUriPrettyComplete { get; set; }

        public int expiresIn { get; set; }

        public int interval { get; set; }
    }

    public class Token
    {
        public string accessToken { get; set; }

        public int expiresIn { get; set; }

        /// <summary>
        /// Unlike its siblings, this name is capitalized, so serialization writes
        /// "RefreshExpiresIn". Deserialization still matches the field without regard to case.
        /// </summary>
        public int RefreshExpiresIn { get; set; }

        public string refreshToken { get; set; }

        public string tokenType { get; set; }
    }

    public class Account
    {
        public string email { get; set; }

        public string firstname { get; set; }
    }
    public class Offer
    {
        public string title { get; set; }

        public int categoryId { get; set; }

        public double price { get; set; }

        public string vatRate { get; set; }

        public string leadTime { get; set; }

        public string stockQuantityUnit { get; set; }

        public int stockQuantity { get; set; }

        /// <summary>
        /// Include makes isDraft appear in the output even when it is false, even under serializer
        /// settings that leave out default values.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
           public bool isDraft { get; set; }


        public double priceWithTheLowestShippingCost { get; set; }

        public IList<Parameters.Parameter> parameters { get; set; }

        public IList<string> gallery { get; set; }

        public string shippingTariffId { get; set; }

        public string complaintPolicyId { get; set; }

        public string returnPolicyId { get; set; }
             public string guaranteeId { get; set; }

        /// <summary>
        /// Each Description holds a list of items, and each item pairs a type string with a value
        /// string.
        /// </summary>
        public IList<Description> description { get; set; }

    }
    public class OfferInfo 
    {
        public string id { get; set; }

        public string Nr { get; set; }

        public string offerLink { get; set; }

        public string status { get; set; }

    }
    public class FileImageInfo
    {

        public string url { get; set; }

        public string name { get; set; }
    }
    public class JSonMessage
    {
        public string message { get; set; }

        public string code { get; set; }
    }
    public class ParametersDct
    {
        public string name { get; set; }
    }

    public class ShippingTariffs
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class CategoriesHandler
    {
        /// <summary>
        /// Carries unparsed JSON text along with a page count rather than deserialized objects.
        /// </summary>
        public string jSonCategoryString { get; set; }
        public int numberOfPages { get; set; }
    }

    public class ConnectedDevice
    {
        public string id { get; set; }
        public string username { get; set; }
        public string ipAddress { get; set; }
        public DateTime start { get; set; }
        public DateTime lastAccess { get; set; }
    }

    public class OfferStatus
    {
        public int id { get; set; }

        public string status { get; set; }
    }

    public class Description
    {
        public IList<DescriptionItems> items { get; set; }
    }

    public class DescriptionItems
    {
        public string type { get; set; }

        public string value { get; set; }
    }

    /// <summary>
    /// Groups a list of integer ids with one price change and one stock change. Each change pairs a
    /// value with a change string.
    /// </summary>
    public class PublishedOffersUpdate
    {
        public IList<int> id { get; set; }
        public OfferUpdatePrice price { get; set; }
        public OfferUpdateStock quantity { get; set; }
    }

    public class OfferUpdatePrice
    {
        public double value { get; set; }
        public string change { get; set; }
    }

    public class OfferUpdateStock
    {
        public int value { get; set; }
        public string change { get; set; }
    }
}
