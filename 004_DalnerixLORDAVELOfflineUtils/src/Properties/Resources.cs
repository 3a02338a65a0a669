using System.Drawing;

namespace Dalnerix.LORDAVEL.Offline.Utils.Properties
{
    /// <summary>
    /// The status images of the event tree. The art did not ship with the code, so each is a blank
    /// 16x16 placeholder made on first use.
    /// </summary>
    internal static class Resources
    {
        static Bitmap log_None, log_Success, log_Warning, log_Error, log_CriticalError, log_Waiting;

        static Bitmap Blank(ref Bitmap image)
        {
            return image ?? (image = new Bitmap(16, 16));
        }

        internal static Bitmap Log_None { get { return Blank(ref log_None); } }
        internal static Bitmap Log_Success { get { return Blank(ref log_Success); } }
        internal static Bitmap Log_Warning { get { return Blank(ref log_Warning); } }
        internal static Bitmap Log_Error { get { return Blank(ref log_Error); } }
        internal static Bitmap Log_CriticalError { get { return Blank(ref log_CriticalError); } }
        internal static Bitmap Log_Waiting { get { return Blank(ref log_Waiting); } }
    }
}
