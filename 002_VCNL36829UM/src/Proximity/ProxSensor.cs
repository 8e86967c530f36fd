/*
 * Drives the proximity sensor at one bus address through SensorBase. Each SET_ method turns a
 * RegisterTable field value into a byte and passes it to WriteRegister with a name. The threshold,
 * cancellation and averaging methods instead write whole 16-bit registers by address. The GET_ and
 * READ_ID methods read two bytes and join them into a UInt16. The only state kept here is the
 * slave address handed to the base class.
 */
using System;
using Bratalia.Demo.Core.Products.Base;
using Bratalia.Demo.Core.Services.Configuration;
using Bratalia.Demo.Core.Usb.Abstractions;

namespace VCNL36829UM.Proximity;

public class ProxSensor : SensorBase<RegisterTable>
{
    /// <summary>
    /// The address is stored in the inherited SlaveAddress after the base constructor has run, and
    /// nothing here checks it against a range.
    /// </summary>
    public ProxSensor(IUsbLibrary usblibrary, IGenericConfigurationService<RegisterTable> configService, byte slaveAddress) : base(usblibrary, configService)
    {
        SlaveAddress = slaveAddress;
    }

    /// <summary>
    /// Like the other enum setters, this passes the enum's byte value unchanged, with nameof of the
    /// method as the field name, so renaming the method changes the name WriteRegister receives.
    /// </summary>
    public void SET_PS_CAL(RegisterTable.PS_CONF1.Low.PS_CAL psCal)
        => WriteRegister((byte)psCal, nameof(SET_PS_CAL));

    /// <summary>
    /// PS_TRIG_EN requests one measurement; it is used for single-trigger reads.
    /// </summary>
    public void SET_PS_TRIG()
        => WriteRegister((byte)RegisterTable.PS_CONF1.Low.PS_TRIG.PS_TRIG_EN, nameof(SET_PS_TRIG));

    public void SET_PS_MODE(RegisterTable.PS_CONF1.Low.PS_MODE mode)
        => WriteRegister((byte)mode, nameof(SET_PS_MODE));

    public void SET_PS_ON(RegisterTable.PS_CONF1.Low.PS_ON ps_on)
        => WriteRegister((byte)ps_on, nameof(SET_PS_ON));

    public void SET_PS_INT(RegisterTable.PS_CONF1.High.PS_INT interruptMode)
        => WriteRegister((byte)interruptMode, nameof(SET_PS_INT));

    public void SET_PS_PERS(RegisterTable.PS_CONF1.High.PS_PERS Pers)
        => WriteRegister((byte)Pers, nameof(SET_PS_PERS));

    public void SET_PS_SMART_PERS(RegisterTable.PS_CONF1.High.PS_SMART_PERS SmartPers)
        => WriteRegister((byte)SmartPers, nameof(SET_PS_SMART_PERS));

    public void SET_PS_SP_INT(RegisterTable.PS_CONF1.High.PS_SP_INT SP_Bit)
        => WriteRegister((byte)SP_Bit, nameof(SET_PS_SP_INT));

    public void SET_PS_START_INT(RegisterTable.PS_CONF1.High.PS_START_INT SMI_Bit)
        => WriteRegister((byte)SMI_Bit, nameof(SET_PS_START_INT));

    public void SET_PS_SD(RegisterTable.PS_CONF1.High.PS_SD sd)
        => WriteRegister((byte)sd, nameof(SET_PS_SD));

    /// <summary>
    /// Unlike the enum setters, WAIT is a raw byte passed on without a range check, so any value
    /// from 0 to 255 reaches WriteRegister.
    /// </summary>
    public void SET_PS_WAIT(Byte WAIT)
        => WriteRegister(WAIT, nameof(SET_PS_WAIT));

    public void SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT IntegrationTime)
        => WriteRegister((byte)IntegrationTime, nameof(SET_PS_IT));

    public void SET_PS_CURRENT_EN(RegisterTable.PS_CONF3.Low.PS_CURRENT_EN ONOFF)
        => WriteRegister((byte)ONOFF, nameof(SET_PS_CURRENT_EN));

    public void SET_PS_CURRENT(RegisterTable.PS_CONF3.Low.PS_CURRENT I_Vcsel)
        => WriteRegister((byte)I_Vcsel, nameof(SET_PS_CURRENT));

    public void SET_PS_HG(RegisterTable.PS_CONF3.High.PS_HG Gain)
        => WriteRegister((byte)Gain, nameof(SET_PS_HG));

    public void SET_PS_GAIN(RegisterTable.PS_CONF3.High.PS_GAIN Gain)
        => WriteRegister((byte)Gain, nameof(SET_PS_GAIN));

    public void SET_PD3_EN(RegisterTable.PS_CONF3.High.PD3_EN PD3)
        => WriteRegister((byte)PD3, nameof(SET_PD3_EN));

    public void SET_PD2_EN(RegisterTable.PS_CONF3.High.PD2_EN PD2)
        => WriteRegister((byte)PD2, nameof(SET_PD2_EN));

    public void SET_PD1_EN(RegisterTable.PS_CONF3.High.PD1_EN PD1)
        => WriteRegister((byte)PD1, nameof(SET_PD1_EN));

    public void SET_PS_SC_LEVEL(RegisterTable.PS_CONF4.High.PS_SC_LEVEL SunlightLevel)
        => WriteRegister((byte)SunlightLevel, nameof(SET_PS_SC_LEVEL));

    public void SET_PS_SC(RegisterTable.PS_CONF4.High.PS_SC SunlightBit)
        => WriteRegister((byte)SunlightBit, nameof(SET_PS_SC));

    /// <summary>
    /// Written under the field name PS_OFFSET_EN, the enum that holds the bit in PS_CANC's low byte.
    /// </summary>
    public void SET_PS_OFFSET_SELFTEST(RegisterTable.PS_CANC.Low.PS_OFFSET_EN offset)
        => WriteRegister((byte)offset, "PS_OFFSET_EN");

    // Proximity Load Average Parameters - fixed value
    public void SET_PS_AVG()
        => WriteRegister16((byte)RegisterTable.PS_CONF5.Address, 0b10100000, 0x00);

    /// <summary>
    /// SplitU16 splits the threshold into a low and a high byte, which WriteRegister16 takes in
    /// that order; GET_PS_THDL reads the same address back, so a written value can be checked.
    /// </summary>
    public void SET_PS_THDL(UInt16 LowThreshold)
    {
        var (low, high) = SplitU16(LowThreshold);
        WriteRegister16((byte)RegisterTable.PS_THDL.Address, low, high);
    }

    public void SET_PS_THDH(UInt16 HighThreshold)
    {
        var (low, high) = SplitU16(HighThreshold);
        WriteRegister16((byte)RegisterTable.PS_THDH.Address, low, high);
    }

    /// <summary>
    /// Both bytes of PS_CANC are written, including the low byte that also holds the PS_OFFSET_EN
    /// bit set by SET_PS_OFFSET_SELFTEST, so that bit takes whatever CancelValue carries there.
    /// </summary>
    public void SET_PS_CANC(UInt16 CancelValue)
    {
        var (low, high) = SplitU16(CancelValue);
        WriteRegister16((byte)RegisterTable.PS_CANC.Address, low, high);
    }

    /// <summary>
    /// ReadRegister must return at least two bytes or ToUInt16 throws. BitConverter uses the
    /// machine byte order, which is little-endian on x86 and x64 Windows, so byte 0 is the low
    /// byte: {0x34, 0x12} gives 0x1234.
    /// </summary>
    public UInt16 GET_PS_DATA()
    {
        return BitConverter.ToUInt16(ReadRegister((byte)RegisterTable.PS_DATA.Address, 2), 0);
    }

    /// <summary>
    /// The word is returned unmasked, so callers pick out the flag bits themselves.
    /// </summary>
    public UInt16 GET_INT_FLAG()
    {
        return BitConverter.ToUInt16(ReadRegister((byte)RegisterTable.INT_FLAG.Address, 2), 0);
    }

    public UInt16 GET_PS_THDL()
    {
        return BitConverter.ToUInt16(ReadRegister((byte)RegisterTable.PS_THDL.Address, 2), 0);
    }

    public UInt16 GET_PS_THDH()
    {
        return BitConverter.ToUInt16(ReadRegister((byte)RegisterTable.PS_THDH.Address, 2), 0);
    }

    public UInt16 READ_ID()
    {
        return BitConverter.ToUInt16(ReadRegister((byte)RegisterTable.ID.Address, 2), 0);
    }
}
