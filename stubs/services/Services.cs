// Stand-in for the remote servers' SOAP operations (see Program.cs for the paths and the data folder):
// the central offline server, the shop platform and its ERP import service, the e-shop server.
// Only the operations the clients in 001_FenlaVexClient call; each keeps its state in the data folder.
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Npgsql;

static class Soap
{
    public const string Ns = "http://tempuri.org/";

    public static FaultException Fault(string message) => new(new FaultReason(message), new FaultCode("Client"), null);
}

/// <summary>The central offline server (FenlaVexSrv): branch packages and commands on the central database.</summary>
[ServiceContract(Namespace = Soap.Ns)]
public class CentralServer(DataFolder data)
{
    string Package(int branchId) => data.Path("central", branchId + ".bin");

    [OperationContract(Action = Soap.Ns + "SendData")]
    public void SendData(byte[] data, int oddzialID) => File.WriteAllBytes(Package(oddzialID), data ?? throw Soap.Fault("Brak danych."));

    [OperationContract(Action = Soap.Ns + "ReceiveData")]
    public byte[]? ReceiveData(int oddzialID) => File.Exists(Package(oddzialID)) ? File.ReadAllBytes(Package(oddzialID)) : null;

    /// <summary>Runs the command; answers the first value of the first row, or the number of rows changed.</summary>
    [OperationContract(Action = Soap.Ns + "ExecuteSQLCommand")]
    public string ExecuteSQLCommand(string SQLCommand) => Run(SQLCommand, r => r.FieldCount == 0 ? r.RecordsAffected.ToString() : r.Read() ? Convert.ToString(r.GetValue(0)) ?? "" : "");

    /// <summary>Runs a command that returns XML text; answers the first column of every row, joined, in UTF-8.</summary>
    [OperationContract(Action = Soap.Ns + "ExecuteSQLXmlCommand")]
    public byte[] ExecuteSQLXmlCommand(string SQLCommand) => Run(SQLCommand, r =>
    {
        var text = new StringBuilder();
        while (r.FieldCount > 0 && r.Read()) text.Append(r.GetValue(0));
        return Encoding.UTF8.GetBytes(text.ToString());
    });

    static T Run<T>(string sql, Func<NpgsqlDataReader, T> answer)
    {
        string S(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;
        try
        {
            using var conn = new NpgsqlConnection($"Host={S("ERP_DB_HOST", "127.0.0.1")};Port={S("ERP_DB_PORT", "5432")};Database={S("ERP_DB_NAME", "erp")};Username={S("ERP_DB_USER", "erp")};Password={S("ERP_DB_PASSWORD", "erp")}");
            conn.Open();
            using var cmd = new NpgsqlCommand(sql, conn);
            using var reader = cmd.ExecuteReader();
            return answer(reader);
        }
        catch (NpgsqlException ex) { throw Soap.Fault(ex.Message); }
    }
}

[XmlType(Namespace = Soap.Ns)]
public class ClientInfo
{
    public int CustomerId { get; set; }
    public int ShopId { get; set; }
    public int Pin { get; set; }
    public string? Hash { get; set; }
    public string? Program { get; set; }
    public string? Version { get; set; }
}

[XmlType(Namespace = Soap.Ns)]
public class XmlData
{
    public XmlNode? Xml { get; set; }

    public static XmlData? Load(string path)
    {
        if (!File.Exists(path)) return null;
        var doc = new XmlDocument();
        doc.Load(path);
        return new XmlData { Xml = doc.DocumentElement };
    }

    public void Save(string path) => File.WriteAllText(path, Xml?.OuterXml ?? throw Soap.Fault("Brak danych XML."));
}

[XmlType(Namespace = Soap.Ns)]
public class Status
{
    public int Code { get; set; }
    public string? Message { get; set; }
    public string? Description { get; set; }

    public static Status Ok(string message) => new() { Code = 1, Message = message };
}

/// <summary>The shop platform (Service_2_0): dictionaries it serves, shop cards, the account's binding to the ERP, orders.</summary>
[ServiceContract(Namespace = Soap.Ns)]
public class ShopPlatform(DataFolder data)
{
    [OperationContract(Action = Soap.Ns + "GetParameters")]
    public XmlData? GetParameters(bool compress) => XmlData.Load(data.Path("platform", "parameters.xml"));

    [OperationContract(Action = Soap.Ns + "GetCategories")]
    public XmlData? GetCategories(int date, bool compress) => XmlData.Load(data.Path("platform", "categories.xml"));

    [OperationContract(Action = Soap.Ns + "GetAttributes")]
    public XmlData? GetAttributes(int date, bool compress) => XmlData.Load(data.Path("platform", "attributes.xml"));

    [OperationContract(Action = Soap.Ns + "GetAttributeValues")]
    public XmlData? GetAttributeValues(int date, bool compress) => XmlData.Load(data.Path("platform", "attributevalues.xml"));

    [OperationContract(Action = Soap.Ns + "AddShop")]
    public Status AddShop(ClientInfo clientInfo, XmlData xmlData)
    {
        xmlData.Save(data.Path("platform", "shops", clientInfo.CustomerId + ".xml"));
        return Status.Ok("Wizytówka zapisana.");
    }

    /// <summary>Binds the account to the ERP (toErp) or releases it; binding a bound account answers code 11.</summary>
    [OperationContract(Action = Soap.Ns + "ChangeErp")]
    public Status ChangeErp(ClientInfo clientInfo, bool toErp, out XmlData? xmlData)
    {
        var bound = data.Path("platform", "erp", clientInfo.CustomerId.ToString());
        xmlData = XmlData.Load(data.Path("platform", "shops", clientInfo.CustomerId + ".xml"));
        if (toErp && File.Exists(bound))
            return new Status { Code = 11, Message = "Konto jest już powiązane z systemem ERP.", Description = File.ReadAllText(bound) };
        if (toErp) File.WriteAllText(bound, $"sklep {clientInfo.ShopId}, {clientInfo.Program} {clientInfo.Version}");
        else File.Delete(bound);
        return Status.Ok(toErp ? "Konto powiązane z systemem ERP." : "Konto odłączone od systemu ERP.");
    }

    [OperationContract(Action = Soap.Ns + "ExportOrders")]
    public XmlData? ExportOrders(ClientInfo clientInfo, bool compress, out Status status)
    {
        var orders = XmlData.Load(data.Path("platform", "orders", clientInfo.CustomerId + ".xml"));
        status = orders == null ? new Status { Code = 0, Message = "Brak zamówień." } : Status.Ok("Zamówienia.");
        return orders;
    }

    [OperationContract(Action = Soap.Ns + "ImportOrders")]
    public Status ImportOrders(ClientInfo clientInfo, XmlData xmlData)
    {
        xmlData.Save(data.Next("platform", "imported", clientInfo.CustomerId.ToString()));
        return Status.Ok("Dane przyjęte.");
    }
}

/// <summary>The shop platform's ERP import service (Service_2_0): numbered packages from the ERP.</summary>
[ServiceContract(Namespace = Soap.Ns)]
public class ErpImport(DataFolder data)
{
    /// <summary>Stores the package under its id and hands back the id for the next one.</summary>
    [OperationContract(Action = Soap.Ns + "ImportXML")]
    public Status ImportXML(ClientInfo clientInfo, XmlData xmlData, ref int packageId, int mode, bool lastPackage)
    {
        xmlData.Save(data.Path("erpimport", clientInfo.CustomerId.ToString(), packageId + ".xml"));
        packageId++;
        return Status.Ok(lastPackage ? "Ostatnia paczka przyjęta." : "Paczka przyjęta.");
    }
}

[Flags]
[XmlType(Namespace = Soap.Ns)]
public enum ReceiveOptions { CDN_INFO = 1, CF_RECEIV_COMPL = 2, CS_FIELDS = 4 }

/// <summary>The e-shop server: shop registration, data from the ERP, data for the ERP.</summary>
[ServiceContract(Namespace = Soap.Ns)]
public class EShopServer(DataFolder folder)
{
    string Shop(int shopId, string hash)
    {
        var card = folder.Path("eshop", shopId.ToString(), "shop.txt");
        if (!File.Exists(card) || File.ReadLines(card).First() != hash) throw Soap.Fault("Nieznany sklep lub niepoprawny hash.");
        return Path.GetDirectoryName(card)!;
    }

    /// <summary>Registers the shop under its acronym (a known acronym keeps its id) and returns its id.</summary>
    [OperationContract(Action = Soap.Ns + "SetHash")]
    public int SetHash(int shopId, string acronym, string pin, string shopName, string hash)
    {
        lock (registry) return Register(acronym, pin, shopName, hash);
    }

    static readonly object registry = new();

    int Register(string acronym, string pin, string shopName, string hash)
    {
        var shops = Directory.GetDirectories(Path.GetDirectoryName(folder.Path("eshop", "x"))!)
            .Where(d => File.Exists(Path.Combine(d, "shop.txt"))).Select(d => int.Parse(Path.GetFileName(d))).ToList();
        int id = shops.FirstOrDefault(s => File.ReadLines(folder.Path("eshop", s.ToString(), "shop.txt")).ElementAtOrDefault(1) == acronym, shops.DefaultIfEmpty(0).Max() + 1);
        File.WriteAllLines(folder.Path("eshop", id.ToString(), "shop.txt"), [hash, acronym, pin, shopName]);
        return id;
    }

    /// <summary>Stores what the ERP sent, decoded from the encoding it names, as UTF-8; a shop holding "busy" refuses one call.</summary>
    [OperationContract(Action = Soap.Ns + "SendData")]
    public void SendData(int shopId, string hash, byte[] data, string encoding)
    {
        var busy = Path.Combine(Shop(shopId, hash), "busy");
        if (File.Exists(busy)) { File.Delete(busy); throw Soap.Fault("Serwer zajęty, spróbuj ponownie."); }
        File.WriteAllText(folder.Next("eshop", Path.GetFileName(Shop(shopId, hash)), "fromerp"), Encoding.GetEncoding(encoding).GetString(data));
    }

    [OperationContract(Action = Soap.Ns + "ReceiveData")]
    public byte[]? ReceiveData(int shopId, string hash, ReceiveOptions options)
    {
        var held = Path.Combine(Shop(shopId, hash), "toerp.xml");
        return File.Exists(held) ? File.ReadAllBytes(held) : null;
    }
}
