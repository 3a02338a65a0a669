using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using Npgsql;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

using cdn_api;
using System.Data.OleDb;

namespace DorleDor
{
	/// <summary>
	/// Contract for the shop connector. Each fetch comes in three forms: to memory returns the
	/// text, to file and to database return an int result code matching Result (1 ok, 0 error).
	/// </summary>
	public partial interface IDorleDor
	{

		string ReceiveParametersToMemory(string url);

		/// <summary>
		/// This method is used to recieve all parameters from the shop server. Parameters are avaibles payment methods, delivery methods, statuses.
		/// This methid save parameters to file.
		/// </summary>
		/// <param name="url">Adress url of the API server.</param>
		/// <param name="filePath">Path of the text file where parameters will be save.</param>
		/// <returns>Method returns an integer with code of the result of operation. 1 is for sucesses, 0 is for error.</returns>		
		int ReceiveParametersToFile(string url, string filePath);
		/// <summary>
		/// procedureName names the stored procedure that receives the fetched parameters.
		/// </summary>
		int ReceiveParametersToDB(string url, string procedureName);
		void AddShopCard(int agencyId, int pin, string hash, string url);
		/// <param name="url">Adress url of the API server.</param>
		/// <param name="agencyID">ID of the ERP agency on the shop server.</param>
		/// <param name="hash">Authorization code.</param>
		void CreateSendXml(string url, int agencyID, string hash, int optionMask);
		/// <summary>
		/// Builds the order XML in memory so it can be passed to SendFromMemory instead of being
		/// sent at once as CreateSendXml does.
		/// </summary>
		XmlNode CreateXmlToMemory(int agencyID, int optionMask);
		int SendFromMemory(int customerid, string hash, XmlNode xml, int packageid, string url, int optionmask, bool _bptw);
		string ReceiveArticleGroupsToMemory(string url, int date);
		int ReceiveArticleGroupsToFile(string url, int date, string filePath);
		int ReceiveArticleGroupsToDB(string url, int date, string procedureName);
		string ReceiveAttributesToMemory(string url, int date);
		int ReceiveAttributesToFile(string url, int date, string filePath);
		int ReceiveAttributesToDB(string url, int date, string procedureName);
		string ReceiveAttributesValuesToMemory(string url, int date);
		int ReceiveAttributesValuesToFile(string url, int date, string filePath);
		int ReceiveAttributesValuesToDB(string url, int date, string procedureName);
		string ReceiveOrdersToMemory(int agencyId, string hash, int date);
		/// <summary>
		/// Sets the connection string used by the ToDB methods, so call it before them.
		/// </summary>
		void ConnectionString(string connectionString);
		bool ChangeErp(int customerId, int shopId, string hash, int pin, string url);
	}

	/// <summary>
	/// Numeric values match the int codes returned by the ToFile and ToDB methods.
	/// </summary>
	public enum Result
	{
		Error = 0,
		Ok = 1
	}

}
