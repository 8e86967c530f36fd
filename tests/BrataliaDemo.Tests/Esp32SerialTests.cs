/*
 * Runs ESP32_Protocol over a real serial port opened on a pseudo-terminal, with the test playing
 * the board. The test reads each command line the protocol sends and writes the reply it waits
 * for. xUnit builds a new instance per test, so every test gets its own terminal and port, opened
 * in the constructor and closed in Dispose. The tests pin the text of read and write commands,
 * check that each reply reaches the call it answers even when calls overlap, and check that a bad
 * or missing reply surfaces as an exception.
 */
using System.Runtime.InteropServices;
using Bratalia.Demo.Core.Usb.ESP32;
using Microsoft.Win32.SafeHandles;
using Xunit;

namespace BrataliaDemo.Tests;

public class Esp32SerialTests : IDisposable
{
    private readonly PseudoTerminal _board = new();
    private readonly ESP32_Protocol _protocol = new();

    public Esp32SerialTests()
    {
        // The port opens the terminal's device name, so everything the protocol writes arrives at
        // _board.
        new ESP32_Initialization(_protocol).OpenPort(_board.DeviceName);
    }

    public void Dispose()
    {
        _protocol._ESP32.Close();
        _board.Dispose();
    }

    [Fact]
    public async Task Read_sends_the_read_command_and_returns_the_reply_bytes()
    {
        var read = Task.Run(() => _protocol.ReadI2C_Bus(0x60, 0xF8, 2));

        // A read command is R, the byte count, and the address and register in hex, tab-separated.
        // The reply word 1234 comes back low byte first.
        Assert.Equal("R\t2\t60\tF8", await _board.ReadLineAsync());
        _board.WriteLine("<x,60,F8,1234>");

        Assert.Equal(new byte[] { 0x34, 0x12 }, await read);
    }

    [Fact]
    public async Task Concurrent_reads_each_get_the_reply_to_their_own_command()
    {
        var first = Task.Run(() => _protocol.ReadI2C_Bus(0x60, 0xF8, 2));
        var second = Task.Run(() => _protocol.ReadI2C_Bus(0x60, 0xF9, 2));

        for (var i = 0; i < 2; i++)
        {
            // The last two characters of each command are its register, which the reply repeats as
            // its data word (such as F8F8), so each result shows whose reply it received.
            var register = (await _board.ReadLineAsync())[^2..];
            await Task.Delay(100);
            _board.WriteLine($"<x,60,{register},{register}{register}>");
        }

        Assert.Equal(new byte[] { 0xF8, 0xF8 }, await first);
        Assert.Equal(new byte[] { 0xF9, 0xF9 }, await second);
    }

    [Fact]
    public async Task Write_sends_the_write_command_with_its_data_bytes_and_takes_its_reply()
    {
        var write = Task.Run(() => _protocol.WriteI2C_Bus(0x51, 0x03, [0x0A, 0xB0]));
        // A write command is W, the byte count, the address with a 0x prefix, the register, then
        // each data byte in hex.
        Assert.Equal("W\t2\t0x51\t03\t0A\tB0", await _board.ReadLineAsync());
        // This read starts while the write still waits for its reply. The single reply <x,51,03>
        // must go to the write, which returns 1, and only then is the read answered.
        var read = Task.Run(() => _protocol.ReadI2C_Bus(0x51, 0xF8, 2));
        await Task.Delay(100);
        _board.WriteLine("<x,51,03>");

        Assert.Equal(1, await write);
        Assert.Equal("R\t2\t51\tF8", await _board.ReadLineAsync());
        _board.WriteLine("<x,51,F8,1234>");
        Assert.Equal(new byte[] { 0x34, 0x12 }, await read);
    }

    [Fact]
    public async Task A_reply_that_does_not_parse_reaches_the_caller()
    {
        var read = Task.Run(() => _protocol.ReadI2C_Bus(0x60, 0xF9, 2));
        await _board.ReadLineAsync();
        // A three-field reply fails to parse, and its InvalidDataException reaches the awaiting
        // caller.
        _board.WriteLine("<x,60>");

        await Assert.ThrowsAsync<InvalidDataException>(() => read);
    }

    [Fact]
    public void No_reply_ends_in_a_timeout()
    {
        // Nothing answers, so the call ends in TimeoutException instead of blocking.
        Assert.Throws<TimeoutException>(() => _protocol.ReadI2C_Bus(0x60, 0xF8, 2));
    }

    /// <summary>
    /// A pseudo-terminal pair standing in for the board: the port opens the terminal's device,
    /// and the test reads the commands and writes the replies on the other side.
    /// </summary>
    private sealed class PseudoTerminal : IDisposable
    {
        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);

        private readonly FileStream _stream;
        private readonly StreamReader _reader;

        public PseudoTerminal()
        {
            var fd = posix_openpt(0x2 | 0x100); // O_RDWR | O_NOCTTY
            // grantpt and unlockpt must succeed before the other side, named by ptsname, can be
            // opened by the port.
            Assert.True(fd >= 0 && grantpt(fd) == 0 && unlockpt(fd) == 0, "no pseudo-terminal");
            DeviceName = Marshal.PtrToStringAnsi(ptsname(fd))!;
            // A buffer size of 1 turns FileStream buffering off, so replies go out and commands
            // are read at once.
            _stream = new FileStream(new SafeFileHandle(fd, true), FileAccess.ReadWrite, 1);
            _reader = new StreamReader(_stream);
        }

        public string DeviceName { get; }

        /// <summary>The next non-empty line the port sent.</summary>
        public async Task<string> ReadLineAsync()
        {
            string line;
            // WaitAsync limits each wait to 5 seconds, so a command that never arrives fails the
            // test instead of hanging it.
            do line = (await _reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(5)))!;
            while (line.Length == 0);
            return line;
        }

        public void WriteLine(string line)
        {
            // Each reply ends with a bare newline.
            _stream.Write(System.Text.Encoding.ASCII.GetBytes(line + "\n"));
            _stream.Flush();
        }

        public void Dispose() => _stream.Dispose();
    }
}
