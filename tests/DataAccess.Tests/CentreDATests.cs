using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
using Dalnerix.LORDAVEL.Offline.Tests;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void ReachesStandInDatabase()
        {
            TestDb.Use();
            Assert.Equal(1, System.Convert.ToInt32(TestDb.Scalar("SELECT 1")));
        }
    }
}
