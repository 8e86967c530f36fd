#nullable enable
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace Bratalia.Demo.UI.Charting
{
    /// <summary>
    /// Interface defining requirements for chart configuration
    /// </summary>
    public interface IChartConfiguration
    {
        /// <summary>
        /// Dictionary mapping values to colors for multi-segment charts
        /// </summary>
        Dictionary<string, SKColor> SeriesColors { get; }
        
        /// <summary>
        /// An array, so one configuration can cover several device addresses. Each reading from
        /// GetDataStream carries its own device string to tell them apart.
        /// </summary>
        string[] SlaveAddress { get; }
        
        string ProductName { get; }
        
        /// <summary>
        /// A separate string from ProductName. The interface does not tie the two together.
        /// </summary>
        string SeriesName { get; }
        
        /// <summary>
        /// Gets the data stream for this chart configuration
        /// </summary>
        /// <returns>An observable sequence of data points</returns>
        IObservable<(string device, string operation, ushort value)> GetDataStream();
    }
}
