/*
 * Declares what a chart data source exposes: observable plotted points, a timestamp list, and one
 * slave address string.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LiveChartsCore.Defaults;

namespace Bratalia.Demo.UI.Charting
{
    public interface IChartDataConfiguration
    {
        ObservableCollection<ObservablePoint> ChartData { get; }
        List<DateTime> Timestamps { get; }
        
        /// <summary>
        /// Unlike IChartConfiguration's SlaveAddress array, this is a single lowercase-named
        /// string.
        /// </summary>
        string slaveAddress { get; }
    }
}
