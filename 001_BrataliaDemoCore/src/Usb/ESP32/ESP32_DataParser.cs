/*
 * Turns one reply line from the ESP32 into a ParseResult by stripping one kind of trailing
 * line-end character and the angle brackets, then splitting on commas. Blank input or fewer than
 * three fields throws, and ESP32_Protocol.DataReceived passes any such exception to the pending
 * command.
 */
namespace Bratalia.Demo.Core.Usb.ESP32;

public class ESP32_DataParser
{
    public static ParseResult Parse(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
        {
            throw new ArgumentException("Empty response from ESP32");
        }

        string trimmed = line;
        if (line.EndsWith("\r"))
        {
            trimmed = line.TrimEnd('\r');
        }
        else if (line.EndsWith("\n"))
        {
            trimmed = line.TrimEnd('\n');
        }
        else if (line.EndsWith("\t"))
        {
            trimmed = line.TrimEnd('\t');
        }

        // For "<x,1A,2B,0102>" this gives x, 1A, 2B and 0102, and field 0 is never parsed.
        string[] parts = trimmed.Trim('<', '>').Split(',');

        if (parts.Length < 3)
        {
            throw new InvalidDataException($"Invalid data format: {line}");
        }

        byte deviceAddr = Convert.ToByte(parts[1], 16);
        byte registerAddr = Convert.ToByte(parts[2], 16);

        List<byte> byteList = new List<byte>();

        // Each field is a 16-bit hex value stored low byte first, so 0102 adds 0x02 then 0x01, and
        // a field above FFFF throws.
        for (int i = 3; i < parts.Length; i++)
        {
            ushort val = Convert.ToUInt16(parts[i], 16);
            byteList.Add((byte)(val & 0xFF));
            byteList.Add((byte)(val >> 8));
        }

        return new ParseResult
        {
            Data = byteList.ToArray()
        };
    }
}

public class ParseResult
{
    public byte DeviceAddress { get; set; }
    public byte Register { get; set; }
    public byte[] Data { get; set; }
    public LineEnding Ending { get; set; }
}
