using System.Runtime.InteropServices;
using Bratalia.Demo.Core.Services;
using Bratalia.Demo.Core.Services.Configuration;
using Bratalia.Demo.Core.Usb.FT260;
using VCNL36829UM;
using VCNL36829UM.Proximity;
using Xunit;
using Reg = VCNL36829UM.RegisterTable.Command_Code;

namespace BrataliaDemo.Tests;

// The FT260 handle list and the default messenger are static: these tests never run in parallel.
[CollectionDefinition("Bridge", DisableParallelization = true)]
public class BridgeCollection { }

/// <summary>
/// The device path joined as ServiceRegistration and ProductRegistration join it, over the
/// LibFT260 stand-in.
/// </summary>
internal sealed class Bench
{
    public FT260Manager Manager = null!;
    public FT260_Library Library = null!;
    public GenericConfigurationService<RegisterTable> Store = null!;
    public ProxSensor Prox = null!;
    public Initialization Initialization = null!;
    public SensorControlService Control = null!;

    [DllImport("libc", EntryPoint = "setenv")]
    private static extern int SetNativeEnvironment(string name, string value, int overwrite);

    /// <summary>How many bridges the stand-in reports (the native environment, which it reads).</summary>
    public static void BridgesPresent(int count) => SetNativeEnvironment("LIBFT260_DEVICES", count.ToString(), 1);

    /// <summary>The handle list as the program starts with it: one empty entry.</summary>
    public static void ResetHandles()
    {
        FT260_DatabaseManager.ClearFT260Handler();
        FT260_DatabaseManager.AddFT260Handler(new FT260_Database());
    }

    public static async Task<Bench> StartAsync()
    {
        BridgesPresent(1);
        ResetHandles();
        var bench = new Bench { Manager = new FT260Manager() };
        Assert.True(await bench.Manager.StartAsync());
        bench.Library = new FT260_Library();
        bench.Store = new GenericConfigurationService<RegisterTable>();
        bench.Prox = new ProxSensor(new FT260_Protocol(bench.Library), bench.Store, (byte)RegisterTable.SLAVE_ADDRESS_STATE.SLAVE_ADDRESS_0X60);
        bench.Initialization = new Initialization(bench.Prox, new VCNL36829UM.InitializationConfigProvider(bench.Store));
        bench.Control = new SensorControlService(new VCNL36829UMDevice(bench.Prox, bench.Initialization));
        return bench;
    }

    public ushort Read(byte sensor, Reg register) =>
        BitConverter.ToUInt16(Library.ReadI2C_Bus(sensor, (byte)register, 2), 0);

    public void Write(byte sensor, Reg register, ushort value) =>
        Assert.Equal(0, Library.WriteI2C_Bus(sensor, (byte)register, [(byte)value, (byte)(value >> 8)]));

    public static async Task Until(Func<bool> condition)
    {
        for (var waited = 0; !condition(); waited += 20)
        {
            Assert.True(waited < 5000, "timed out");
            await Task.Delay(20);
        }
    }
}
