using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the app on the stand-in Device with a fresh data folder, as a user types commands.</summary>
    public abstract class DeviceTest : IDisposable
    {
        /// <summary>
        /// A new folder per test instance keeps saved lists and preferences apart. The assembly
        /// attribute above runs the tests one at a time.
        /// </summary>
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "ta-test-" + Guid.NewGuid().ToString("N"));
        protected Device.Device Device;

        protected string Start()
        {
            // Each start builds a new Device on the same DataDir, so only what the app wrote there
            // carries over.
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

        /// <summary>Runs commands in turn and returns the last one's output.</summary>
        protected string Run(params string[] commands)
        {
            // With no commands this returns "".
            string output = "";
            foreach (string command in commands) output = Run(command);
            return output;
        }

        protected string PreferencesFile => Path.Combine(DataDir, "shared_prefs", "com.company.Traffic_Assistant_preferences.json");

        /// <summary>Prepares the data folder before a first launch: the saved list (the asset, changed by items) and the preferences.</summary>
        protected void Prepare(Action<JArray> items, string preferences = "{\"FirstLaunchPassed\": true}")
        {
            // Creating the prefs folder also creates DataDir, which File.Copy below needs.
            // File.Copy throws if UserData already exists, so Prepare must come before any start.
            Directory.CreateDirectory(Path.GetDirectoryName(PreferencesFile));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Assets", "UserData"), Path.Combine(DataDir, "UserData"));
            if (items != null) EditSavedList(items);
            // The default marks the first launch as passed.
            File.WriteAllText(PreferencesFile, preferences);
        }

        /// <summary>Changes the saved list while the app is not running.</summary>
        protected void EditSavedList(Action<JArray> edit)
        {
            string path = Path.Combine(DataDir, "UserData");
            var list = JObject.Parse(File.ReadAllText(path));
            // The saved list is a JSON object whose "$values" array holds the items. Edits must go
            // through that array.
            edit((JArray)list["$values"]);
            File.WriteAllText(path, list.ToString());
        }

        /// <summary>The lines of a screen dump that show the view with that id, in order.</summary>
        protected static string[] Lines(string screen, string id) =>
            screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith(id + " ")).ToArray();

        public void Dispose()
        {
            // Device is null if the test never started the app.
            Device?.Quit();
            // Only IOException is ignored, including a folder that was never created. Other
            // failures still fail the test.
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
            Assert.Equal(new[] { "itemName TextView \"Home to Work\"", "itemName TextView \"Ludwigstrasse\"" }, Lines(screen, "itemName"));
            Assert.True(File.Exists(Path.Combine(DataDir, "UserData")));
            Assert.Contains("PeriodicGetTrafficWorker", Run("work"));
            Assert.False(Traffic_Assistant.App.Locator.Main.Premium_noAds);

            Device.Quit();
            // Removing the first item from the saved file shows that the second start reads that
            // file, not the asset.
            EditSavedList(items => items.RemoveAt(0));
            Start();
            // Each start counts a launch, so two starts give 2.
            Assert.Contains("\"LaunchCount\": 2", File.ReadAllText(PreferencesFile));
            screen = Run("screen");
            Assert.Equal(new[] { "itemName TextView \"Ludwigstrasse\"" }, Lines(screen, "itemName"));
        }
    }
}
