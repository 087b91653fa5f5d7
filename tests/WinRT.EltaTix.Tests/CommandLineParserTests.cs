/*
 * Checks two parser value types: a switch form keeps the six values it is built with, and the
 * three-argument form leaves MinLen and MaxLen at 0 and PostCharSet empty, while a new switch
 * result starts with ThereIs false.
 */
using WinRT.EltaTix.SevenZip.CommandLineParser;
using Xunit;

namespace WinRT.EltaTix.Tests
{
    public class CommandLineParserTests
    {
        [Fact]
        public void SwitchFormsStoreWhatTheyAreGivenAndResultsIndexTheirStrings()
        {
            var full = new SwitchFormSpec("mt", SwitchKind.LimitedPostString, true, 1, 4, "+-");
            Assert.Equal(("mt", SwitchKind.LimitedPostString, true, 1, 4, "+-"), (full.IDString, full.Type, full.Multi, full.MinLen, full.MaxLen, full.PostCharSet));
            var shortest = new SwitchFormSpec("y", SwitchKind.Simple, false);
            Assert.Equal(("y", SwitchKind.Simple, false, 0, 0, ""), (shortest.IDString, shortest.Type, shortest.Multi, shortest.MinLen, shortest.MaxLen, shortest.PostCharSet));
            var result = new SwitchResult();
            Assert.False(result.ThereIs);
            // AddPostStrings returns the index the string lands at, so adding "a" twice gives 0
            // and then 1; a repeat is appended, not merged.
            Assert.Equal(0, result.AddPostStrings("a"));
            Assert.Equal(1, result.AddPostStrings("a"));
        }
    }
}
