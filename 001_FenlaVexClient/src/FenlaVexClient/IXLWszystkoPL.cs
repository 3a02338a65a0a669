/*
 * Declares, as a COM-visible dual interface with a fixed Guid, the calls for a remote offer
 * service: a connection test, getting and refreshing access tokens, reading parameters and
 * categories, and sending, updating, deleting and checking offers. Every call except the
 * SetCallback methods takes the server address and a connection string, and most also take an
 * access token. Several return an int, some with text through out strings. GetCategories and
 * GetCategoriesParameters return nothing, and each pairs by name with a SetCallback method that
 * takes two int addresses. COM clients bind to the Guid and the order of members, so reordering
 * members or changing signatures breaks those clients.
 */
using System;
using FenlaVexClient.iGaleria24Srv;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using FenlaVexClient.iGaleria24ERPSrv;
using FenlaVexClient.Parameters;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Timers;

namespace FenlaVexClient
{
    /// <summary>
    /// Interfejs klasy do komunikacji zewnętrznych programów XL z serwerem iGaleria24
    /// </summary>
    [ComVisible(true)]
    [Guid("a76dba0d-6cf8-48c3-96d6-b915f615d74f")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IXLWszystkoPL
    {
        string TestConnection(string adresSrv, string sConnectionString);
        int GetAccessToken(string adresSrv, string deviceCode, string sConnectionString);
        /// <summary>
        /// The refreshed token comes back through receivedAccessToken, separate from the int
        /// result.
        /// </summary>
        int RefreshAccessToken(string adresSrv, string refreshToken, string accessToken, string sConnectionString, out string receivedAccessToken);
        /// <summary>
        /// Prices, VAT rate and lead time are passed as strings, and the TAP arguments come after
        /// the server, token and session arguments.
        /// </summary>
        void SendOffer(string EAN, string twrkod, int gidtyp, int gidfirma, int gidnumer, string title, string description, int categoryId, string price, string vatRate, string leadTime, string stockQuantityUnit, int stockQuantity, string priceWithTheLowestShippingCost, bool isDraft, string adresSrv, string accessToken, string refreshToken, string sConnectionString, int sessionID, int PckID, string TAPWszystkoplJM, string TAPWszystkoplCzasR, string TAPWszystkoPLCennik, string TAPWszystkoPlWarGw, string TAPWszystkoplWarZwr, string TAPWszystkoPlWarRekl);
        void SetCallbackXLShowMessage(int classAdress, int methodAdress);
        void GetParameters(string adresSrv, string accessToken, string sConnectionString);
        void SetCallbackXLGetCategories(int classAdress, int methodAdress);
        void GetCategories(string adresSrv, string accessToken, string sConnectionString, int ileStronKategorii);
        /// <summary>
        /// Unlike GetCategories, it takes no access token but a twrId and a category id.
        /// </summary>
        void GetCategoriesParameters(string adresSrv, string sConnectionString, int twrId, int wszystkoPLKatId);      
        void SetCallbackXLGetCategoriesParameters(int classAdress, int methodAdress);
        int GetConnectedDevices(string adresSrv, string accessToken, string sConnectionString, out string connectedDeviceJSON);
        int DeleteSession(string adresSrv, string accessToken, string sConnectionString);
        int DeleteOffer (string adresSrv, string accessToken , string sConnectionString , out string message, int GIDNumer , int GIDTyp , int offerID );
        /// <summary>
        /// Offer ids and GID values go as strings here, where DeleteOffer takes them as ints.
        /// </summary>
        int RetrieveStatuses (string adresSrv , string accessToken, string sConnectionString , string offersID , string gidnumer , string gidtyp , string twrkod , int sessionID , out string message );
       
        /// <summary>
        /// Takes SendOffer's arguments in the same order, with OfferStatus, toUpdate and
        /// synchroType in front and TAPKontrolaStanow at the end, and returns an int where
        /// SendOffer returns nothing.
        /// </summary>
        int UpdateOffer (
            string OfferStatus,
            int toUpdate,
            int synchroType,
            string EAN,
            string twrkod,
            int gidtyp,
            int gidfirma,
            int gidnumer,
            string title,
            string description,
            int categoryId,
            string price,
            string vatRate,
            string leadTime,
            string stockQuantityUnit,
            int stockQuantity,
            string priceWithTheLowestShippingCost,
            bool isDraft,
            string adresSrv,
            string accessToken,
            string refreshToken,
            string sConnectionString,
            int sessionID,
            int PckID,
            string TAPWszystkoplJM,
            string TAPWszystkoplCzasR,
            string TAPWszystkoPLCennik,
            string TAPWszystkoPlWarGw,
            string TAPWszystkoplWarZwr,
            string TAPWszystkoPlWarRekl,
            int TAPKontrolaStanow
            );
    }
}
