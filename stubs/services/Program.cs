// Stand-in for the remote servers the client part (001_FenlaVexClient) talks to, in one program:
//   /FenlaVexSrv/FenlaVexSrv.asmx      the central offline server (FenlaVexSrv), for FenlaVexClient
//   /iGaleria24/Service_2_0.asmx       the shop platform (Service_2_0), for DorleDor
//   /iGaleria24ERP/Service_2_0.asmx    the shop platform's ERP import service (Service_2_0), for DorleDor
//   /shopsrv                           the e-shop server, for GarleNor
//   /wszystkopl                        the marketplace's REST API (JSON), for XLWszystkoPL (Marketplace.cs)
// SOAP 1.1, document/literal, XmlSerializer (what the System.Web.Services proxies send), bound to 127.0.0.1.
// Settings (environment): SERVICES_HTTP_PORT (8790), SERVICES_HTTPS_PORT (8791; HTTPS that requires a client
// certificate, for the Secure* calls), SERVICES_DATA (/tmp/branchsynchro-services), and for the central
// database ERP_DB_HOST (127.0.0.1), ERP_DB_PORT (5432), ERP_DB_NAME, ERP_DB_USER, ERP_DB_PASSWORD (erp).
//
// The data folder (SERVICES_DATA) holds all state; anyone may seed or read it:
//   server.pfx, server.cer            the HTTPS certificate, made at the first start (clients trust server.cer)
//   trusted-clients/<THUMBPRINT>.cer  client certificates the HTTPS port accepts (thumbprint in upper case)
//   central/<branchId>.bin            the package SendData stored for a branch; ReceiveData returns it
//   platform/parameters.xml, categories.xml, attributes.xml, attributevalues.xml
//                                     what the shop platform serves (GetParameters, GetCategories, ...)
//   platform/shops/<customerId>.xml   shop cards (AddShop)
//   platform/erp/<customerId>         the account is bound to the ERP (ChangeErp)
//   platform/orders/<customerId>.xml  the orders the platform holds for the customer (ExportOrders)
//   platform/imported/<customerId>/<n>.xml   what ImportOrders got, numbered from 1
//   erpimport/<customerId>/<packageId>.xml   the packages ImportXML got
//   eshop/<shopId>/shop.txt           a registered shop (SetHash): lines hash, acronym, pin, shop name;
//                                     every other e-shop call must bring that id and hash
//   eshop/<shopId>/toerp.xml          what the shop holds for the ERP (ReceiveData returns it, UTF-8)
//   eshop/<shopId>/fromerp/<n>.xml    what the ERP sent (SendData), stored as UTF-8, numbered from 1
//   eshop/<shopId>/busy               the next SendData is refused with a fault, once (the file is removed)
//   wszystkopl/devices/<deviceCode>   a device code: line 1 the seconds it is valid from the file's writing,
//                                     line 2 (once confirmed) the account owner; used up by the tokens it gives
//   wszystkopl/sessions/<id>.json     a session: the owner, its access and refresh tokens, address, start, last access
//   wszystkopl/offers/<id>.json       an offer as sent, with its id (numbered from 1), owner and status
//                                     (draft/active; anyone may change it, as the marketplace would)
//   wszystkopl/parameters.json        what offers are described with: {"<list>": [{"id", "name"}], ...}
//   wszystkopl/categories/<page>.json the categories' pages, from 1: [{"id", "name", "parentId"}]
//   wszystkopl/categoryparameters/<categoryId>.json
//                                     a category's parameters: [{"id", "name", "type" (ParameterCreator's
//                                     type code), "values": [{"id", "name"}] (dictionary values)}]
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using SoapCore;

string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;
var data = Setting("SERVICES_DATA", "/tmp/branchsynchro-services");
Directory.CreateDirectory(Path.Combine(data, "trusted-clients"));

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k =>
{
    k.Listen(IPAddress.Loopback, int.Parse(Setting("SERVICES_HTTP_PORT", "8790")));
    k.Listen(IPAddress.Loopback, int.Parse(Setting("SERVICES_HTTPS_PORT", "8791")), o => o.UseHttps(new HttpsConnectionAdapterOptions
    {
        ServerCertificate = ServerCertificate(data),
        ClientCertificateMode = ClientCertificateMode.RequireCertificate,
        ClientCertificateValidation = (cert, chain, errors) => File.Exists(Path.Combine(data, "trusted-clients", cert.Thumbprint + ".cer")),
    }));
});
builder.Services.AddSoapCore();
builder.Services.AddSingleton(new DataFolder(data));
builder.Services.AddSingleton<CentralServer>();
builder.Services.AddSingleton<ShopPlatform>();
builder.Services.AddSingleton<ErpImport>();
builder.Services.AddSingleton<EShopServer>();

var app = builder.Build();
void Serve<T>(string path) where T : class => ((IApplicationBuilder)app).UseSoapEndpoint<T>(o =>
{
    o.Path = path;
    o.CaseInsensitivePath = true;
    o.SoapSerializer = SoapSerializer.XmlSerializer;
    o.IndentXml = false;
    o.EncoderOptions = new[] { new SoapEncoderOptions { MessageVersion = System.ServiceModel.Channels.MessageVersion.Soap11 } };
});
Serve<CentralServer>("/FenlaVexSrv/FenlaVexSrv.asmx");
Serve<ShopPlatform>("/iGaleria24/Service_2_0.asmx");
Serve<ErpImport>("/iGaleria24ERP/Service_2_0.asmx");
Serve<EShopServer>("/shopsrv");
app.MapMarketplace(new DataFolder(data), "/wszystkopl");
app.Run();

// The HTTPS certificate for 127.0.0.1, self-signed, made once and kept in the data folder.
static X509Certificate2 ServerCertificate(string data)
{
    var pfx = Path.Combine(data, "server.pfx");
    if (!File.Exists(pfx))
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(san.Build());
        using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
        File.WriteAllBytes(pfx, cert.Export(X509ContentType.Pfx));
        File.WriteAllBytes(Path.Combine(data, "server.cer"), cert.Export(X509ContentType.Cert));
    }
    return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
}

/// <summary>The data folder: paths under it, created on demand.</summary>
public sealed class DataFolder(string root)
{
    public string Path(params string[] parts)
    {
        var path = System.IO.Path.Combine([root, .. parts]);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        return path;
    }

    /// <summary>The next free number n for <folder>/<n>.xml.</summary>
    public string Next(params string[] folder)
    {
        var dir = Path([.. folder, "x"]);
        dir = System.IO.Path.GetDirectoryName(dir)!;
        return System.IO.Path.Combine(dir, (Directory.GetFiles(dir, "*.xml").Length + 1) + ".xml");
    }
}
