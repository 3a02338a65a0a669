/*
 * Names the kind of system a branch runs, stored as short values with no member for 6; each
 * Description holds the display label that GetDescription returns.
 */
using System.ComponentModel;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public enum BranchType : short
    { 
        [Description("Klient CDN XL")]
        XLClient = 0,
        [Description("CDN Opt!ma")]
        Optima = 1,
        [Description("CDN e-Sklep")]
        EShop = 2,
        [Description("CDN XL")]
        XL = 3,
        [Description("CDN Mobilny sprzedawca")]
        MobileSales = 4,
        [Description("Dalnerix Altum")]
        Altum = 5,
        [Description("iMall24")]
        iMall24 = 7
    }
}
