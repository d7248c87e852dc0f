/*
 * Checks the help dialog's tabs, the About version, the rating request counted by launches, and
 * the intents that send the user to other apps. Each check runs text commands through Run and
 * reads the screen or intent text it returns. The second argument to Prepare gives the stored
 * launch counters that the rating tests begin from.
 */
using Xunit;

namespace Tests
{
    public class HelpAboutTests : DeviceTest
    {
        [Fact]
        public void HelpPagesFollowTheTabsAndAboutShowsTheVersion()
        {
            Start();
            Run("menu menu_help");
            string help = Run("screen");
            Assert.Contains("dialogHelp_tabLayout TextView \"9\"", help);
            Assert.Contains("TextView \"Adding items\"", help);
            Run("tap dialogHelp_tabLayout#3");
            help = Run("screen");
            Assert.Contains("TextView \"Routes\"", help);
            // The first page's title must be gone, so choosing a tab replaces the page rather than
            // adding to it.
            Assert.DoesNotContain("Adding items", help);
            Run("tap dialogHelp_tabLayout#9");
            Assert.Contains("TextView \"Settings\"", Run("screen"));
            Run("back");
            // Back must close the dialog completely, leaving no view whose name contains dialog.
            Assert.DoesNotContain("dialog", Run("screen"));

            Run("menu menu_about");
            Assert.Contains("txt_version TextView \"Version: 1.0\"", Run("screen"));
        }

        [Fact]
        public void RatingIsAskedOnEveryFifteenthLaunchUnlessDelayed()
        {
            // With LaunchCount at 14, this Start is the fifteenth launch, the first one that asks
            // for a rating. The store page intent is expected along with the in-app review flow.
            Prepare(null, "{\"FirstLaunchPassed\": true, \"LaunchCount\": 14}");
            Start();
            string intents = Run("intents");
            Assert.Contains("review: review requested", intents);
            Assert.Contains("review: review flow launched", intents);
            Assert.Contains("dat=market://details?id=com.company.Traffic_Assistant", intents);

            // The sixteenth launch must send no intents at all, so the request is not repeated
            // straight away.
            Restart();
            Assert.Equal("", Run("intents"));
        }

        [Fact]
        public void RatingWaitsWhileDelayed()
        {
            // LaunchCount 29 makes this the thirtieth launch, a multiple of fifteen, so only
            // RatingDelayedTo holds the request back.
            Prepare(null, "{\"FirstLaunchPassed\": true, \"LaunchCount\": 29, \"RatingDelayedTo\": 99999}");
            Start();
            Assert.Equal("", Run("intents"));
        }

        [Fact]
        public void WazeAndAppSettingsIntentsLeaveTheApp()
        {
            // Appends a copy of the first saved item with StartFromGPS set to true.
            Prepare(items => { var fromHere = items[0].DeepClone(); fromHere["StartFromGPS"] = true; items.Add(fromHere); });
            Start();
            Run("tap infoBanner");
            Assert.Contains("intent: Intent { act=android.settings.APPLICATION_DETAILS_SETTINGS dat=package:com.company.Traffic_Assistant }", Run("intents"));

            // Before row 0 has been routed, the navigation menu shows an error toast and sends no
            // intent.
            Assert.Contains("toast: Unknown error, please try again later.", Run("longrow my_list 0", "menu open_in_waze")); // not routed yet
            Assert.DoesNotContain("waze", Run("intents"));

            // The left swipe and the wait route row 0, after which the same menu sends a view
            // intent with the route's coordinates.
            Run("swipe my_list 0 left");
            Run("wait");
            Run("longrow my_list 0");
            Run("menu open_in_waze");
            Assert.Matches(@"intent: Intent \{ act=android.intent.action.VIEW dat=https://waze.com/ul\?ll=48\.15\d*,11\.58\d*&navigate=yes \}", Run("intents"));
        }
    }
}
