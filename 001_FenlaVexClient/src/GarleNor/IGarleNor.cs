/*
 * Declares the calls to an eShop server: sending data from a file or bytes, receiving into a file
 * or a string, building XML for an agencyID and option mask, and setting the connection string,
 * hash and SSL.
 */
namespace GarleNor
{
    /// <summary>
    /// Interfejs klasy do komunikacji z serwerem eShop
    /// </summary>
    public interface IGarleNor
    {
        void SendFromFile(string filename, int _eShopId, string _eShopHash, string hostname);
        void SendFromMemory(byte[] data, int _eShopId, string _eShopHash, string hostname);
        void ReceiveToFile(string filename, int _eShopId, string _eShopHash, string hostname);
        string ReceiveToMemory(int _eShopId, string _eShopHash, string hostname);
        void CreateXmlToFile(string filename, int agencyID, int optionMask);
        byte[] CreateXmlToMemory(int agencyID, int optionMask);
        /// <summary>
        /// CreateSendXml combines the XML-building arguments with the shop id, hash and hostname of
        /// the send calls.
        /// </summary>
        void CreateSendXml(int _eShopId, string _eShopHash, string hostname, int agencyID, int optionMask);
        void ConnectionString(string connectionString);
        int SetHash(string acronym, string pin, string shopName, int shopId, string hash, string hostname);
        void SetSSL(bool enable);
    } 
}
