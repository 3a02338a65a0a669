using System;
using System.Data.Common;
using System.Runtime.InteropServices;

namespace DorleDor
{
    /// <summary>
    /// Fixed interface GUID for COM clients. Changing it breaks already registered callers.
    /// </summary>
    [Guid("00A7CE7A-917B-4dd6-8BAB-A6F7AF76CCFD")]
    [ComVisible(true)]
    public partial interface IDorleDor
    {
    }
}
