using System.IO.Ports;
using System.Text;
using Bratalia.Demo.Core.Usb.Abstractions;

namespace Bratalia.Demo.Core.Usb.ESP32
{
    public class ESP32_Protocol : IUsbLibrary
    {
        public SerialPort _ESP32;
        /// <summary>
        /// One command at a time waits for its reply; the next line received completes whichever
        /// is set.
        /// </summary>
        private TaskCompletionSource<byte[]> _pendingRead;
        private TaskCompletionSource<int> _pendingWrite;
        private const int TimeoutMs = 3000;
        private readonly object _commandLock = new();
        /// <summary>
        /// Held from a command until its reply, so a second caller's command waits its turn.
        /// </summary>
        private readonly object _transactionLock = new();

        public ESP32_Protocol()
        {
            _ESP32 = new SerialPort();
        }

        public void SubscribeDataReceive()
        {
            _ESP32.DataReceived -= DataReceived;
            _ESP32.DataReceived += DataReceived;
        }

        /// <summary>
        /// Sends a tab-separated read command with hex address and register, then blocks up to 3000
        /// ms for the reply line.
        /// </summary>
        public byte[] ReadI2C_Bus(byte deviceAddress, byte register, int numBytesToRead)
        {
            lock (_transactionLock)
            {
                lock (_commandLock)
                {
                    _pendingRead = new TaskCompletionSource<byte[]>();
                    SendLine($"R\t{numBytesToRead}\t{deviceAddress:X2}\t{register:X2}\n");
                }

                try
                {
                    // The wait happens outside the command lock so DataReceived can take that lock
                    // to complete it.
                    if (_pendingRead.Task.Wait(TimeSpan.FromMilliseconds(TimeoutMs)))
                    {
                        return _pendingRead.Task.Result;
                    }
                    throw new TimeoutException($"ESP32 read timeout after {TimeoutMs}ms (Device: 0x{deviceAddress:X2}, Reg: 0x{register:X2})");
                }
                catch(AggregateException ex)
                {
                    // Rethrows the parser or port error set by DataReceived instead of the wrapper
                    // exception.
                    throw ex.InnerException ?? ex;
                }
                finally
                {
                    lock (_commandLock)
                    {
                        _pendingRead = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 1 once the device's reply line has arrived, waiting up to 3000 ms as a read does.
        /// </summary>
        public int WriteI2C_Bus(byte deviceAddress, byte register, byte[] writeData)
        {
            if (writeData == null || writeData.Length == 0)
            {
                throw new ArgumentException("Write data cannot be null or empty", nameof(writeData));
            }

            lock (_transactionLock)
            {
                lock (_commandLock)
                {
                    _pendingWrite = new TaskCompletionSource<int>();

                    var commandWrite = new StringBuilder();

                    // The address carries a 0x prefix here, unlike the read command.
                    commandWrite.Append($"W\t{writeData.Length}\t0x{deviceAddress:X2}\t{register:X2}");
                    for (int i = 0; i < writeData.Length; i++)
                    {
                        commandWrite.Append($"\t{writeData[i]:X2}");
                    }
                    commandWrite.Append("\n");
                    SendLine(commandWrite.ToString());
                }

                // Waited for outside the command lock, so DataReceived can take it; the reply is not
                // left to complete the next read.
                _pendingWrite.Task.WaitAsync(TimeSpan.FromMilliseconds(TimeoutMs)).GetAwaiter().GetResult();
                return 1;
            }
        }


        private void SendLine(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            try
            {
                _ESP32.WriteLine(text);
            }
            catch (Exception ex)
            {
                throw new IOException("Failed to send command to ESP32", ex);
            }
        }

        /// <summary>
        /// Runs on the serial port's event thread; a line that fails to parse faults every pending
        /// operation.
        /// </summary>
        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                ParseResult parsed = ESP32_DataParser.Parse(_ESP32.ReadLine());

                // Post result to pending read
                lock (_commandLock)
                {
                    _pendingRead?.TrySetResult(parsed.Data);
                    _pendingWrite?.TrySetResult(0);
                }
            }
            catch(Exception ex)
            {
                lock (_commandLock)
                {
                    _pendingRead?.TrySetException(ex);
                    _pendingWrite?.TrySetException(ex);
                }
            }

        }
    }
}
