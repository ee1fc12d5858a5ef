using System;
using System.IO;
using Xunit;

namespace PeltaNor.Tests
{
    public class StartTests
    {
        [Fact]
        public void InitLoadsShippedDataAndRendersAFrame()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Window window = new Window();
            Assert.True(window.init());
            window.render();
            window.destroy();
            window.Dispose();
        }
    }
}
