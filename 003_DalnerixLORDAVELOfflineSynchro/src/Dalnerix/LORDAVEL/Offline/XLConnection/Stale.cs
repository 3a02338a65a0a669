namespace Dalnerix.LORDAVEL.Offline.XLConnection
{
    /// <summary>
    /// Object types stored in CDN.PicoLog. The shop's user is linked under the ERP's contact-person
    /// type, the same 8211 a confirmation of a shop user (type 71) writes.
    /// </summary>
    public enum ObiektyTypy : short
    {
        EOUzytkownik = 8211
    }

    /// <summary>
    /// Order header states (ZaN_Stan) of an order whose goods have left the warehouse.
    /// </summary>
    public enum ZamowieniaNagStany : short
    {
        WZrealizacji = 3,
        Zrealizowane = 4
    }

    public static class Rozszerzenia
    {
        /// <summary>
        /// GID types of dictionary elements; a customer is 32, as the e-shop import writes it.
        /// </summary>
        public enum ElementySlownika
        {
            Kontrahent = 32
        }
    }
}
