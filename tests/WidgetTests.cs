using Xunit;

namespace Tests
{
    /// <summary>The home-screen widget lists the items, updates one from its row and opens the app.</summary>
    public class WidgetTests : DeviceTest
    {
        [Fact]
        public void TheWidgetListsTheItemsUpdatesARowFromItsButtonAndItsHeaderOpensTheApp()
        {
            Start();
            Run("back"); // on the home screen
            // The widget is added from the home screen.
            Assert.Equal("widget 1 placed: AppWidget", Run("widget add"));
            string widget = Run("widget");
            Assert.Contains("ListView1: 2 rows", widget);
            Assert.Contains("txtHeader text=\"Home to Work\"", widget);
            Assert.Contains("txtHeader text=\"Ludwigstrasse\"", widget);
            // Before any update, no row shows a jam.
            Assert.DoesNotContain("ic_trafic_jam", widget);

            Assert.StartsWith("sent Intent { act=android.appwidget.action.APPWIDGET_DATA_UPDATE cmp=AppWidget extras={appWidgetId=1, itemIndex=0}", Run("widget tap 0 btnUpdate"));
            // The widget changes only after the worker has run.
            Assert.Contains("GetTransportDataWorker: Success", Run("work"));
            widget = Run("widget");
            Assert.Contains("TrafficImage image=ic_trafic_jam visibility=Visible", widget);
            // 222.7 / 300 = 0.742, the jam's share of the row.
            Assert.Contains("widget_image bitmap=300x10 [rect 222.7-300 ", widget); // the jam from 74 % to the end, as in the row

            Run("widget tap 0 headerContainer");
            string screen = Run("screen");
            Assert.Contains("activity MainActivity", screen);
            // The app shows the same jam, so the update from the widget reached the app's items.
            Assert.Contains("eventIcon ImageView ic_trafic_jam", screen);
        }
    }
}
