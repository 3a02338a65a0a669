namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataManagers
{
    /// <summary>
    /// Order document values the iMall24 import sets; the e-shop import sets the same fields to
    /// these literals (Tryb 2, Typ 6).
    /// </summary>
    public static class DokumentyZamowien
    {
        public enum ZamTryb
        {
            ztrNowy = 2
        }

        public enum ZamTypOpcja
        {
            ztoKlient = 6
        }
    }

    /// <summary>
    /// Result of a synchronisation step; SynchroComplete is compared with API results, where 0 is
    /// success. A failed export gives 1, as the e-shop export does.
    /// </summary>
    public enum SynchroResult
    {
        SynchroComplete = 0,
        SynchroGenError = 1
    }
}

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects
{
    public static class iMall24Branch
    {
        /// <summary>
        /// Object type CDN.ESKLEP_AktualizujObiekt links an imported order under (960, as the
        /// e-shop import passes it).
        /// </summary>
        public enum iMall24UpdateObject
        {
            XlDefinition = 960
        }
    }
}
