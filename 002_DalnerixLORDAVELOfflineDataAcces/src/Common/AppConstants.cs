/*
 * Exposes one compile-time API version constant; assemblies that reference it embed its value when
 * they are compiled.
 */
namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public static class AppConstants
    {
        public const int APIVersion = 20230;
    }
}
