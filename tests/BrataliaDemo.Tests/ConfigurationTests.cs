/*
 * Checks GenericConfigurationService<RegisterTable> and ConfigurationUpdateDelegate with no device
 * attached. It covers how stored values convert on read, when a change raises the event and runs a
 * key's handler, and how keys split into business and hardware views. It also covers how
 * method-call names and raw bytes map to store keys and enum values. Each test builds a fresh
 * store, so they share no state.
 */
using Bratalia.Demo.Core.Services.Configuration;
using VCNL36829UM;
using Xunit;
using Gain = VCNL36829UM.RegisterTable.PS_CONF3.High.PS_GAIN;

namespace BrataliaDemo.Tests;

public class ConfigurationTests
{
    [Fact]
    public void GetConfiguration_converts_between_numbers_names_and_enums()
    {
        var store = new GenericConfigurationService<RegisterTable>();
        store.UpdateConfiguration("byte", (byte)0x10);
        store.UpdateConfiguration("name", "ps_gain_x1");
        store.UpdateConfiguration("enum", Gain.PS_GAIN_x1);
        store.UpdateConfiguration("text", "abc");

        // 0x10 read as a gain is PS_GAIN_x2, and the lower-case name finds PS_GAIN_x1. So numbers
        // convert by value and names match regardless of case; going the other way, PS_GAIN_x1
        // read as int gives 0x20.
        Assert.Equal(Gain.PS_GAIN_x2, store.GetConfiguration<Gain>("byte"));
        Assert.Equal(Gain.PS_GAIN_x1, store.GetConfiguration<Gain>("name"));
        Assert.Equal(0x20, store.GetConfiguration<int>("enum"));
        Assert.Equal((ushort)16, store.GetConfiguration<ushort>("byte"));
        // Text that is no number fails with InvalidCastException and a missing key with
        // KeyNotFoundException, rather than giving a default.
        Assert.Throws<InvalidCastException>(() => store.GetConfiguration<int>("text"));
        Assert.Throws<KeyNotFoundException>(() => store.GetConfiguration<int>("missing"));
    }

    [Fact]
    public void UpdateConfiguration_raises_and_runs_the_handler_only_on_a_real_change()
    {
        var store = new GenericConfigurationService<RegisterTable>();
        var events = new List<ConfigurationChangedEventArgs>();
        var handled = new List<object>();
        store.ConfigurationChanged += (_, e) => events.Add(e);
        store.RegisterPropertyHandler("PS_GAIN", v => handled.Add(v));

        // The repeated identical update raises nothing and runs no handler, so there are two
        // events and two handler calls, and the second event's OldValue is the first gain. Null is
        // refused outright.
        store.UpdateConfiguration("PS_GAIN", Gain.PS_GAIN_x1);
        store.UpdateConfiguration("PS_GAIN", Gain.PS_GAIN_x1);
        store.UpdateConfiguration("PS_GAIN", Gain.PS_GAIN_x2);

        Assert.Equal(2, events.Count);
        Assert.Equal(Gain.PS_GAIN_x1, events[1].OldValue);
        Assert.Equal(new object[] { Gain.PS_GAIN_x1, Gain.PS_GAIN_x2 }, handled);
        Assert.Throws<ArgumentNullException>(() => store.UpdateConfiguration("PS_GAIN", null));
    }

    [Fact]
    public void Business_and_hardware_views_split_keys_by_their_markers()
    {
        var store = new GenericConfigurationService<RegisterTable>();
        // PS_GAIN lands in the business view and the two dotted keys in the hardware view, while
        // Addr0x60 and rawValue land in neither, so the two views do not cover every key.
        foreach (var key in new[] { "PS_GAIN", "sensor.raw", "Addr.0x60", "Addr0x60", "rawValue" })
            store.UpdateConfiguration(key, 1);

        Assert.Equal(new[] { "PS_GAIN" }, store.GetBusinessConfiguration().Keys);
        Assert.Equal(new[] { "Addr.0x60", "sensor.raw" }, store.GetHardwareConfiguration().Keys.Order());

        store.UpdateConfiguration("PS_GAIN", Gain.PS_GAIN_x4);
        // The string view gives an enum value by its name.
        Assert.Equal("PS_GAIN_x4", store.GetBusinessConfigurationAsString()["PS_GAIN"]);
    }

    [Fact]
    public void UpdateDelegate_maps_SET_names_to_store_keys_and_bytes_to_RegisterTable_enums()
    {
        var store = new GenericConfigurationService<RegisterTable>();
        var update = new ConfigurationUpdateDelegate<RegisterTable>(store);

        // SET_PS_THDL is stored under PSThresholdLow as a ushort, while SET_PS_IT keeps PS_IT as
        // the raw byte 3. A name without SET_, such as PS_ON, is not stored at all.
        update.UpdateFromMethodCall("SET_PS_THDL", (ushort)300);
        update.UpdateFromMethodCall("SET_PS_IT", (byte)3);
        update.UpdateFromMethodCall("PS_ON", (byte)1);
        // A direct update under a RegisterTable enum name turns a byte into that enum (0x51
        // becomes SLAVE_ADDRESS_0X51), yet Command_Code keeps its plain byte.
        update.UpdateConfiguration("SLAVE_ADDRESS_STATE", (byte)0x51);
        update.UpdateConfiguration("Command_Code", (byte)0x07);

        Assert.Equal((ushort)300, store.GetConfiguration<ushort>("PSThresholdLow"));
        Assert.Equal((byte)3, store.CurrentConfiguration["PS_IT"]);
        Assert.False(store.HasConfiguration("PS_ON"));
        Assert.Equal(RegisterTable.SLAVE_ADDRESS_STATE.SLAVE_ADDRESS_0X51, store.CurrentConfiguration["SLAVE_ADDRESS_STATE"]);
        Assert.Equal((byte)0x07, store.CurrentConfiguration["Command_Code"]);

        // The PSWaitTime transformer runs before storing, so the wrapper around SET_PS_WAIT turns
        // 5 into 10, an int, since byte times int gives int.
        update.RegisterValueTransformer("PSWaitTime", v => (byte)v * 2);
        update.CreateMethodWrapper<byte>(_ => { }, "SET_PS_WAIT")(5);
        Assert.Equal(10, store.CurrentConfiguration["PSWaitTime"]);

        // The byte-to-enum mapping also holds for an enum whose underlying type is byte, so 2
        // becomes Level.High.
        var byteStore = new GenericConfigurationService<ByteEnumSensor>();
        new ConfigurationUpdateDelegate<ByteEnumSensor>(byteStore).UpdateConfiguration("Level", (byte)2);
        Assert.Equal(ByteEnumSensor.Level.High, byteStore.CurrentConfiguration["Level"]);
    }

    /// <summary>A sensor whose register enum has byte as its underlying type.</summary>
    public class ByteEnumSensor
    {
        public enum Level : byte { Low = 1, High = 2 }
    }
}
