/*
 * Bit flags that name which product and price changes a branch lock covers; combine them with OR.
 */
using System;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    [Flags]
    public enum OptimaBranchLockOption
    {
        ProductChange = 0x0001,
        SalePriceChange = 0x0002,
        BuyPriceChange = 0x0004,
        OrderPriceChange = 0x0008
    }
}
