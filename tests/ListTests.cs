/*
 * Drives the main list through the add, rename, delete, drag and timed-update dialogs, then
 * restarts the app to check each change was stored. The prepared list starts with two items: the
 * route Home to Work at row 0 and the segment item Ludwigstrasse at row 1. A new item is therefore
 * added at index 2.
 */
using Xunit;

namespace Tests
{
    /// <summary>The main list: add, rename, delete, reorder an item, and its timed update; each kept in the next run.</summary>
    public class ListTests : DeviceTest
    {
        /// <summary>
        /// Returns the itemName lines of the current screen, one per row, used to check the names,
        /// their order and their count.
        /// </summary>
        private string[] Names() => Lines(Run("screen"), "itemName");

        [Fact]
        public void AddsASegmentItemLastAndKeepsIt()
        {
            Start();
            string dialog = Run("tap fab", "screen");
            // A new item defaults to the route kind, so the test has to select the segment radio
            // itself.
            Assert.Contains("radio_route RadioButton [x]", dialog);
            Run("set editText Work", "set radio_segment true", "button positive");
            Restart();
            Assert.Equal("itemName TextView \"Work\"", Names()[2]);
            // Checks the stored model object as well as its label, so the item's kind must survive
            // the restart.
            Assert.IsType<Traffic_Assistant.Model.ItemSegment>(Traffic_Assistant.App.Locator.Main.Items[2]);
        }

        [Fact]
        public void AnEmptyNameOrCancelAddsNothing()
        {
            Start();
            // Confirming with an empty name and cancelling after typing a name must both leave the
            // two starting items.
            Run("tap fab", "button positive");
            Run("tap fab", "set editText Work", "button negative");
            Assert.Equal(2, Names().Length);
        }

        [Fact]
        public void RenamesAnItemFromItsMenu()
        {
            Start();
            Assert.Contains("rename \"Rename\"", Run("longrow my_list 1", "screen"));
            string dialog = Run("menu rename", "screen");
            Assert.Contains("editText EditText \"Ludwigstrasse\"", dialog);
            // When renaming an existing item, its kind is shown but cannot be changed.
            Assert.Contains("radio_segment RadioButton [x] \"Road segments\" disabled", dialog);
            // The ß checks that a non-ASCII name is stored and reloaded unchanged.
            Run("set editText Ludwigstraße north", "button positive");
            Restart();
            Assert.Equal("itemName TextView \"Ludwigstraße north\"", Names()[1]);
        }

        [Fact]
        public void DeletesAnItemOnlyWhenConfirmed()
        {
            Start();
            // A right swipe only asks for confirmation, and the negative button keeps the item.
            Assert.Contains("textTitle TextView \"Delete item\"", Run("swipe my_list 0 right", "screen"));
            Run("button negative");
            Assert.Equal(2, Names().Length);
            // Deleting from the row menu asks for the same confirmation.
            Run("longrow my_list 0", "menu delete", "button positive");
            Restart();
            Assert.Equal(new[] { "itemName TextView \"Ludwigstrasse\"" }, Names());
        }

        [Fact]
        public void TheLastItemDeletedLeavesAnEmptyListSaved()
        {
            Start();
            // Row 0 is deleted twice because the second item moves up once the first is gone.
            Run("swipe my_list 0 right", "button positive", "swipe my_list 0 right", "button positive");
            Restart();
            Assert.Empty(Names());
        }

        [Fact]
        public void DragsAnItemToAnotherPlace()
        {
            Start();
            Run("tap fab", "set editText Work", "button positive");
            // Moving row 0 to index 2 shifts the other two up: Home to Work, Ludwigstrasse, Work
            // becomes Ludwigstrasse, Work, Home to Work.
            Run("drag my_list 0 2");
            Restart();
            Assert.Equal(new[] { "itemName TextView \"Ludwigstrasse\"", "itemName TextView \"Work\"", "itemName TextView \"Home to Work\"" }, Names());
        }

        [Fact]
        public void SetsATimedUpdateAndShowsItOnlyWithADay()
        {
            Start();
            // Row 1's timed-update dialog opens with no day switched on.
            Assert.Contains("mo_button ToggleButton [ ]", Run("tap autoUpdateDesc#1", "screen"));
            Run("set min_retime_value 07:30", "set mo_button true", "button positive");
            // Row 0 gets a time but no day, so its update time must still read off.
            Run("tap autoUpdateDesc#0", "set min_retime_value 09:15", "button positive");
            Restart();
            Assert.Equal(new[] { "autoUpdateTime TextView \"off\"", "autoUpdateTime TextView \"07:30\"" }, Lines(Run("screen"), "autoUpdateTime"));
            // Reopening row 1's dialog must show the stored time and the stored day.
            Assert.Contains("min_retime_value TimePicker 07:30", Run("tap autoUpdateDesc#1", "screen"));
            Assert.Contains("mo_button ToggleButton [x]", Run("screen"));
        }
    }
}
