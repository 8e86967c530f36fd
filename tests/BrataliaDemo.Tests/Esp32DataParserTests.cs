/*
 * Checks the ESP32 reply parser: hex words after the address and register become bytes, low byte
 * first ("1234" gives 34 12, "FF" gives FF 00), and blank, short or non-hex replies throw
 * different exceptions.
 */
using Bratalia.Demo.Core.Usb.ESP32;
using Xunit;

namespace BrataliaDemo.Tests;

public class Esp32DataParserTests
{
    [Fact]
    public void Parse_returns_each_hex_word_low_byte_first()
    {
        Assert.Equal(new byte[] { 0x34, 0x12, 0xFF, 0x00 }, ESP32_DataParser.Parse("<x,60,F8,1234,FF>\r").Data);
        Assert.Empty(ESP32_DataParser.Parse("<x,60,F8>").Data);
    }

    [Fact]
    public void Parse_rejects_empty_short_and_non_hex_replies()
    {
        Assert.Throws<ArgumentException>(() => ESP32_DataParser.Parse(" "));
        Assert.Throws<InvalidDataException>(() => ESP32_DataParser.Parse("<x,60>"));
        Assert.Throws<FormatException>(() => ESP32_DataParser.Parse("<x,60,F8,12G4>"));
    }
}
