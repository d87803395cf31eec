/*
 * Checks the Utility conversions between bytes, hex digits and shown text, including how bad input
 * fails.
 */
using System;
using BinEditor;
using Xunit;

namespace BinEditor.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void ConvertsBetweenBytesHexAndText()
        {
            Assert.Equal("3F", Utility.Binary2Text(0x3F));
            Assert.Equal("0A", Utility.Binary2Text(0x0A));
            Assert.Equal("C", Utility.Hex2Ascii(12));
            Assert.Equal("A", Utility.HexText2Show(0x41));
            // A trailing odd digit becomes its own byte: "ABC" gives 0xAB, then C as 0x0C.
            Assert.Equal(new byte[] { 0xAB, 0x0C }, Utility.Text2Binary("ABC"));
            Assert.Equal(new byte[] { 0xFF }, Utility.Text2Binary("ff"));
        }

        [Fact]
        public void RejectsWhatIsNotHex()
        {
            // Only 0 to 15 have one hex digit, so 16 throws.
            Assert.Throws<IndexOutOfRangeException>(() => Utility.Hex2Ascii(16));
            Assert.Throws<FormatException>(() => Utility.Text2Binary("G1"));
        }
    }
}
