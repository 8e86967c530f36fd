using Bratalia.Demo.Core.Messages;
using Bratalia.Demo.Core.Products.Abstractions;
using Bratalia.Demo.Core.Products.Base;
using Bratalia.Demo.Core.Services;
using Bratalia.Demo.Core.Services.Configuration;
using Bratalia.Demo.Core.Usb.Abstractions;
using Bratalia.Demo.Core.Usb.FT260;
using CommunityToolkit.Mvvm.Messaging;
using VCNL36829UM;
using VCNL36829UM.ChartProvider;
using VCNL36829UM.Proximity;
using VCNL36829UM.Proximity.Detector;
using VCNL36829UM.Proximity.Emitter;
using Xunit;
using Reg = VCNL36829UM.RegisterTable.Command_Code;

namespace BrataliaDemo.Tests;

/// <summary>
/// Joins the Bridge collection because its tests set the reported bridge count and reset the FT260
/// handle list.
/// </summary>
[Collection("Bridge")]
public class DevicePathTests
{
    [Fact]
    public async Task Bridge_detection_initialises_and_announces_the_connection_only_when_found()
    {
        Bench.ResetHandles();
        // A messenger of its own collects every DeviceConnectionChanged from both managers, in
        // order.
        var messenger = new WeakReferenceMessenger();
        var sent = new List<bool>();
        messenger.Register<List<bool>, DeviceConnectionChanged>(sent, (list, m) => list.Add(m.IsConnected));

        // With no bridge, StartAsync still returns true but leaves the manager uninitialised and
        // announces false. With one bridge it initialises, sets the static detection flag and
        // announces true, so the list reads false, true.
        Bench.BridgesPresent(0);
        var absent = new FT260Manager(messenger: messenger);
        Assert.True(await absent.StartAsync());
        Assert.False(absent.IsInitialized);
        Assert.Equal(new[] { false }, sent);

        Bench.BridgesPresent(1);
        var present = new FT260Manager(messenger: messenger);
        Assert.True(await present.StartAsync());
        Assert.True(present.IsInitialized);
        Assert.True(FT260Manager.IsFT260Detected);
        Assert.True(present.ValidateInitialization());
        Assert.Equal(new[] { false, true }, sent);
    }

    [Fact]
    public async Task Detector_setting_changes_only_its_bits_and_is_stored()
    {
        var bench = await Bench.StartAsync();
        // PS_CONF3 starts at 0x5F0F. Gain x1 turns the high byte 0x5F into 0x6F by replacing only
        // bits 4 and 5 with 0x20, then PD2:OFF clears bit 1 to give 0x6D, and the low byte 0x0F
        // never changes. Until polls, so the test does not rely on the write having finished when
        // Execute returns.
        bench.Write(0x60, Reg.PS_CONF3, 0x5F0F);
        var detector = new Detector_ViewModel(bench.Prox);

        detector.SettingSelectedCommand.Execute("PS_GAIN_x1");
        await Bench.Until(() => bench.Read(0x60, Reg.PS_CONF3) == 0x6F0F);
        detector.SettingSelectedCommand.Execute("PD2:OFF");
        await Bench.Until(() => bench.Read(0x60, Reg.PS_CONF3) == 0x6D0F);

        Assert.Equal(RegisterTable.PS_CONF3.High.PS_GAIN.PS_GAIN_x1, bench.Store.CurrentConfiguration["PS_GAIN"]);
        Assert.Equal(RegisterTable.PS_CONF3.High.PD2_EN.PD2_EN_DIS, bench.Store.CurrentConfiguration["PD2_EN"]);
    }

    [Fact]
    public async Task Register_writes_of_two_sensor_types_never_overlap_on_the_bus()
    {
        // Two sensor types share one bus from two threads, and OverlapCheckingBus flags any
        // transaction that starts while another is in progress. A pass therefore means writes were
        // serialised across sensor types, not only within ProxSensor.
        var bus = new OverlapCheckingBus();
        var prox = new ProxSensor(bus, new GenericConfigurationService<RegisterTable>(), 0x60);
        var other = new OtherSensor(bus);

        await Task.WhenAll(
            Task.Run(() => { for (var i = 0; i < 50; i++) prox.SET_PS_THDL(200); }),
            Task.Run(() => { for (var i = 0; i < 50; i++) other.Write(); }));

        Assert.False(bus.Overlapped);
    }

    [Fact]
    public async Task Emitter_integration_time_options_reach_PS_IT_one_step_each()
    {
        var bench = await Bench.StartAsync();
        // PS_CONF2 starts at 0xF0FF; 300us gives 0xFCFF and 325us gives 0xFDFF. So these options
        // are 0xC and 0xD in the low four bits of the high byte, and the rest of the register is
        // kept.
        bench.Write(0x60, Reg.PS_CONF2, 0xF0FF);
        var emitter = new Emitter_ViewModel(bench.Prox);

        emitter.SelectedPSIT = "300us";
        await Bench.Until(() => bench.Read(0x60, Reg.PS_CONF2) == 0xFCFF);
        emitter.SelectedPSIT = "325us";
        await Bench.Until(() => bench.Read(0x60, Reg.PS_CONF2) == 0xFDFF);
    }

    [Fact]
    public async Task Initialization_writes_defaults_and_prefers_stored_values()
    {
        var bench = await Bench.StartAsync();
        // The four PS_CONF registers are zeroed so that the values read afterwards are the ones
        // InitializeAsync wrote.
        foreach (var register in new[] { Reg.PS_CONF1, Reg.PS_CONF2, Reg.PS_CONF3, Reg.PS_CONF4 })
            bench.Write(0x60, register, 0);

        await bench.Initialization.InitializeAsync();

        Assert.Equal(0x4481, bench.Read(0x60, Reg.PS_CONF1));
        Assert.Equal(0x0200, bench.Read(0x60, Reg.PS_CONF2));
        Assert.Equal(0x470A, bench.Read(0x60, Reg.PS_CONF3));
        Assert.Equal(0x0200, bench.Read(0x60, Reg.PS_CONF4));
        Assert.Equal(0x00A0, bench.Read(0x60, Reg.PS_CONF5));
        Assert.Equal(200, bench.Read(0x60, Reg.PS_THDL));
        Assert.Equal(3000, bench.Read(0x60, Reg.PS_THDH));

        // Initialization reads the same store Bench built. A stored ushort threshold replaces 200,
        // and the stored name PS_IT_8T sets PS_IT to 7, so 0x0200 becomes 0x0700. Text that is not
        // a number is passed over in favour of the default 3000.
        bench.Store.UpdateConfiguration("PS_THDL", (ushort)500);
        bench.Store.UpdateConfiguration("PS_IT", "PS_IT_8T");
        bench.Store.UpdateConfiguration("PS_THDH", "not a number");
        await bench.Initialization.InitializeAsync();

        Assert.Equal(500, bench.Read(0x60, Reg.PS_THDL));
        Assert.Equal(3000, bench.Read(0x60, Reg.PS_THDH));
        Assert.Equal(0x0700, bench.Read(0x60, Reg.PS_CONF2));
    }

    [Fact]
    public async Task Cancellation_value_and_PS_offset_share_PS_CANC_and_are_stored()
    {
        var bench = await Bench.StartAsync();

        // The cancellation value and the offset enable (bit 7) share PS_CANC: 0x0123 | 0x0080 =
        // 0x01A3, so setting the flag keeps the value. The store keeps them apart, with PS_CANC
        // holding 0x0123 without the flag.
        bench.Prox.SET_PS_CANC(0x0123);
        bench.Prox.SET_PS_OFFSET_SELFTEST(RegisterTable.PS_CANC.Low.PS_OFFSET_EN.PS_OFFSET_EN);

        Assert.Equal(0x01A3, bench.Read(0x60, Reg.PS_CANC));
        Assert.Equal((ushort)0x0123, bench.Store.CurrentConfiguration["PS_CANC"]);
        Assert.Equal(RegisterTable.PS_CANC.Low.PS_OFFSET_EN.PS_OFFSET_EN, bench.Store.CurrentConfiguration["PS_OFFSET_EN"]);
    }

    [Fact]
    public async Task Continuous_reading_follows_the_selected_sensor_and_stops()
    {
        var bench = await Bench.StartAsync();
        // Each address gets its own PS_DATA, so the value on each stream shows which sensor was
        // read.
        bench.Write(0x60, Reg.PS_DATA, 1234);
        bench.Write(0x51, Reg.PS_DATA, 4321);
        bench.Write(0x60, Reg.PS_CONF1, 0);
        var from60 = new List<ushort>();
        var from51 = new List<ushort>();
        var charted = new List<(string, string, ushort)>();
        bench.Control.Sensor0x60PsStream.Subscribe(from60.Add);
        bench.Control.Sensor0x51PsStream.Subscribe(from51.Add);
        new VCNL36829UMChartConfiguration(bench.Control).GetDataStream().Subscribe(v => charted.Add(v));
        // This sets the third mode flag on the static default messenger. The end of the test sends
        // the first address and first mode back before any assert, so even a failing assert leaves
        // them restored for later tests.
        WeakReferenceMessenger.Default.Send(new ProxModeSelectChanged((false, false, true)));

        await bench.Control.StartReadProximityAsync();
        await Bench.Until(() => from60.Count > 0);
        // Switching to 0x51 is followed by a stop and a restart before values from 0x51 are
        // awaited.
        WeakReferenceMessenger.Default.Send(new SlaveAddressSelectChanged((false, true)));
        await bench.Control.StopAsync();
        await bench.Control.StartReadProximityAsync();
        await Bench.Until(() => from51.Count > 0);
        await bench.Control.StopAsync();
        // The count is taken after StopAsync and compared again after 300 ms, so any read after
        // the stop fails the test.
        var count = from51.Count;
        await Task.Delay(300);

        WeakReferenceMessenger.Default.Send(new SlaveAddressSelectChanged((true, false)));
        WeakReferenceMessenger.Default.Send(new ProxModeSelectChanged((true, false, false)));
        Assert.Equal(1234, from60[0]);
        Assert.Equal(4321, from51[0]);
        Assert.Equal(count, from51.Count);
        // Bit 0x20 of PS_CONF1, which started at 0, is set by reading in this mode. The chart
        // stream tags each value with the device name and the address as text.
        Assert.Equal(0x20, bench.Read(0x60, Reg.PS_CONF1) & 0x20);
        Assert.Contains(("VCNL36829UM", "0x60", (ushort)1234), charted);
        Assert.Contains(("VCNL36829UM", "0x51", (ushort)4321), charted);
    }

    [Fact]
    public async Task Reading_goes_on_after_a_failed_read_and_quick_interval_changes_then_stops()
    {
        // FlakyDevice throws on its first read, so any value arriving shows the loop survived the
        // failure. Ten rapid interval changes must not stop it either: more than five values must
        // follow them, and none may come after StopAsync.
        var control = new SensorControlService(new FlakyDevice());
        var values = new List<ushort>();
        control.Sensor0x60PsStream.Subscribe(values.Add);

        await control.StartReadProximityAsync();
        await Bench.Until(() => values.Count > 0);
        for (var i = 0; i < 10; i++)
            WeakReferenceMessenger.Default.Send(new ReadingIntervalChanged(20));
        var afterChanges = values.Count;
        await Bench.Until(() => values.Count > afterChanges + 5);
        await control.StopAsync();
        var count = values.Count;
        await Task.Delay(300);

        Assert.Equal(count, values.Count);
    }

    [Fact]
    public async Task Triggered_read_sets_PS_TRIG_and_publishes_the_value()
    {
        var bench = await Bench.StartAsync();
        // With PS_CONF1 at 0, one triggered read leaves exactly 0x0020 there and publishes PS_DATA
        // once.
        bench.Write(0x60, Reg.PS_CONF1, 0);
        bench.Write(0x60, Reg.PS_DATA, 777);
        var values = new List<ushort>();
        bench.Control.Sensor0x60PsStream.Subscribe(values.Add);

        await bench.Control.TriggerReadProximityAsync();

        Assert.Equal(0x0020, bench.Read(0x60, Reg.PS_CONF1));
        Assert.Equal(new ushort[] { 777 }, values);
    }

    [Fact]
    public async Task Interrupt_flag_read_publishes_INT_FLAG()
    {
        var bench = await Bench.StartAsync();
        // ReadInterrupt is synchronous, so the raw INT_FLAG word 0x0A00 is on the stream as soon
        // as it returns.
        bench.Write(0x60, Reg.INT_FLAG, 0x0A00);
        var flags = new List<ushort>();
        bench.Control.SensorInterruptStream.Subscribe(flags.Add);

        bench.Control.ReadInterrupt();

        Assert.Equal(new ushort[] { 0x0A00 }, flags);
    }

    [Fact]
    public async Task FT260InitializationService_initialises_and_validates()
    {
        Bench.BridgesPresent(1);
        Bench.ResetHandles();
        // After ResetHandles the only handle entry is empty, so validation fails before
        // InitializeAsync and passes after it.
        var service = new FT260InitializationService();

        Assert.False(service.ValidateInitialization());
        Assert.True(await service.InitializeAsync());
        Assert.True(service.ValidateInitialization());
        Assert.True(FT260InitializationService.IsFT260Detected);
    }

    /// <summary>A bus that notes when a transaction starts before the one before it has ended.</summary>
    private sealed class OverlapCheckingBus : IUsbLibrary
    {
        /// <summary>
        /// Number of transactions in progress; a value above one means two overlap.
        /// </summary>
        private int _inside;
        public bool Overlapped;

        public byte[] ReadI2C_Bus(byte deviceAddress, byte register, int numBytesToRead)
        {
            Transaction();
            return new byte[numBytesToRead];
        }

        public int WriteI2C_Bus(byte deviceAddress, byte register, byte[] writeData)
        {
            Transaction();
            return 0;
        }

        private void Transaction()
        {
            if (Interlocked.Increment(ref _inside) > 1) Overlapped = true;
            // The 1 ms sleep holds each transaction open long enough for an unserialised caller to
            // run into it.
            Thread.Sleep(1);
            Interlocked.Decrement(ref _inside);
        }
    }

    /// <summary>A device whose first proximity read fails, as a read on a busy bus may.</summary>
    private sealed class FlakyDevice : ISensorDevice
    {
        private int _reads;
        public string DeviceName => "Flaky";
        public Task InitializeAsync() => Task.CompletedTask;
        public void SwitchSlaveAddress(byte slaveAddress) { }
        public void ProximityTrigger() { }
        /// <summary>
        /// The first call throws; later calls return the running read count, 2, 3 and so on.
        /// </summary>
        public ushort ReadProximityData() => ++_reads == 1 ? throw new IOException("bus busy") : (ushort)_reads;
        public ushort ReadAmbientData() => 0;
        public ushort ReadTemperatureData() => 0;
        public ushort ReadRGBData() => 0;
        public ushort ReadInterruptFlag() => 0;
        public void Dispose() { }
    }

    /// <summary>A second sensor type on the same bus.</summary>
    private sealed class OtherSensor(IUsbLibrary bus) : SensorBase<OtherSensor>(bus, null)
    {
        public void Write() => WriteRegister16(0x01, 0x02, 0x03);
    }
}
