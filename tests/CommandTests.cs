/*
 * Checks the parsing of a digital channel configuration command: malformed or foreign text is
 * refused, and parsed values become the state that change tracking compares against and that
 * RejectChanges restores.
 */
using System.Linq;
using Valmebex.Logger.DeltaSeries.Commands;
using Xunit;

namespace Valmebex.Logger.DeltaSeries.UI.Tests
{
    public class CommandTests
    {
        [Theory]
        [InlineData("dDC1=1,,0,32")]     // an empty data type
        [InlineData("dDC1=1,4,0,999")]   // an interval that does not exist
        [InlineData("dDC1=1,4,0,32,32,32,32,0,0,300")]   // a sensor index past a byte
        [InlineData("dAC1=1,4,0,32")]    // another command
        [InlineData("xDC1=1,4,0,32")]    // neither prefix
        public void BadTextIsRefused(string text)
        {
            DigitalChannelConfiguration command = new DeltaConfig().DigitalChannels.First().DigitalCommand;

            Assert.False(command.Parse(text));
        }

        [Fact]
        public void ParsedValuesAreWhatTheLoggerHoldsUntilChanged()
        {
            DigitalChannelConfiguration command = new DeltaConfig().DigitalChannels.First().DigitalCommand;
            // Editing the default response makes the parsed text differ from the command's
            // starting state, so the final comparison shows that RejectChanges returns to the
            // parsed values.
            string text = command.ToString(CommandFormat.Response).Replace("DC1=0", "DC1=1");

            Assert.True(command.Parse(text));
            Assert.False(command.HasChanges);
            command.FCALA.Value = 2.5f;
            Assert.True(command.HasChanges);
            command.RejectChanges();
            Assert.Equal(text, command.ToString(CommandFormat.Response));
        }
    }
}
