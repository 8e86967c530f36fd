/*
 * Describes the chart setup for this product: one colored series for each of the two sensor
 * addresses. The data stream merges the service's two PS reading streams into a single stream.
 * Each reading is tagged with the product name and the address it came from.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Bratalia.Demo.Core.Services;
using Bratalia.Demo.UI.Charting;

namespace VCNL36829UM.ChartProvider
{
    /// <summary>
    /// VCNL36829UM的圖表配置實作
    /// </summary>
    public class VCNL36829UMChartConfiguration : IChartConfiguration
    {
        private readonly SensorControlService _sensorControlService;

        public VCNL36829UMChartConfiguration(SensorControlService sensorControlService)
        {
            _sensorControlService = sensorControlService;
        }

        /// <summary>
        /// A new dictionary is built on every read, so changes a caller makes to it are not kept.
        /// </summary>
        public Dictionary<string, SKColor> SeriesColors => new()
        {
            { "0x60", SKColors.Yellow },
            { "0x51", SKColors.Cyan }
        };

        public string[] SlaveAddress => new[] { "0x60", "0x51" };

        public string ProductName => "VCNL36829UM";

        public string SeriesName => "PS";

        /// <summary>
        /// Each tuple carries the product name as device and the source address as operation.
        /// </summary>
        public IObservable<(string device, string operation, ushort value)> GetDataStream()
        {
            return Observable.Merge(
                _sensorControlService.Sensor0x60PsStream.Select(data => (ProductName, "0x60", data)),
                _sensorControlService.Sensor0x51PsStream.Select(data => (ProductName, "0x51", data))
            );
        }
    }
}
