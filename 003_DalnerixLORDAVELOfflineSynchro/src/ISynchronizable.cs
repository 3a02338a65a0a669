using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    /// <summary>
    /// Implemented by anything that can run a synchronization in a given SynchroMode.
    /// </summary>
    public interface ISynchronizable
    {
        /// <summary>
        /// Opertacja synchronizacji.
        /// </summary>
        /// <param name="mode">Tryb synchronizacji.</param>
        void Synchronize(SynchroMode mode);
    }
}
