using System;
using Quavinia.Common.Server3DCTSync;
using Xunit;

namespace Tests.Build
{
    public class SynchronizerTests
    {
        [Fact]
        public void GetServerDateIsNow()
        {
            var d = new Synchronizer().GetServerDate();
            Assert.True(Math.Abs((DateTime.Now - d).TotalSeconds) < 5);
        }
    }
}
