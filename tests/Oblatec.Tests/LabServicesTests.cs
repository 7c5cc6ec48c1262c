using Oblatec.Core.Infrastructure;
using Oblatec.Modules.WFM;
using Xunit;

namespace Oblatec.Tests
{
    public class LabServicesTests
    {
        [Fact]
        public void WellNamesReadBackToTheSamePosition()
        {
            Assert.Equal(2, Well.ExtractRow("B7"));
            Assert.Equal(7, Well.ExtractCol("B7"));
            Assert.Equal("B07", Well.Format(2, 7));
            Assert.Equal(12, Well.ExtractCol(Well.Format(Well.ExtractRow("h12"), 12)));
            Assert.Equal(7, Well.ExtractCol("B07"));
            Assert.Equal(ErrorCode.InvalidInputFormat, Assert.Throws<UserMessageException>(() => Well.ExtractRow("7B")).Code);
        }
    }
}
