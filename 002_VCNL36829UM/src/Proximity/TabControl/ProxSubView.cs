/*
 * Lists the proximity sub-views, one for each settings tab.
 */
namespace VCNL36829UM.Proximity.TabControl
{
    public enum ProxSubView
    {
        SlaveAddress,
        Basic,
        Detector,
        Emitter,
        MeasurementRate,
        Interrupt,
        Sunlight,
        Cancellation
    }
}
