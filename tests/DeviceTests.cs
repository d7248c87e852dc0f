using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the app on the stand-in Device with a fresh data folder, as a user types commands.</summary>
    public abstract class DeviceTest : IDisposable
    {
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "ta-test-" + Guid.NewGuid().ToString("N"));
        protected Device.Device Device;

        protected string Start()
        {
            Device = new Device.Device(DataDir);
            return Device.Start();
        }

        /// <summary>Quits and starts the app again on the same data.</summary>
        protected string Restart()
        {
            Device.Quit();
            return Start();
        }

        protected string Run(string command) => Device.Run(command);

        public void Dispose()
        {
            Device?.Quit();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }

    public class StartTests : DeviceTest
    {
        [Fact]
        public void FirstStartShowsTheAssetItemsAndASecondStartReadsThemFromTheSavedList()
        {
            Start();
            string screen = Run("screen");
            Assert.Contains("activity MainActivity \"Traffic Assistant\"", screen);
            Assert.Contains("toolbar Toolbar \"Traffic Assistant\"", screen);
            Assert.Contains("itemName TextView \"Home to Work\"", screen);
            Assert.Contains("itemName TextView \"Ludwigstrasse\"", screen);
            Assert.True(File.Exists(Path.Combine(DataDir, "UserData")));

            Restart();
            screen = Run("screen");
            Assert.Contains("itemName TextView \"Home to Work\"", screen);
            Assert.Contains("itemName TextView \"Ludwigstrasse\"", screen);
        }
    }
}
