/*
 * Plots a live ushort reading for each configured slave address on a main chart, with a navigator
 * chart below it whose shaded thumb marks and drags the visible X window. Readings from the
 * configuration's data stream go through UpdateChart on the UI thread. There they are appended to
 * a per-address ChartConfiguration, trimmed to about 1000 points, and, while logging is on, handed
 * to the export service in batches of 50. Selection and threshold messages from the messenger
 * choose which series are shown and where the dashed limit lines sit. Auto-follow is off until
 * ResumeAutoFollow turns it on, and any pointer press on either chart turns it off again.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using SkiaSharp;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Bratalia.Demo.Core.Messages;
using System.Windows;
using Bratalia.Demo.Core;
using Bratalia.Demo.UI.DataExport;

namespace Bratalia.Demo.UI.Charting
{
    public partial class ChartViewModel : ObservableRecipient, 
        IRecipient<SlaveAddressSelectChanged>,
        IRecipient<ThresholdChangedMessage>,
        IDisposable
    {
        private readonly IChartConfiguration _chartConfiguration;
        private readonly IDataExportService _dataExportService;

        /// <summary>
        /// True only between PointerDown and PointerUp on the navigator, so PointerMove drags the
        /// thumb only while the button is held.
        /// </summary>
        private bool _isDown;

        /// <summary>
        /// When true, every accepted reading slides the main X axis and the thumb to the newest 50
        /// X values; ResumeAutoFollow sets it and both pointer-down commands clear it.
        /// </summary>
        private bool _autoFollowLatest = false; 
        [ObservableProperty]
        private bool _isLoggingChecked;

        [ObservableProperty]
        private RectangularSection[] _thresholdSections;

        private IDisposable _dataStreamSubscription;
        private bool _disposed = false;

        /// <summary>
        /// Per-address display flag; unselected addresses have their readings dropped in
        /// UpdateChart rather than buffered.
        /// </summary>
        private readonly Dictionary<string, bool> _deviceSelections;
        /// <summary>
        /// Guards the shared ChartData and Timestamps collections in UpdateChart and
        /// ClearAllChartData, both of which already run inside Dispatcher.Invoke.
        /// </summary>
        private readonly object _chartLock = new object();

        public ChartViewModel(IChartConfiguration chartConfiguration, IDataExportService dataExportService)
        {
            _chartConfiguration = chartConfiguration ?? throw new ArgumentNullException(nameof(chartConfiguration));
            _dataExportService = dataExportService ?? throw new ArgumentNullException(nameof(dataExportService));
            _deviceSelections = new Dictionary<string, bool>();
            _chartConfigurations = new Dictionary<string, ChartConfiguration>();

            // One chart per address; 0x60 starts selected and 0x51 not, as SlaveAddress_ViewModel
            // starts.
            foreach (var address in _chartConfiguration.SlaveAddress)
            {
                // Any address other than "0x60" starts unselected.
                _deviceSelections[address] = address == "0x60";
                InitializeChart(address, _chartConfiguration.SeriesColors[address], _chartConfiguration.SeriesName);
            }

            // The navigator: the thumb marks the window the main chart shows, over hidden axes.
            Thumbs = new[] { new RectangularSection { Fill = new SolidColorPaint(new SKColor(255, 205, 210, 100)) } };
            InvisibleX = new[] { new Axis { IsVisible = false } };
            InvisibleY = new[] { new Axis { IsVisible = false } };
            // Both charts share the margin, so the thumb lines up with the main chart's X axis.
            Margin = new Margin(50, Margin.Auto, 50, Margin.Auto);

            // The main chart's X axis is the first chart's, the one ClearAllChartData resets.
            ScrollableAxes = XAxes;

            // Each tuple is routed to UpdateChart by OnDataReceived; the subscription is kept so
            // Dispose can end it.
            _dataStreamSubscription = _chartConfiguration.GetDataStream().Subscribe(OnDataReceived);

            // Activating the recipient registers SlaveAddressSelectChanged and ThresholdChangedMessage.
            IsActive = true;
        }

        /// <summary>
        /// Rebuilt on each read, in SlaveAddress order, from the selected addresses only. The
        /// series objects themselves are reused, so a device that is deselected and then reselected
        /// shows its old points again.
        /// </summary>
        public ISeries[] CurrentSeries
        {
            get
            {
                var seriesList = new List<ISeries>();
                foreach (var address in _chartConfiguration.SlaveAddress)
                {
                    if (_deviceSelections.TryGetValue(address, out bool isSelected) &&
                        isSelected &&
                        _chartConfigurations.ContainsKey(address))
                    {
                        seriesList.AddRange(_chartConfigurations[address].Series);
                    }
                }
                return seriesList.ToArray();
            }
        }

        /// <summary>
        /// One entry per slave address, filled by InitializeChart from the constructor; the keys
        /// match _deviceSelections.
        /// </summary>
        private readonly Dictionary<string, ChartConfiguration> _chartConfigurations;

        /// <summary>
        /// Only the first configured chart's axes are bound, so every shown series shares that one
        /// X and Y axis pair. With no addresses configured, an empty array is returned.
        /// </summary>
        public Axis[] XAxes => _chartConfigurations.Values.FirstOrDefault()?.XAxes ?? Array.Empty<Axis>();

        public Axis[] YAxes => _chartConfigurations.Values.FirstOrDefault()?.YAxes ?? Array.Empty<Axis>();

        public RectangularSection[] Thumbs { get; set; }

        public Margin Margin { get; set; }

        /// <summary>
        /// Builds fresh thin line series on every read for all configured addresses, whatever their
        /// selection. Each series shares its address's ChartData collection, so the navigator shows
        /// the same points as the main chart.
        /// </summary>
        public ISeries[] ScrollbarSeries
        {
            get
            {
                var series = new List<ISeries>();
                foreach (var address in _chartConfiguration.SlaveAddress)
                {
                    if (_chartConfigurations.ContainsKey(address))
                    {
                        var color = _chartConfiguration.SeriesColors[address];

                        series.Add(new LineSeries<ObservablePoint>
                        {
                            Values = _chartConfigurations[address].ChartData,
                            GeometryStroke = null,
                            GeometryFill = null,
                            GeometrySize = 0,
                            Stroke = new SolidColorPaint(color, 1),
                            Fill = null,
                            LineSmoothness = 0,
                            AnimationsSpeed = TimeSpan.FromMilliseconds(500)
                        });
                    }
                }
                return series.ToArray();
            }
        }

        /// <summary>
        /// Hidden axes for the navigator, so only the data line and the thumb are drawn there.
        /// </summary>
        public Axis[] InvisibleX { get; set; }
        public Axis[] InvisibleY { get; set; }
        /// <summary>
        /// Holds the same array as XAxes, so setting ScrollableAxes[0] limits moves the first
        /// chart's X axis, the one ClearAllChartData resets.
        /// </summary>
        public Axis[] ScrollableAxes { get; set; }

        /// <summary>
        /// Creates the axes and the single line series for one address and stores them under that
        /// address. Values is bound to config.ChartData itself, so later Add and RemoveAt calls on
        /// that collection update the plot directly.
        /// </summary>
        private void InitializeChart(string slaveAddress, SKColor chartColor, string seriesName)
        {
            var config = new ChartConfiguration
            {
                slaveAddress = slaveAddress,
                ChartColor = chartColor,
                XAxes = new Axis[]
                {
                    new Axis
                    {
                        // Every address gets its own axis objects, but only the first address's
                        // are bound through XAxes and YAxes.
                        Name = "Counts",
                        TextSize = 14,
                        NamePaint = new SolidColorPaint(SKColors.White),
                        LabelsPaint = new SolidColorPaint(SKColors.White),
                    }
                },
                YAxes = new Axis[]
                {
                    new Axis
                    {
                        Name = seriesName,
                        TextSize = 14,
                        NamePaint = new SolidColorPaint(SKColors.White),
                        LabelsPaint = new SolidColorPaint(SKColors.White),
                        MinStep = 1,
                        InLineNamePlacement = true
                    }
                }
            };

            config.Series = new ISeries[]
            {
                new LineSeries<ObservablePoint>
                {
                    Values = config.ChartData,
                    Stroke = new SolidColorPaint(chartColor, 4),
                    GeometrySize = 0,
                    Fill = null,
                    Name = slaveAddress,
                    LineSmoothness = 0, 
                    AnimationsSpeed = TimeSpan.FromMilliseconds(500),
                    DataPadding = new(0, 1),
                    EnableNullSplitting = false
                }
            };

            _chartConfigurations[slaveAddress] = config;
        }
        public SolidColorPaint LegendTextPaint { get; set; } = new SolidColorPaint
        {
            Color = SKColors.White,
            SKTypeface = SKTypeface.FromFamilyName(
                null,
                SKFontStyle.Normal)
        };

        /// <summary>
        /// Only the "0x60" and "0x51" entries are updated, and only if they are configured; any
        /// other address keeps its current flag.
        /// </summary>
        public void Receive(SlaveAddressSelectChanged message)
        {
            if (_deviceSelections.ContainsKey("0x60"))
            {
                _deviceSelections["0x60"] = message.Is0x60Selected;
            }
            if (_deviceSelections.ContainsKey("0x51"))
            {
                _deviceSelections["0x51"] = message.Is0x51Selected;
            }

            OnPropertyChanged(nameof(CurrentSeries));
        }

        /// <summary>
        /// Runs the update synchronously on the UI thread so the bound ThresholdSections array is
        /// replaced there.
        /// </summary>
        public void Receive(ThresholdChangedMessage message)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                CreateThresholdSections(message.LowThreshold, message.HighThreshold);
            });
        }

        /// <summary>
        /// Replaces both sections at once. Setting Yi equal to Yj gives a zero-height section,
        /// which draws as a horizontal dashed line at each threshold value.
        /// </summary>
        private void CreateThresholdSections(ushort lowThreshold, ushort highThreshold)
        {
            ThresholdSections = new RectangularSection[]
            {
                new() {
                    Yi = lowThreshold,
                    Yj = lowThreshold,
                    Stroke = new SolidColorPaint(SKColors.Orange, 2) { PathEffect = new DashEffect([6, 6]) },
                    Label = $"Low: {lowThreshold}",
                    LabelSize = 14,
                    LabelPaint = new SolidColorPaint(SKColors.Orange)
                },
                new() {
                    Yi = highThreshold,
                    Yj = highThreshold,
                    Stroke = new SolidColorPaint(SKColors.Red, 2) { PathEffect = new DashEffect([6, 6]) },
                    Label = $"High: {highThreshold}",
                    LabelSize = 14,
                    LabelPaint = new SolidColorPaint(SKColors.Red)
                }
            };
        }

        /// <summary>
        /// Appends one reading to an address's chart. Unknown or unselected addresses return before
        /// any UI work. Each point's X is DataPointCounter, which trimming never resets, so X keeps
        /// rising; after 1000 readings the oldest point shown has X 50, not 0. Exceptions,
        /// including those from the dispatched block, are written to debug output only.
        /// </summary>
        private void UpdateChart(string slaveAddress, ushort data)
        {
            try
            {
                if (!_chartConfigurations.TryGetValue(slaveAddress, out var config))
                    return;

                // Check if this device is selected for display
                if (!_deviceSelections.TryGetValue(slaveAddress, out var isSelected) || !isSelected)
                    return;

                // Invoke blocks the stream's thread until the point has been added, so readings
                // reach the collection in arrival order.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    lock (_chartLock)
                    {
                        // Limit data points BEFORE adding new point
                        if (config.ChartData.Count >= 1000)
                        {
                            // Remove points in larger chunks to reduce frequency of removals
                            var removeCount = Math.Min(50, config.ChartData.Count - 1000 + 50);
                            // With at most 1000 points before a trim, removeCount is 50: at Count
                            // 1000 it is min(50, 50), leaving 950, and 951 after the add.
                            // Timestamps loses the same leading entries so index i still pairs
                            // ChartData[i] with its arrival time.
                            for (int i = 0; i < removeCount; i++)
                            {
                                if (config.ChartData.Count > 0)
                                {
                                    config.ChartData.RemoveAt(0);
                                }

                                if (config.Timestamps.Count > 0)
                                {
                                    config.Timestamps.RemoveAt(0);
                                }
                            }
                        }

                        // Create new point and add with timestamp
                        var newPoint = new ObservablePoint(config.DataPointCounter, data);
                        // Local arrival time, kept beside the point for export.
                        var timestamp = DateTime.Now;

                        config.ChartData.Add(newPoint);
                        config.Timestamps.Add(timestamp);
                        config.DataPointCounter++;

                        // Handle logging
                        if (IsLoggingChecked)
                        {
                            // Counts points since the last export, and only while logging is
                            // checked.
                            config.LoggingDataCounter++;

                            if (config.LoggingDataCounter >= 50)
                            {
                                // Collect the data points to export
                                var lastIndex = config.ChartData.Count - 1;
                                // Picks the last LoggingDataCounter points, for example lastIndex
                                // 950 and counter 50 give indices 901 to 950; the Math.Max keeps
                                // the start at 0 when fewer points exist.
                                var startIndex = Math.Max(0, lastIndex - config.LoggingDataCounter + 1);

                                var dataToSave = new List<(ObservablePoint point, DateTime timestamp)>();
                                for (int i = startIndex; i <= lastIndex && i >= 0; i++)
                                {
                                    if (i < config.ChartData.Count)
                                    {
                                        var point = config.ChartData[i];
                                        // Falls back to the current time if Timestamps is shorter
                                        // than ChartData at this index.
                                        var pointTimestamp = i < config.Timestamps.Count ? config.Timestamps[i] : DateTime.Now;
                                        dataToSave.Add((point, pointTimestamp));
                                    }
                                }

                                // Reset before the export starts, so the next batch counts from
                                // the following reading whether or not this export succeeds.
                                config.LoggingDataCounter = 0;

                                // Export on background task
                                if (dataToSave.Count > 0)
                                {
                                    // The batch is a copied list of tuples, so the background
                                    // export does not read ChartData while later readings change
                                    // it. Points are appended one at a time in order, and a
                                    // failure stops the rest of that batch.
                                    Task.Run(async () =>
                                    {
                                        try
                                        {
                                            foreach (var (point, pointTimestamp) in dataToSave)
                                            {
                                                await _dataExportService.AppendDataAsync(slaveAddress, point, pointTimestamp);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            System.Diagnostics.Debug.WriteLine($"Background logging error for {slaveAddress}: {ex.Message}");
                                        }
                                    });
                                }
                            }
                        }

                        // Update axes
                        if (config.ChartData.Count > 0)
                        {
                            // The window covers the 50 X values ending at the newest point, for
                            // example latestX 120 gives 71 to 120.
                            double latestX = config.ChartData.Last().X ?? 0;
                            double minX = Math.Max(0, latestX - 49); // 50 points from latest to next data point
                            double maxX = latestX;

                            // Prevent infinite loops
                            if (maxX - minX < 1)
                            {
                                // Keeps the window at least one unit wide: with latestX 0, minX
                                // and maxX are both 0, so maxX becomes 1.
                                maxX = minX + 1;
                            }

                            if (_autoFollowLatest)
                            {
                                // Writing ScrollableAxes moves the main chart's X axis; the thumb
                                // gets the same limits so the navigator marks the visible window.
                                ScrollableAxes[0].MinLimit = minX;
                                ScrollableAxes[0].MaxLimit = maxX;

                                // Update thumb position to follow latest data
                                Thumbs[0].Xi = minX;
                                Thumbs[0].Xj = maxX;
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Log error but don't crash the chart
                System.Diagnostics.Debug.WriteLine($"Error updating chart {slaveAddress}: {ex.Message}");
            }
        }

        /// <summary>
        /// Empties every address's data and timestamps and zeroes both counters, so the next
        /// reading is plotted at X 0 and logging counts a fresh batch.
        /// </summary>
        public void ClearAllChartData()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    lock (_chartLock)
                    {
                        // Clear chart data for both devices
                        foreach (var kvp in _chartConfigurations)
                        {
                            var config = kvp.Value;
                            config.ChartData.Clear();
                            config.Timestamps.Clear();
                            config.DataPointCounter = 0;
                            config.LoggingDataCounter = 0;

                            // Reset axes limits
                            config.XAxes[0].MinLimit = null;
                            // Null limits return the first chart's X axis to automatic ranging;
                            // the thumb keeps its old position until ChartUpdated or the next
                            // follow step moves it.
                            config.XAxes[0].MaxLimit = null;
                        }

                        // Notify chart update
                        OnPropertyChanged(nameof(CurrentSeries));
                    }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error clearing chart data: {ex.Message}");
            }
        }

        // Clean up your chart update subscription in Dispose
        public void Dispose()
        {
            // Only managed resources are released; SuppressFinalize stops any finalizer run for
            // this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // _disposed is set only after both steps complete, and once set later calls do
            // nothing.
            if (!_disposed && disposing)
            {
                try
                {
                    // Unregister from messenger
                    IsActive = false;

                    // Ends the data stream subscription, after which OnDataReceived gets no more
                    // readings.
                    _dataStreamSubscription?.Dispose();

                    _disposed = true;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Starts a thumb drag on the navigator and hands control of the window to the user.
        /// </summary>
        [RelayCommand]
        public void PointerDown(PointerCommandArgs args)
        {
            _isDown = true;

            // Stop auto-follow - user is taking control
            _autoFollowLatest = false;
        }

        [RelayCommand]
        public void PointerMove(PointerCommandArgs args)
        {
            if (!_isDown)
                return;

            // Converts the pointer's pixel position into data coordinates of the navigator chart,
            // whose X units match the main chart's.
            var chart = (ICartesianChartView)args.Chart;
            var point = chart.ScalePixelsToData(args.PointerPosition);

            var section = Thumbs[0];
            var currentLeft = section.Xi ?? 0;
            // Keeps the current thumb width during the drag; a missing or zero width becomes 10
            // units.
            var width = (section.Xj ?? 0) - currentLeft;

            if (width <= 0)
                width = 10;

            // Keep section centered around pointer position
            var newCenter = point.X;
            var newLeft = newCenter - width / 2;
            var newRight = newCenter + width / 2;

            // ONLY constraint: don't go below 0 (no negative data)
            // NO constraint against latest data (allow reverse scroll)
            if (newLeft < 0)
            {
                // Shifts the whole window right by the overflow instead of shrinking it. For
                // example, width 50 and pointer X 10 give -15 to 35, which becomes 0 to 50.
                var overflow = -newLeft;
                newLeft = 0;
                newRight += overflow;
            }

            // Update section and axis limits
            section.Xi = newLeft;
            section.Xj = newRight;

            // Update X-axis to match section - this enables free scrolling
            ScrollableAxes[0].MinLimit = section.Xi;
            // The main X axis takes the thumb's limits, and nothing caps the right edge, so the
            // window can be dragged past the newest point.
            ScrollableAxes[0].MaxLimit = section.Xj;
        }

        /// <summary>
        /// Ends the drag; later PointerMove calls return at once.
        /// </summary>
        [RelayCommand]
        public void PointerUp(PointerCommandArgs args)
        {
            _isDown = false;
        }

        [RelayCommand]
        public void MainPointerDown(PointerCommandArgs args)
        {
            // Stop auto-follow when user manually interacts with main chart
            _autoFollowLatest = false;
        }

        /// <summary>
        /// Empty handler; it changes no state.
        /// </summary>
        [RelayCommand]
        public void MainPointerUp(PointerCommandArgs args)
        {
        }

        /// <summary>
        /// Keeps the thumb in step with the X axis of the chart that raised the update. Missing
        /// limits default to 0 and min+1.
        /// </summary>
        [RelayCommand]
        public void ChartUpdated(ChartCommandArgs args)
        {
            var chart = (ICartesianChartView)args.Chart;

            var axis = chart.XAxes.First();

            // Preserve the current visible window width
            double minLimit = axis.MinLimit ?? 0;
            double maxLimit = axis.MaxLimit ?? minLimit + 1;

            // If we hit the negative boundary, shift the entire window to stay within 0
            if (minLimit < 0)
            {
                // Keeps the window width while moving it to start at 0, for example -5 to 45
                // becomes 0 to 50.
                var windowWidth = maxLimit - minLimit;
                minLimit = 0;
                maxLimit = 0 + windowWidth;

                // Update axis limits to prevent negative values
                axis.MinLimit = minLimit;
                axis.MaxLimit = maxLimit;
            }

            // Update your thumb/section to match the constrained axis limits
            var section = Thumbs[0];
            // The thumb is always set to the final limits, whether or not they were shifted.
            section.Xi = minLimit;
            section.Xj = maxLimit;
        }

        /// <summary>
        /// Turns auto-follow on and jumps at once to the newest data, using the same 50-value
        /// window as UpdateChart.
        /// </summary>
        [RelayCommand]
        public void ResumeAutoFollow()
        {
            _autoFollowLatest = true;

            // Find the first selected device with data
            ChartConfiguration activeConfig = null;
            foreach (var address in _chartConfiguration.SlaveAddress)
            {
                if (_deviceSelections.TryGetValue(address, out var isSelected) &&
                    isSelected &&
                    _chartConfigurations.TryGetValue(address, out var config) &&
                    config.ChartData.Count > 0)
                {
                    // Takes the first selected address, in SlaveAddress order, that has points.
                    activeConfig = config;
                    break;
                }
            }

            // With no selected device holding data, only the flag is set, and the next accepted
            // reading moves the window.
            if (activeConfig != null)
            {
                var latestX = activeConfig.ChartData.Last().X ?? 0;
                var minWindow = Math.Max(0, latestX - 49);
                // Keeps the window at least one unit wide when latestX is 0 or 1.
                var maxWindow = Math.Max(minWindow + 1, latestX);

                // Set axis limits to follow latest
                ScrollableAxes[0].MinLimit = minWindow;
                ScrollableAxes[0].MaxLimit = maxWindow;

                // Update thumb to show in navigator
                var section = Thumbs[0];
                section.Xi = minWindow;
                section.Xj = maxWindow;
            }
        }

        [RelayCommand]
        public async Task ToggleLogging()
        {
            // The flag changes before the service call is awaited, so UpdateChart starts or stops
            // counting points toward a batch at once.
            IsLoggingChecked = !IsLoggingChecked;
            if (IsLoggingChecked)
            {
                await _dataExportService.EnableAutoLoggingAsync();
            }
            else
            {
                await _dataExportService.DisableAutoLoggingAsync();
            }
        }

        [RelayCommand]
        public async Task OpenExportDialog()
        {
            try
            {
                // A new dictionary with the same ChartConfiguration objects; because they are
                // class instances, the dialog sees the live data and timestamps.
                var configs = _chartConfigurations.ToDictionary(
                        kvp => kvp.Key,
                        kvp => (IChartDataConfiguration)kvp.Value);

                var result = await _dataExportService.ShowExportDialogAsync(configs);

                if (!string.IsNullOrEmpty(result))
                {
                    System.Diagnostics.Debug.WriteLine("Export dialog closed successfully");
                }
            }
            catch (Exception ex)
            {
                // Failures are shown to the user in an error box instead of being rethrown.
                MessageBox.Show($"Error opening export dialog:\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The first tuple item is not used; the second picks the address and the third is the
        /// reading.
        /// </summary>
        private void OnDataReceived((string, string, ushort) data)
        {
            UpdateChart(data.Item2, data.Item3);
        }

        /// <summary>
        /// Chart state for one slave address, also exposed to the export dialog through
        /// IChartDataConfiguration.
        /// </summary>
        public class ChartConfiguration : IChartDataConfiguration
        {
            public string ProductName { get; set; } = string.Empty;
            /// <summary>
            /// Bound directly as the Values of both the main series and the navigator series for
            /// this address.
            /// </summary>
            public ObservableCollection<ObservablePoint> ChartData { get; set; } = new();
            /// <summary>
            /// Kept at the same length and order as ChartData by UpdateChart and ClearAllChartData,
            /// so index i holds ChartData[i]'s arrival time.
            /// </summary>
            public List<DateTime> Timestamps { get; set; } = new();
            public ISeries[] Series { get; set; } = Array.Empty<ISeries>();
            public Axis[] XAxes { get; set; } = Array.Empty<Axis>();
            public Axis[] YAxes { get; set; } = Array.Empty<Axis>();
            public SKColor ChartColor { get; set; } = SKColors.Yellow;
            public string slaveAddress { get; set; } = string.Empty;
            /// <summary>
            /// X value for the next point; ClearAllChartData is the only place it resets.
            /// </summary>
            public int DataPointCounter { get; set; }
            /// <summary>
            /// Points added since the last export batch while logging was on; a batch is taken when
            /// it reaches 50.
            /// </summary>
            public int LoggingDataCounter { get; set; }
            public string XAxisLabel { get; set; } = string.Empty;
        }
    }
}
