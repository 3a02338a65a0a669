/*
 * Declares the calls to a central database: sending and receiving a file for an oddzialID and
 * running SQL commands, with every call naming its target server.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using FenlaVexClient.LORDAVELOfflineSrv;

namespace FenlaVexClient
{
    /// <summary>
    /// Interfejs klasy do komunikacji z Centralną Bazą Danych (CBD)
    /// </summary>
    public interface IFenlaVexClient
    {
        int SendData(int oddzialID, string filePath, string serverName);
        int ReceiveData(int oddzialID, string filePath, string serverName);
        string ExecuteSQLCommand(string SQLCommand, string serverName);
        byte[] ExecuteSQLXmlCommand(string SQLXmlCommand, string serverName);
        /// <summary>
        /// The Secure calls also take a certFingerprint, and the Secure send and receive return
        /// nothing where the plain ones return an int.
        /// </summary>
        void SecureSendData(int oddzialID, string filePath, string serverName, string certFingerprint);
        void SecureReceiveData(int oddzialID, string filePath, string serverName, string certFingerprint);
        string SecureExecuteSQLCommand(string SQLCommand, string serverName, string certFingerprint);
    }
}
