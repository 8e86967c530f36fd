using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Bratalia.Demo.Core.Usb.FT260
{
	/// <summary>
	/// Wraps the FT260 native library as an I2C master plus GPIO reader; every call records its
	/// result in Status, which later calls overwrite.
	/// </summary>
	public class FT260_Library
	{
		private nint FT260Handle;
		public FT260_STATUS Status;
		public bool DLL_Loaded;
		/// <summary>
		/// Default multiplexer address used by the one-argument WriteI2C_Bus_Channel overload.
		/// </summary>
		public byte Mux_Slave_Address = 0x70;
		public ObservableCollection<FT260_Database> FT260Handles { get; set; }

		[DllImport("LibFT260.dll")]
		private static extern FT260_STATUS FT260_CreateDeviceList(ref uint lpdwNumDevs);

		[DllImport("LibFT260.dll")]
		private static extern FT260_STATUS FT260_OpenByVidPid(ushort vid, ushort pid, uint deviceIndex, ref nint ft260handle);//ok

		[DllImport("LibFT260.dll")]
		private static extern FT260_STATUS FT260_I2CMaster_Init(nint ft260Handle, uint kbps);//ok

		[DllImport("LibFT260.dll")]
		private static extern FT260_STATUS FT260_I2CMaster_Read(nint ft260Handle, uint deviceAddress, FT260_I2C_FLAG flag, nint lpBuffer, uint dwBytesToRead, ref uint lpdwBytesReturned, uint Timeout);

		[DllImport("LibFT260.dll")]
		private static extern FT260_STATUS FT260_I2CMaster_Write(nint ft260Handle, uint deviceAddress, FT260_I2C_FLAG flag, nint lpBuffer, uint dwBytesToWrite, ref uint lpdwBytesWritten);

		[DllImport("LibFT260.dll")]
		private static extern FT260_STATUS FT260_I2CMaster_GetStatus(nint ft260Handle, ref byte status);

		[DllImport("LibFT260.dll")]
		private static extern FT260_STATUS FT260_I2CMaster_Reset(nint ft260Handle);

		[DllImport("LibFT260.dll")]
		private static extern FT260_STATUS FT260_GPIO_SetDir(nint ft260Handle, FT260_GPIO pinNum, byte dir);//ok

		[DllImport("LibFT260.dll")]
		private static extern FT260_STATUS FT260_GPIO_Write(nint ft260Handle, FT260_GPIO pinNum, byte value);//ok

		[DllImport("LibFT260.dll")]
		public static extern FT260_STATUS FT260_GPIO_Read(nint ft260Handle, FT260_GPIO pinNum, ref byte pValue);//ok

		[DllImport("LibFT260.dll")]
		private static extern FT260_STATUS FT260_Close(nint ft260Handle);

		/// <summary>
		/// set gpioA0 pin to gpio function. It's must invoke after init FT260 device (or #FT260_UART_Init etc.Selecting function).
		/// </summary>
		/// <param name="ft260Handle"></param>
		/// <param name="gpioAFunction"></param>
		/// <remarks> "LibFT260.dll"</remarks>
		[DllImport("LibFT260.dll")]
		private static extern FT260_Library.FT260_STATUS FT260_SelectGpioAFunction(nint ft260Handle, FT260_GPIOA_Pin gpioAFunction);

        /// <summary>
        /// set gpio2 pin to gpio function. It's must invoke after init FT260 device (or #FT260_UART_Init etc.Selecting function).
        /// </summary>
        /// <param name="ft260Handle"></param>
        /// <param name="gpio2Function"></param>
        /// <remarks> "LibFT260.dll"</remarks>
        [DllImport("LibFT260.dll")]
		private static extern FT260_Library.FT260_STATUS FT260_SelectGpio2Function(nint ft260Handle, FT260_GPIO2_Pin gpio2Function);

        /// <summary>
        /// Waits for the device list, opens the first FT260 found by VID/PID, starts I2C at 100
        /// kbps and drives GPIO A high, then returns the raw handle.
        /// </summary>
        public long Init_SensorBratalia()
		{
			uint iNumDevs = 0;
			byte i2cStatus = 0;

			DLL_Loaded = false;
			bool deviceFound = false;
			const int maxRetries = 5;

			// Add retry logic with delay for device enumeration
			for (int retry = 1; retry <= maxRetries; retry++)
			{
				Status = FT260_CreateDeviceList(ref iNumDevs);
				if (Status == FT260_STATUS.FT260_OK && iNumDevs > 0)
				{
					deviceFound = true;
					break;
				}
				if (retry < maxRetries)
				{
					Thread.Sleep(100 * retry); // Increasing delay between retries
					iNumDevs = 0; // Reset count for next attempt
				}
			}
			// Throws only when enumeration fails; open and init failures after this point show up
			// in Status alone.
			if (!deviceFound)
			{
				Status = FT260_STATUS.FT260_DEVICE_NOT_FOUND;
				throw new InvalidOperationException($"No FT260 devices found after {maxRetries} attempts. Please check USB connection.");
			}

			DLL_Loaded = true; //Application is ready to go !!
			Status = FT260_OpenByVidPid(0x0403, 0x6030, 0, ref FT260Handle);
			// A failed open stops here, so its status is the one the caller sees.
			if (Status != FT260_STATUS.FT260_OK)
			{
				DLL_Loaded = false;
				return FT260Handle;
			}
			Status = FT260_I2CMaster_Init(FT260Handle, 100);
			Status = FT260_I2CMaster_GetStatus(FT260Handle, ref i2cStatus);
			// Pin A must be switched to GPIO after the I2C init, otherwise the direction and write
			// calls that follow do not take effect on it.
			FT260_SelectGpioAFunction(FT260Handle, FT260_GPIOA_Pin.FT260_GPIOA_GPIO);

			FT260_GPIO_SetDir(FT260Handle, FT260_GPIO.FT260_GPIO_A, (byte)FT260_GPIO_DIR.FT260_GPIO_OUT); //set pin as outpute
			FT260_GPIO_Write(FT260Handle, FT260_GPIO.FT260_GPIO_A, 1); //set pin as high

			return FT260Handle;
		}

		/// <summary>
		/// Sends the register byte and then the payload in one START..STOP transaction; returns the
		/// native status cast to int, where 0 is OK.
		/// </summary>
		public int WriteI2C_Bus(byte select_Slave_Address, byte commandReg, byte[] writeSensorData)
		{
			byte[] writeBuffer = new byte[1 + writeSensorData.Length];
			uint bytesToWrite = 0, bytesWritten = 0;
			byte[] deviceAddress = new byte[1];
			// The handle is fetched again from the shared database entry at index 1 on every call,
			// not the one stored by Init_SensorBratalia.
			FT260Handles = FT260_DatabaseManager.GetFT260Handler();
			FT260Handle = FT260Handles[1].FT260Handle;

			deviceAddress[0] = select_Slave_Address;
			writeBuffer[0] = commandReg;

			for (int i = 0; i < writeSensorData.Length; i++)
			{
				writeBuffer[i + 1] = writeSensorData[i];
			}

			nint lpBuffer;
			lpBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(writeBuffer[0]) * writeBuffer.Length);
			Marshal.Copy(writeBuffer, 0, lpBuffer, writeBuffer.Length);
			// 1 register byte plus the payload, so 3 for a two-byte payload.
			bytesToWrite = (uint)(1 + writeSensorData.Length);
			Status = FT260_I2CMaster_Write(FT260Handle, deviceAddress[0], FT260_I2C_FLAG.FT260_I2C_START_AND_STOP,
									   lpBuffer, bytesToWrite, ref bytesWritten);
			Marshal.FreeHGlobal(lpBuffer);
			return (int)Status;
		}
		/// <summary>
		/// Reads one 16-bit register, low byte first: bytes 0x34, 0x12 give 0x1234.
		/// </summary>
		public UInt16 ReadI2C_Bus(byte select_Slave_Address, byte commandReg)
		{
			uint bytesWritten = 0;
			uint bytesToWrite = 0;

			byte[] deviceAddress = new byte[1];
			byte[] rcvBuffer = new byte[2];
			byte[] lpBuffer = new byte[1];
			uint lpdwBytesReturned = 0;

			uint dwBytesToRead;
			FT260Handles = FT260_DatabaseManager.GetFT260Handler();
			FT260Handle = FT260Handles[1].FT260Handle;

			deviceAddress[0] = select_Slave_Address;
			lpBuffer[0] = commandReg;//put read command in outgoing buffer
			nint pLpBuffer;//pointer to write byte

			// One two-byte unmanaged block serves for both the outgoing register byte and the
			// incoming reply.
			pLpBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(rcvBuffer[0]) * rcvBuffer.Length);//convert bute to int pointer

			Marshal.Copy(lpBuffer, 0, pLpBuffer, lpBuffer.Length);
			bytesToWrite = 1; //we are sending one byte

			//This I2c under sweeting mode: sending a command
			Status = FT260_I2CMaster_Write(FT260Handle, deviceAddress[0], FT260_I2C_FLAG.FT260_I2C_START,
				pLpBuffer, bytesToWrite, ref bytesWritten);

			// Read the data back from the I2c chain
			dwBytesToRead = 2;
			Status = FT260_I2CMaster_Read(FT260Handle, deviceAddress[0], FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, pLpBuffer,
										 dwBytesToRead, ref lpdwBytesReturned, 5000);

			//END of I2c under Sweeting mode


			Marshal.Copy(pLpBuffer, rcvBuffer, 0, (int)dwBytesToRead);
			Marshal.FreeHGlobal(pLpBuffer);

			return (UInt16)((rcvBuffer[1] << 8) | rcvBuffer[0]);
		}

		/// <summary>
		/// Same write-then-read sequence as the 16-bit overload, but returns numBytesToRead raw
		/// bytes in device order.
		/// </summary>
		public byte[] ReadI2C_Bus(byte select_Slave_Address, byte commandReg, int numBytesToRead)
		{
			uint bytesWritten = 0;
			uint bytesToWrite;
			byte[] deviceAddress = new byte[1];
			byte[] rcvBuffer = new byte[numBytesToRead];
			byte[] lpBuffer = new byte[1];
			uint lpdwBytesReturned = 0;

			FT260Handles = FT260_DatabaseManager.GetFT260Handler();
			FT260Handle = FT260Handles[1].FT260Handle;

			deviceAddress[0] = select_Slave_Address;
			lpBuffer[0] = commandReg;//put read command in outgoing buffer
			nint pLpBuffer;//pointer to write byte

			pLpBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(lpBuffer[0]) * lpBuffer.Length);//convert bute to int pointer
			Marshal.Copy(lpBuffer, 0, pLpBuffer, lpBuffer.Length);//define the bytes to be written with pointer
			bytesToWrite = 1; //we are sending one byte

			//This I2c under sweeting mode: For Specifc Registers, we send start and stop
			
			Status = FT260_I2CMaster_Write(FT260Handle, deviceAddress[0], FT260_I2C_FLAG.FT260_I2C_START,
				pLpBuffer, bytesToWrite, ref bytesWritten);
			// The one-byte command block is freed and a separate block of the reply size is
			// allocated for the read.
			Marshal.FreeHGlobal(pLpBuffer);

			pLpBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(rcvBuffer[0]) * rcvBuffer.Length);//convert bute to int pointer
			

			// Read the data back from the I2c chain
			Status = FT260_I2CMaster_Read(FT260Handle, deviceAddress[0], FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, pLpBuffer,
										 (uint)numBytesToRead, ref lpdwBytesReturned, 5000);
			Marshal.Copy(pLpBuffer, rcvBuffer, 0, numBytesToRead);
			Marshal.FreeHGlobal(pLpBuffer);

			//END of I2c under Sweeting mode

			return rcvBuffer;
		}


		/// <summary>
		/// Reads without sending a register first; receivedData must be at least 6 bytes, because 6
		/// are always copied into it.
		/// </summary>
		public void ReadI2C_Bus_Gesture_Mode(byte select_Slave_Address, ref byte[] receivedData)
		{
			byte[] deviceAddress = new byte[1];
			uint dwBytesToRead = 0;
			uint lpdwBytesReturned = 0;

			FT260Handles = FT260_DatabaseManager.GetFT260Handler();
			FT260Handle = FT260Handles[1].FT260Handle;

			deviceAddress[0] = select_Slave_Address;
			nint lpBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(receivedData[0]) * receivedData.Length);

			dwBytesToRead = 6;
			//FT260_I2CMaster_Read
			Status = FT260_I2CMaster_Read(FT260Handle, deviceAddress[0], FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, lpBuffer,
										 dwBytesToRead, ref lpdwBytesReturned, 5000);

			Marshal.Copy(lpBuffer, receivedData, 0, (int)dwBytesToRead);
			Marshal.FreeHGlobal(lpBuffer);
		}

		/// <summary>
		/// Writes the channel byte to the multiplexer at Mux_Slave_Address; only the first of the
		/// three buffer bytes is sent.
		/// </summary>
		public int WriteI2C_Bus_Channel(byte channelNum)
		{
			byte[] writeBuffer = new byte[3];
			uint bytesToWrite = 0, bytesWritten = 0;
			byte[] deviceAddress = new byte[1];
			FT260Handles = FT260_DatabaseManager.GetFT260Handler();
			FT260Handle = FT260Handles[1].FT260Handle;

			deviceAddress[0] = Mux_Slave_Address;
			writeBuffer[0] = channelNum;

			nint lpBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(writeBuffer[0]) * writeBuffer.Length);
			Marshal.Copy(writeBuffer, 0, lpBuffer, writeBuffer.Length);
			bytesToWrite = 1;
			Status = FT260_I2CMaster_Write(FT260Handle, deviceAddress[0], FT260_I2C_FLAG.FT260_I2C_START_AND_STOP,
									   lpBuffer, bytesToWrite, ref bytesWritten);
			Marshal.FreeHGlobal(lpBuffer);
			return (int)Status;
		}

		/// <summary>
		/// Same as the overload above but with a caller-chosen multiplexer address.
		/// </summary>
		public int WriteI2C_Bus_Channel(byte mux_Slave_Address, byte mux_Channel)
		{
			byte[] writeBuffer = new byte[3];
			uint bytesToWrite = 0, bytesWritten = 0;
			byte[] deviceAddress = new byte[1];
			FT260Handles = FT260_DatabaseManager.GetFT260Handler();
			FT260Handle = FT260Handles[1].FT260Handle;

			deviceAddress[0] = mux_Slave_Address;
			writeBuffer[0] = mux_Channel;

			nint lpBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(writeBuffer[0]) * writeBuffer.Length);
			Marshal.Copy(writeBuffer, 0, lpBuffer, writeBuffer.Length);
			bytesToWrite = 1;
			Status = FT260_I2CMaster_Write(FT260Handle, deviceAddress[0], FT260_I2C_FLAG.FT260_I2C_START_AND_STOP,
									   lpBuffer, bytesToWrite, ref bytesWritten);
			Marshal.FreeHGlobal(lpBuffer);
			return (int)Status;
		}
        #region FT260Library
        /// <summary>
        /// Pin 2 is given the GPIO function before each read; the other pin readers only set
        /// direction.
        /// </summary>
        public byte ReadGPIO2()
        {
            byte pValue = 0;
            FT260Handles = FT260_DatabaseManager.GetFT260Handler();
            FT260Handle = FT260Handles[1].FT260Handle;

            FT260_SelectGpio2Function(FT260Handle, FT260_GPIO2_Pin.FT260_GPIO2_GPIO);//set pin as gpio2
            FT260_GPIO_SetDir(FT260Handle, FT260_GPIO.FT260_GPIO_2, (byte)FT260_GPIO_DIR.FT260_GPIO_IN);//Set D2 as an input
            // Value is 1 for high and 0 for low; a failed read leaves it at 0, and only Status
            // shows the failure.
            Status = FT260_GPIO_Read(FT260Handle, FT260_GPIO.FT260_GPIO_2, ref pValue);//note *pValue return as returns 1(high) or 0 (low)

            return pValue;
        }
        public byte ReadGPIO3()
        {
            byte pValue = 0;
            FT260Handles = FT260_DatabaseManager.GetFT260Handler();
            FT260Handle = FT260Handles[1].FT260Handle;

            FT260_GPIO_SetDir(FT260Handle, FT260_GPIO.FT260_GPIO_3, (byte)FT260_GPIO_DIR.FT260_GPIO_IN);//Set D3 as an input
            Status = FT260_GPIO_Read(FT260Handle, FT260_GPIO.FT260_GPIO_3, ref pValue);//note *pValue return as returns 1(high) or 0 (low)

            return pValue;
        }

        public byte ReadGPIO4()
        {
            byte pValue = 0;
            FT260Handles = FT260_DatabaseManager.GetFT260Handler();
            FT260Handle = FT260Handles[1].FT260Handle;

            FT260_GPIO_SetDir(FT260Handle, FT260_GPIO.FT260_GPIO_4, (byte)FT260_GPIO_DIR.FT260_GPIO_IN);//Set D4 as an input
            Status = FT260_GPIO_Read(FT260Handle, FT260_GPIO.FT260_GPIO_4, ref pValue);//note *pValue return as returns 1(high) or 0 (low)

            return pValue;
        }
        public byte ReadGPIO5()
        {
            byte pValue = 0;
            FT260Handles = FT260_DatabaseManager.GetFT260Handler();
            FT260Handle = FT260Handles[1].FT260Handle;

            FT260_GPIO_SetDir(FT260Handle, FT260_GPIO.FT260_GPIO_5, (byte)FT260_GPIO_DIR.FT260_GPIO_IN);//Set D5 as an input
            Status = FT260_GPIO_Read(FT260Handle, FT260_GPIO.FT260_GPIO_5, ref pValue);//note *pValue return as returns 1(high) or 0 (low)

            return pValue;
        }
        public byte ReadGPIOB()
        {
            byte pValue = 0;
            FT260Handles = FT260_DatabaseManager.GetFT260Handler();
            FT260Handle = FT260Handles[1].FT260Handle;

            FT260_GPIO_SetDir(FT260Handle, FT260_GPIO.FT260_GPIO_B, (byte)FT260_GPIO_DIR.FT260_GPIO_IN);//Set B as an input
            Status = FT260_GPIO_Read(FT260Handle, FT260_GPIO.FT260_GPIO_B, ref pValue);//note *pValue return as returns 1(high) or 0 (low)

            return pValue;
        }
        public byte ReadGPIOC()
        {
            byte pValue = 0;
            FT260Handles = FT260_DatabaseManager.GetFT260Handler();
            FT260Handle = FT260Handles[1].FT260Handle;

            FT260_GPIO_SetDir(FT260Handle, FT260_GPIO.FT260_GPIO_C, (byte)FT260_GPIO_DIR.FT260_GPIO_IN);//Set C as an input
            Status = FT260_GPIO_Read(FT260Handle, FT260_GPIO.FT260_GPIO_C, ref pValue);//note *pValue return as returns 1(high) or 0 (low)

            return pValue;
        }
        public byte ReadGPIOD()
        {
            byte pValue = 0;
            FT260Handles = FT260_DatabaseManager.GetFT260Handler();
            FT260Handle = FT260Handles[1].FT260Handle;

            FT260_GPIO_SetDir(FT260Handle, FT260_GPIO.FT260_GPIO_D, (byte)FT260_GPIO_DIR.FT260_GPIO_IN);//Set D as an input
            Status = FT260_GPIO_Read(FT260Handle, FT260_GPIO.FT260_GPIO_D, ref pValue);//note *pValue return as returns 1(high) or 0 (low)

            return pValue;
        }
        public byte ReadGPIOE()
        {
            byte pValue = 0;
            FT260Handles = FT260_DatabaseManager.GetFT260Handler();
            FT260Handle = FT260Handles[1].FT260Handle;

            FT260_GPIO_SetDir(FT260Handle, FT260_GPIO.FT260_GPIO_E, (byte)FT260_GPIO_DIR.FT260_GPIO_IN);//Set E as an input
            Status = FT260_GPIO_Read(FT260Handle, FT260_GPIO.FT260_GPIO_E, ref pValue); //note *pValue return as returns 1(high) or 0 (low)

            return pValue;
        }
        public byte ReadGPIOH()
        {
            byte pValue = 0;
            FT260Handles = FT260_DatabaseManager.GetFT260Handler();
            FT260Handle = FT260Handles[1].FT260Handle;

            FT260_GPIO_SetDir(FT260Handle, FT260_GPIO.FT260_GPIO_H, (byte)FT260_GPIO_DIR.FT260_GPIO_IN);//Set H as an input
            Status = FT260_GPIO_Read(FT260Handle, FT260_GPIO.FT260_GPIO_H, ref pValue);//note *pValue return as returns 1(high) or 0 (low)

            return pValue;
        }

        /// <summary>
        /// Closes the handle taken from the shared database, which may differ from the one opened
        /// here.
        /// </summary>
        public void CloseFT260()
        {

            FT260Handles = FT260_DatabaseManager.GetFT260Handler();
            FT260Handle = FT260Handles[1].FT260Handle;
            Status = FT260_Close(FT260Handle);
        }

        #endregion

        public enum FT260_STATUS
        {
            FT260_OK = 0,
            FT260_INVALID_HANDLE,
            FT260_DEVICE_NOT_FOUND,
            FT260_DEVICE_NOT_OPENED,
            FT260_DEVICE_OPEN_FAIL,
            FT260_DEVICE_CLOSE_FAIL,
            FT260_INCORRECT_INTERFACE,
            FT260_INCORRECT_CHIP_MODE,
            FT260_DEVICE_MANAGER_ERROR,
            FT260_IO_ERROR,
            FT260_INVALID_PARAMETER,
            FT260_NULL_BUFFER_POINTER,
            FT260_BUFFER_SIZE_ERROR,
            FT260_UART_SET_FAIL,
            FT260_RX_NO_DATA,
            FT260_GPIO_WRONG_DIRECTION,
            FT260_INVALID_DEVICE,
            FT260_INVALID_OPEN_DRAIN_SET,
            FT260_INVALID_OPEN_DRAIN_RESET,
            FT260_I2C_READ_FAIL,
            FT260_OTHER_ERROR
        }

        /// <summary>
        /// One bit per pin so values can be combined as masks; A sits at bit 6, after pins 0
        /// through 5.
        /// </summary>
        public enum FT260_GPIO
        {
            FT260_GPIO_0 = (1 << 0),
            FT260_GPIO_1 = (1 << 1),
            FT260_GPIO_2 = (1 << 2),
            FT260_GPIO_3 = (1 << 3),
            FT260_GPIO_4 = (1 << 4),
            FT260_GPIO_5 = (1 << 5),
            FT260_GPIO_A = (1 << 6),
            FT260_GPIO_B = (1 << 7),
            FT260_GPIO_C = (1 << 8),
            FT260_GPIO_D = (1 << 9),
            FT260_GPIO_E = (1 << 10),
            FT260_GPIO_F = (1 << 11),
            FT260_GPIO_G = (1 << 12),
            FT260_GPIO_H = (1 << 13)
        }

        /// <summary>
        /// START_AND_STOP equals START | STOP (0x02 | 0x04).
        /// </summary>
        public enum FT260_I2C_FLAG
        {
            FT260_I2C_NONE = 0x00,
            FT260_I2C_START = 0x02,
            FT260_I2C_REPEATED_START = 0x03,
            FT260_I2C_STOP = 0x04,
            FT260_I2C_START_AND_STOP = 0x06
        }

        public enum FT260_Clock_Rate
        {
            FT260_SYS_CLK_12M,
            FT260_SYS_CLK_24M,
            FT260_SYS_CLK_48M
        }

        public enum FT260_Data_Bit
        {
            FT260_DATA_BIT_7 = 7,
            FT260_DATA_BIT_8 = 8
        }

        public enum FT260_Parity
        {
            FT260_PARITY_NONE,
            FT260_PARITY_ODD,
            FT260_PARITY_EVEN,
            FT260_PARITY_MARK,
            FT260_PARITY_SPACE
        }

        public enum FT260_Stop_Bit
        {
            FT260_STOP_BITS_1,
            FT260_STOP_BITS_2 = 2
        }

        public enum FT260_UART_Mode
        {
            FT260_UART_OFF,
            FT260_UART_RTS_CTS_MODE,
            FT260_UART_DTR_DSR_MODE,
            FT260_UART_XON_XOFF_MODE,
            FT260_UART_NO_FLOW_CTRL_MODE
        }

        public enum FT260_GPIOG_Pin
        {
            FT260_GPIOG_GPIO = 0,
            FT260_GPIOG_PWREN = 2,
            FT260_GPIOG_RX_LED = 5,
            FT260_GPIOG_BCD_DET = 6
        }

        public enum FT260_GPIOA_Pin
        {
            FT260_GPIOA_GPIO = 0,
            FT260_GPIOA_TX_ACTIVE = 3,
            FT260_GPIOA_TX_LED = 4
        }

        public enum FT260_GPIO2_Pin
        {
            FT260_GPIO2_GPIO = 0,
            FT260_GPIO2_SUSPOUT = 1 << 0,
            FT260_GPIO2_PWREN = 1 << 1,
            FT260_GPIO2_TX_LED = 1 << 2
        }

        public enum FT260_Interrupt_Trigger_Type
        {
            FT260_INTR_RISING_EDGE,
            FT260_INTR_LEVEL_HIGH,
            FT260_INTR_FALLING_EDGE,
            FT260_INTR_LEVEL_LOW
        }

        public enum FT260_Interrupt_Level_Time_Delay
        {
            FT260_INTR_DELY_1MS = 1,
            FT260_INTR_DELY_5MS = 2,
            FT260_INTR_DELY_30MS = 3
        }

        public enum FT260_RI_Wakeup_Type
        {
            FT260_RI_WAKEUP_RISING_EDGE,
            FT260_RI_WAKEUP_FALLING_EDGE
        }

        public enum FT260_Suspend_Out_Polarity
        {
            FT260_SUSPEND_OUT_LEVEL_HIGH,
            FT260_SUSPEND_OUT_LEVEL_LOW
        }

        public enum FT260_PARAM_1
        {
            /// <summary>
            /// Members after a set value count up from it: DS_CTL3 is 0x51 and SR_CTL0 is 0x53.
            /// </summary>
            FT260_DS_CTL0 = 0x50,             /* Drive Strength Control 0. */
            FT260_DS_CTL3,                    /* Drive Strength Control 3. */
            FT260_DS_CTL4,                    /* Drive Strength Control 4. */
            FT260_SR_CTL0,                    /* Slew Rate Control 0. */
            FT260_GPIO_PULL_UP = 0x61,
            FT260_GPIO_OPEN_DRAIN,
            FT260_GPIO_PULL_DOWN,
            FT260_GPIO_GPIO_SLEW_RATE = 0x65
        }

        public enum FT260_PARAM_2
        {
            FT260_GPIO_GROUP_SUSPEND_0 = 0x10,
            FT260_GPIO_GROUP_SUSPEND_A = 0x11,
            FT260_GPIO_DRIVE_STRENGTH = 0x64
        }

        public enum FT260_GPIO_DIR
        {
            FT260_GPIO_IN = 0,
            FT260_GPIO_OUT = 1
        }
    }
}
