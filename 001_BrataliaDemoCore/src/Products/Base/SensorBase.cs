using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using Bratalia.Demo.Core.Services.Configuration;
using Bratalia.Demo.Core.Usb.Abstractions;
using Bratalia.Demo.Core.Usb.ESP32;

namespace Bratalia.Demo.Core.Products.Base
{
    // A static field of the generic class would give each TSensor its own lock.
    internal static class SensorBusLock
    {
        internal static readonly object Instance = new object();
    }

    /// <summary>
    /// Base for sensor drivers whose register layout is described by nested types of TSensor; every
    /// write is mirrored into the configuration store.
    /// </summary>
    public abstract class SensorBase<TSensor> where TSensor : class
    {
        /// <summary>
        /// Taken from a non-generic holder, so one lock serialises I2C traffic across all sensor
        /// instances and all TSensor types sharing the bridge.
        /// </summary>
        private static readonly object _i2cLock = SensorBusLock.Instance;

        // Register address and location mapping (for convert code to register and json key value setting)
        private record FieldInfo(byte RegisterAddress, Type EnumType, RegisterByte ByteLocation);

        // Registry cache shared across all instances to avoid repeated reflection
        private static readonly ConcurrentDictionary<string, FieldInfo> _fieldInfoCache = new();

        protected readonly IUsbLibrary _usbLibrary;
        protected readonly IGenericConfigurationService<TSensor> _configService;

        protected SensorBase(
            IUsbLibrary usblibrary,
            IGenericConfigurationService<TSensor> configService)
        {
            _usbLibrary = usblibrary ?? throw new ArgumentNullException(nameof(usblibrary));
            // May be null; every backup method returns early in that case, so writes still reach
            // the device.
            _configService = configService;
        }
		
        /// <summary>
        /// Used by every read and write, so changing it redirects later transactions to another
        /// device on the bus.
        /// </summary>
        public byte SlaveAddress { get; set; }


        protected byte[] ReadRegister(byte register, int numBytesToRead)
        {
            lock (_i2cLock)
            {
              return _usbLibrary.ReadI2C_Bus(SlaveAddress, register, numBytesToRead);
            }
        }

        private byte[] ReadRegister16(byte register)
        {
            lock (_i2cLock)
            {              
              return _usbLibrary.ReadI2C_Bus(SlaveAddress, register, 2);
            }
        }


        private byte ReadRegister8(byte register)
        {           
            lock (_i2cLock)
            {
              return _usbLibrary.ReadI2C_Bus(SlaveAddress, register, 1)[0];
            }
        }


        protected void WriteRegister16(byte register, byte lowByte, byte highByte)
        {       
            lock (_i2cLock)
            {           
              // The previous value is read before writing and passed to the backup, which lets the
              // store record the change.
              var oldVal = _usbLibrary.ReadI2C_Bus(SlaveAddress, register, 2);
              _usbLibrary.WriteI2C_Bus(SlaveAddress, register, new byte[] { lowByte, highByte });
              // Runs inside the lock, so the store update cannot interleave with another write to
              // the same register.
              BackupRawU16(register, oldVal[0], oldVal[1], lowByte, highByte);  // push raw input value to configuration service
            }
        }
        
        protected void WriteRegister8(byte register, byte value)
        {            
            lock (_i2cLock)
            {
              var oldVal = _usbLibrary.ReadI2C_Bus(SlaveAddress, register, 1)[0];
              _usbLibrary.WriteI2C_Bus(SlaveAddress, register, new byte[] { value });
              BackupRawByte(register, oldVal, value);  // push raw input value to configuration service
            }
        }

        // Write register by enum-driven read-modify-write
        private void WriteRegisterByEnum<TEnum>(string fieldName, byte register, TEnum enumValue, RegisterByte? targetByte = null) where TEnum : Enum
        {
            // Convert.ToByte throws OverflowException for enum values above 255, so register field
            // enums must fit in one byte.
            byte value = Convert.ToByte(enumValue);
            // The mask is the OR of all declared values, e.g. members 0x00, 0x10, 0x20 give mask
            // 0x30, so bits outside the field keep their current value.
            byte mask = GetEnumMask(enumValue);

            lock (_i2cLock)
            {
                // A null byte location is not produced by the field lookup, which always supplies
                // Low or High, so the two-byte path is what the lookup-based writes use.
                if (targetByte == null)
                {
                    // Single byte write with read-modify-write
                    byte current = _usbLibrary.ReadI2C_Bus(SlaveAddress, register, 1)[0];
                    byte newValue = (byte)((current & ~mask) | (value & mask));
                    _usbLibrary.WriteI2C_Bus(SlaveAddress, register, new byte[] { newValue });
                    BackupEnumField(fieldName, register, enumValue, current, newValue, RegisterByte.Low);

                }
                else
                {
                    // Dual byte write - read both bytes, modify only target byte
                    byte[] currentRegisters = _usbLibrary.ReadI2C_Bus(SlaveAddress, register, 2);
                    byte lowByte = currentRegisters[0];
                    byte highByte = currentRegisters[1];

                    if (targetByte == RegisterByte.Low)
                    {
                        byte newLowByte = (byte)((lowByte & ~mask) | (value & mask));
                        // Single 2-byte I2C transaction - atomic write
                        _usbLibrary.WriteI2C_Bus(SlaveAddress, register, new byte[] { newLowByte, highByte });
                        BackupEnumField(fieldName, register, enumValue, lowByte, newLowByte, RegisterByte.Low);

                    }

                    else
                    {
                        byte newHighByte = (byte)((highByte & ~mask) | (value & mask));
                        // Single 2-byte I2C transaction - atomic write
                        _usbLibrary.WriteI2C_Bus(SlaveAddress, register, new byte[] { lowByte, newHighByte });
                        BackupEnumField(fieldName, register, enumValue, highByte, newHighByte, RegisterByte.High);

                    }

                }
            }
        }

        private void WriteRegisterByFieldName(string fieldName, byte value)
        {
            // Lookup field info on demand using cache
            string key = typeof(TSensor).FullName + "." + fieldName;
            // A failed lookup caches null, so a missing field is never searched again and keeps
            // throwing until restart.
            var fieldInfo = _fieldInfoCache.GetOrAdd(key, _ => ResolveFieldInfo(fieldName));
            if (fieldInfo == null)
            {
                throw new ArgumentException($"Field '{fieldName}' not found in register table", nameof(fieldName));
            }

            // Write register
            object enumValue = Enum.ToObject(fieldInfo.EnumType, value);
            WriteRegisterByEnum<Enum>(fieldName, fieldInfo.RegisterAddress, (Enum)enumValue, fieldInfo.ByteLocation);
        }

        // Write register with auto-derived field name from method name (removes 'SET_' prefix)
        protected void WriteRegister(byte value, [CallerMemberName] string methodName="")
        {
            // Strips only an exact leading "SET_", e.g. "SET_PS_GAIN" gives "PS_GAIN"; other
            // caller names are used unchanged as the field name.
            var fieldName = methodName.StartsWith("SET_") ? methodName.Substring(4) : methodName;
            WriteRegisterByFieldName(fieldName, value);
        }

        // Resolve field info by reflection on the nested register containers
        private static FieldInfo ResolveFieldInfo(string fieldName)
        {
            // Expected shape: TSensor.<Register> with a static Address property, containing Low or
            // High nested types that hold an enum named after the field. The first match wins, so
            // duplicate enum names in two registers resolve to whichever reflection lists first.
            foreach (var addressClass in typeof(TSensor).GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Get register address
                var addressProperty = addressClass.GetProperty("Address", BindingFlags.Public | BindingFlags.Static);
                if (addressProperty == null) continue;

                var addressValue = addressProperty.GetValue(null);
                if (addressValue == null) continue;

                // Throws OverflowException if Address is outside 0-255.
                byte registerAddress = Convert.ToByte(addressValue);

                // Walk nested byte containers (Low/High) and check for matching enum types
                foreach (var byteContainer in addressClass.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                {
                    RegisterByte? byteLocation = byteContainer.Name switch
                    {
                        "Low" => RegisterByte.Low,
                        "High" => RegisterByte.High,
                        _ => null
                    };

                    if (byteLocation == null) continue;

                    // Look for enum with matching field name
                    foreach (var enumType in byteContainer.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (enumType.IsEnum && enumType.Name == fieldName)
                        {
                            return new FieldInfo(registerAddress, enumType, byteLocation.Value);
                        }
                    }
                }
            }

            return null;
        }

        // Generate mask for enum type based on values
        private static byte GetEnumMask<TEnum>(TEnum enumValue) where TEnum : Enum
        {
            var enumValues = Enum.GetValues(enumValue.GetType());
            byte mask = 0;

            foreach (var val in enumValues)
            {
                mask |= Convert.ToByte(val);
            }

            return mask;
        }

        /// <summary>
        /// Example: 0x1234 gives Low 0x34, High 0x12.
        /// </summary>
        protected static (byte Low, byte High) SplitU16(ushort value)
            => ((byte)(value & 0xFF), (byte)(value >> 8));

        //-----Methods for backup data -------------------------
        private void BackupEnumField<TEnum>(string fieldName, byte register, TEnum enumValue, byte oldByte, byte newByte, RegisterByte part) where TEnum : Enum
        {
            if (_configService == null)
            {
                return;
            }
			
			// Only the enum value is stored; register, old and new bytes are not used.
			_configService.UpdateConfiguration(fieldName, enumValue);

        }

        // Overload for non-enum register writes 
        private void BackupRawByte(byte register, byte oldVal, byte newVal)
        {
            if (_configService == null)
            {
                return;
            }
            
            // Derive the field name from the calling SET_ method
            var methodName = GetCallingMethodName();
            if (!string.IsNullOrEmpty(methodName))
            {
                var fieldName = methodName.StartsWith("SET_") ? methodName.Substring(4) : methodName;
                
                // Try to find the field info for proper types, otherwise store as raw value
                var fieldInfo = ResolveFieldInfo(fieldName);
                if (fieldInfo != null)
                {
                    // We know the enum type, store as enum
                    object enumValue = Enum.ToObject(fieldInfo.EnumType, newVal);
                    _configService.UpdateConfiguration(fieldName, enumValue);
                }
                else
                {
                    // Unknown register, store as raw byte
                    _configService.UpdateConfiguration(fieldName, newVal);
                }
            }
        }

        // Overload for dual byte register writes
        private void BackupRawU16(byte register, byte oldLow, byte oldHigh, byte newLow, byte newHigh)
        {
            if (_configService == null)
            {
                return;
            }
            // Reassembles little-endian order, e.g. low 0x34 and high 0x12 give 0x1234.
            var word = (ushort)((newHigh << 8) | newLow);
            
            // Derive the field name from the calling SET_ method
            var methodName = GetCallingMethodName();
            if (!string.IsNullOrEmpty(methodName))
            {
                var fieldName = methodName.StartsWith("SET_") ? methodName.Substring(4) : methodName;
                
                // Try to find the field info for proper types, otherwise store as raw value
                var fieldInfo = ResolveFieldInfo(fieldName);
                if (fieldInfo != null)
                {
                    try
                    {
                        // We know the enum type, store as enum
                        object enumValue = Enum.ToObject(fieldInfo.EnumType, word);
                        _configService.UpdateConfiguration(fieldName, enumValue);
                    }
                    catch
                    {
                        // Fallback to raw value if enum conversion fails
                        _configService.UpdateConfiguration(fieldName, word);
                    }
                }
                else
                {
                    // Unknown register, store as raw ushort
                    _configService.UpdateConfiguration(fieldName, word);
                }
            }
            else
            {
                // Try reverse lookup: register -> name
                if (TryResolveRegisterName(register, out var registerName))
                {
                    // The fallback keys the store by the register container's class name rather
                    // than a field name.
                    TryStoreEnumOrFallback(registerName, word);
                }
            }
        }

        // Try to map a 16-bit value to known enum, otherwise store as raw ushort
        private void TryStoreEnumOrFallback(string key, ushort value)
        {
            if (_configService == null)
            {
                return;
            }

            var fieldInfo = ResolveFieldInfo(key);
            if (fieldInfo != null)
            {
                try
                {
                    object enumValue = Enum.ToObject(fieldInfo.EnumType, value);
                    _configService.UpdateConfiguration(key, enumValue);
                    return;
                }
                catch
                {
                }
            }

            _configService?.UpdateConfiguration(key, value);
        }

        // Resolve register name from address by reflection on nested register container
        private bool TryResolveRegisterName(byte register, out string registerName)
        {
            foreach (var addressClass in typeof(TSensor).GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
            {
                var addressProperty = addressClass.GetProperty("Address", BindingFlags.Public | BindingFlags.Static);
                if (addressProperty == null) continue;

                try
                {
                    var addressValue = addressProperty.GetValue(null);
                    // Addresses typed as byte are compared directly; others are converted, and a
                    // conversion failure skips that container.
                    if (addressValue is byte b)
                    {
                        if (b == register)
                        {
                            registerName = addressClass.Name;
                            return true;
                        }
                    }
                    else if (addressValue != null)
                    {
                        var converted = Convert.ToByte(addressValue);
                        if (converted == register)
                        {
                            registerName = addressClass.Name;
                            return true;
                        }
                    }
                }
                catch
                {
                    // ignore and continue
                }
            }

            registerName = string.Empty;
            return false;
        }

        // Helper method to get the calling method name from stack trace
        private string GetCallingMethodName()
        {
            try
            {
                var stackTrace = new StackTrace();
                var frames = stackTrace.GetFrames();
                
                // Skip the first few frames (this method, BackupRawByte, WriteRegister8/16, etc.)
                // Look for a SET_ method
                for (int i = 3; i < frames.Length && i < 10; i++)
                {
                    var method = frames[i].GetMethod();
                    if (method?.Name != null && method.Name.StartsWith("SET_"))
                    {
                        return method.Name;
                    }
                }
            }
            catch
            {
                // Ignore errors in stack trace analysis
            }
            
            return string.Empty;
        }




        public virtual void Dispose() { }
        public enum RegisterByte { Low, High }


    }

}
