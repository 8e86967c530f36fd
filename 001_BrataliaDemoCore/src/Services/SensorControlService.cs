/*
 * Drives proximity reads from one ISensorDevice and publishes them as observable streams.
 * Messenger messages set the chosen slave address, the read interval and the proximity mode.
 * StartReadProximityAsync then switches the device to the chosen address, initializes it and
 * starts a background loop that reads on each PeriodicTimer tick and pushes each value into the
 * stream for that address. An interval change while running cancels the loop and starts a new one,
 * StopAsync cancels it and clears the timer, token and task, and TriggerReadProximityAsync and
 * ReadInterrupt publish single readings outside the loop.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Bratalia.Demo.Core.Messages;
using Bratalia.Demo.Core.Products.Abstractions;

namespace Bratalia.Demo.Core.Services
{
    public class SensorControlService : ObservableRecipient, IRecipient<SlaveAddressSelectChanged>,
        IRecipient<ReadingIntervalChanged>, IRecipient<ProxModeSelectChanged>, IDisposable
    {
        private readonly ILogger<SensorControlService> _logger;
        private readonly ISensorDevice _sensorDevice;
        /// <summary>
        /// There is one stream per address plus one for interrupt flags; a loop failure sends
        /// OnError to all three, after which they deliver nothing more.
        /// </summary>
        private readonly Subject<ushort> _sensor0x60PsSubject;
        private readonly Subject<ushort> _sensor0x51PsSubject;
        private readonly Subject<ushort> _sensorInterruptSubject;
        /// <summary>
        /// Non-null while a loop is set up; Receive(ReadingIntervalChanged) restarts only then.
        /// </summary>
        private PeriodicTimer? _timer;
        private CancellationTokenSource? _cancellationTokenSource;
        private Task? _backgroundTask;
        /// <summary>
        /// Lets one restart at a time replace the loop, so quick interval changes leave one loop.
        /// </summary>
        private readonly SemaphoreSlim _restartLock = new(1, 1);

        // 使用可观察对象通知数据
        public IObservable<ushort> Sensor0x60PsStream => _sensor0x60PsSubject.AsObservable();

        public IObservable<ushort> Sensor0x51PsStream => _sensor0x51PsSubject.AsObservable();

        public IObservable<ushort> SensorInterruptStream => _sensorInterruptSubject.AsObservable();

        // 配置参数
        private bool _is0x60Selected = true;

        private bool _is0x51Selected = false;

        private bool _isProxModeAuto = true;
        private bool _isProxModeAFSingle = false;
        /// <summary>
        /// When set, each loop tick calls ProximityTrigger before reading.
        /// </summary>
        private bool _isProxModeAFCont = false;

        /// <summary>
        /// In milliseconds; clamped to at least 10 when changed by message.
        /// </summary>
        private double _readingIntervalMs = 100.0; // 默认100ms

        /// <summary>
        /// Setting IsActive in the body registers the Receive handlers with the messenger, so
        /// messages reach the service from construction on; a null logger falls back to a no-op
        /// one.
        /// </summary>
        public SensorControlService(
            ISensorDevice sensorDevice,
            ILogger<SensorControlService>? logger = null)
        {
            _sensorDevice = sensorDevice ?? throw new ArgumentNullException(nameof(sensorDevice));
            _logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<SensorControlService>.Instance;

            _sensor0x60PsSubject = new Subject<ushort>();
            _sensor0x51PsSubject = new Subject<ushort>();
            _sensorInterruptSubject = new Subject<ushort>();

            // 激活Messenger接收
            IsActive = true;
        }

        /// <summary>
        /// Takes effect at the next start, restart, trigger or initialization; a running loop keeps
        /// its address.
        /// </summary>
        public void Receive(SlaveAddressSelectChanged message)
        {
            // Both flags are stored as sent; when both are true, each address choice below picks
            // 0x60.
            _is0x60Selected = message.Is0x60Selected;
            _is0x51Selected = message.Is0x51Selected;
            _logger.LogInformation($"Slave address selection changed: 0x60: {_is0x60Selected}, 0x51: {_is0x51Selected}");
        }

        /// <summary>
        /// Example: a request of 5 ms becomes 10 ms, and 250 ms stays 250 ms.
        /// </summary>
        public void Receive(ReadingIntervalChanged message)
        {
            // 确保间隔不小于最小值
            _readingIntervalMs = Math.Max(10, message.IntervalInMs);

            _logger.LogInformation($"Reading interval changed to: {_readingIntervalMs}ms");

            // 如果定时器正在运行，重新启动以应用新间隔
            if (_timer != null)
            {
                // Not awaited, so the handler returns at once; restart failures are logged inside
                // the restart method.
                Task.Run(async () => await RestartTimerWithNewIntervalAsync());
            }
        }

        public void Receive(ProxModeSelectChanged message)
        {
            _isProxModeAuto = message.IsAutoMode;
            _isProxModeAFSingle = message.IsAFSingle;
            _isProxModeAFCont = message.IsAFCont;

            _logger.LogInformation($"Proximity Reading modes set to: Auto: {_isProxModeAuto}, AF Single: {_isProxModeAFSingle}, AF Continuous: {_isProxModeAFCont}");
        }

        /// <summary>
        /// Sets up the timer, token and background task that StopAsync and interval restarts later
        /// act on.
        /// </summary>
        public async Task StartReadProximityAsync()
        {
            try
            {
                // 选择从地址
                byte selectedSlaveAddress = 0x60; // 默认值

                // 0x60 wins when both flags are set, and it is also used when neither is.
                if (_is0x60Selected)
                    selectedSlaveAddress = 0x60;
                else if (_is0x51Selected)
                    selectedSlaveAddress = 0x51;

                // 切换从地址
                _sensorDevice.SwitchSlaveAddress(selectedSlaveAddress);

                // 初始化传感器
                await _sensorDevice.InitializeAsync();

                // 创建取消令牌
                _cancellationTokenSource = new CancellationTokenSource();

                // 创建定时器
                // The interval is read once here; a later change applies only through
                // RestartTimerWithNewIntervalAsync.
                _timer = new PeriodicTimer(TimeSpan.FromMilliseconds(_readingIntervalMs));

                // 启动定时器任务
                _backgroundTask = Task.Run(() =>
                    StartTimerReadSensorAsync(_cancellationTokenSource.Token, selectedSlaveAddress));

                _logger.LogInformation("ProximityDataService started successfully with timer.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start ProximityDataService.");
                // StopAsync clears whatever was set up before the failure, then the exception goes
                // on to the caller.
                await StopAsync();
                throw;
            }
        }

        /// <summary>
        /// 启动定时器读取传感器数据
        /// </summary>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>异步任务</returns>
        private async Task StartTimerReadSensorAsync(CancellationToken cancellationToken, byte slaveAddress)
        {
            // Copying the timer means a restart that replaces the field leaves this loop on its
            // own timer until its token is cancelled.
            var localTimer = _timer;
            if (localTimer == null)
                return;

            try
            {
                // 设置定时器运行状态
                while (await localTimer.WaitForNextTickAsync(cancellationToken) && !cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // 读取传感器数据
                        // 按需触发一次（手动 AF 模式）—— 必须放在读取前

                        if (_isProxModeAFCont)
                            _sensorDevice.ProximityTrigger();

                        var ProximityValue = _sensorDevice.ReadProximityData();
                        // The address was captured at start, so a later selection change reaches
                        // only the next start or restart.
                        if (slaveAddress == 0x60)
                        {
                            _sensor0x60PsSubject.OnNext(ProximityValue);
                            _logger.LogTrace("0x60 read: {ProximityValue}", ProximityValue);
                        }
                        else if (slaveAddress == 0x51)
                        {
                            _sensor0x51PsSubject.OnNext(ProximityValue);
                            _logger.LogTrace("0x51 read: {ProximityValue}", ProximityValue);
                        }

                        
                    }
                    catch (Exception ex)
                    {
                        // Only logged: a failed read skips this tick, and the streams go on with
                        // the next one.
                        _logger.LogError(ex, "Failed to read sensor data in timer loop.");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation from a stop or a restart ends up here and leaves the streams open.
                _logger.LogInformation("Sensor reading timer was cancelled.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error in sensor reading timer loop.");
                // Any other error ends the loop and faults all three streams.
                OnError(ex);
            }

        }

        /// <summary>
        /// Reads once without the timer: switch address, trigger, wait 50 ms, read and publish. A
        /// failure runs StopAsync, which also stops a running loop, and then rethrows.
        /// </summary>
        public async Task TriggerReadProximityAsync()
        {
            try
            {
                byte selectedSlaveAddress = 0x60; // 默认值

                if (_is0x60Selected)
                    selectedSlaveAddress = 0x60;
                else if (_is0x51Selected)
                    selectedSlaveAddress = 0x51;

                // 切换从地址
                _sensorDevice.SwitchSlaveAddress(selectedSlaveAddress);

                _sensorDevice.ProximityTrigger();
                await Task.Delay(50);

                // 读取传感器数据
                var ProximityValue = _sensorDevice.ReadProximityData();
                // Routed by the address chosen here, the same way the loop routes its readings.
                if (selectedSlaveAddress == 0x60)
                {
                    _sensor0x60PsSubject.OnNext(ProximityValue);
                    _logger.LogTrace("0x60 read: {ProximityValue}", ProximityValue);
                }
                else if (selectedSlaveAddress == 0x51)
                {
                    _sensor0x51PsSubject.OnNext(ProximityValue);
                    _logger.LogTrace("0x51 read: {ProximityValue}", ProximityValue);
                }

                _logger.LogInformation("ProximityDataService started successfully with timer.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start ProximityDataService.");
                await StopAsync();
                throw;
            }

        }

        /// <summary>
        /// Sent to all three subjects, so subscribers to any stream learn that the loop has ended.
        /// </summary>
        private void OnError(Exception error)
        {
            _sensor0x60PsSubject.OnError(error);
            _sensor0x51PsSubject.OnError(error);
            _sensorInterruptSubject.OnError(error);

        }

        public async Task StopAsync()
        {
            try
            {
                _logger.LogInformation("Stopping ProximityDataService...");

                // Cancellation makes WaitForNextTickAsync throw OperationCanceledException, which
                // the loop catches, so awaiting the task normally completes without an exception.
                _cancellationTokenSource?.Cancel();

                if (_backgroundTask != null)
                {
                    try
                    {
                        await _backgroundTask.ConfigureAwait(false);

                        // This 1000 ms wait runs only when the loop task finished without
                        // throwing.
                        await Task.Delay(1000);
                    }
                    catch (OperationCanceledException)
                    {
                        // 预期的取消异常
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error in background task during shutdown.");
                    }
                }
                // Disposed only after the loop has ended, so no tick is still waiting on this
                // timer.
                _timer?.Dispose();
                _cancellationTokenSource?.Dispose();
                // Cleared so a later start builds fresh ones and interval messages stop triggering
                // restarts.
                _timer = null;
                _cancellationTokenSource = null;
                _backgroundTask = null;

                _logger.LogInformation("ProximityDataService stopped.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while stopping ProximityDataService.");
            }
        }

        private async Task RestartTimerWithNewIntervalAsync()
        {
            await _restartLock.WaitAsync();
            try
            {
                _logger.LogInformation($"Restarting timer with new interval: {_readingIntervalMs}ms");

                // 停止当前定时器
                _cancellationTokenSource?.Cancel();

                // 等待后台任务完成
                if (_backgroundTask != null)
                {
                    try
                    {
                        // The old loop must finish before its timer is disposed below, since it
                        // holds that timer.
                        await _backgroundTask.ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // 预期的取消异常
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error in background task during restart.");
                    }
                }

                _timer?.Dispose();

                // 创建新的取消令牌和定时器
                _cancellationTokenSource = new CancellationTokenSource();
                // Reads the interval as of this restart, so after several quick changes the latest
                // value is used.
                _timer = new PeriodicTimer(TimeSpan.FromMilliseconds(_readingIntervalMs));

                // 根据当前选择确定从地址
                byte selectedSlaveAddress = 0x60;

                // Re-reads the address flags, so the new loop follows the current selection.
                if (_is0x60Selected)
                    selectedSlaveAddress = 0x60;
                else if (_is0x51Selected)
                    selectedSlaveAddress = 0x51;

                // 重新启动定时器任务
                _backgroundTask = Task.Run(() =>
                    StartTimerReadSensorAsync(_cancellationTokenSource.Token, selectedSlaveAddress));

                _logger.LogInformation("Timer restarted successfully with new interval.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to restart timer with new interval.");
            }
            finally
            {
                // Released in finally so a failed restart does not block later ones.
                _restartLock.Release();
            }
        }

        /// <summary>
        /// Switches the address and initializes without starting the loop; failures are only
        /// logged, unlike in StartReadProximityAsync.
        /// </summary>
        public async Task ManualInitial()
        {
            try
            {
                // 根据当前选择确定从地址
                byte selectedSlaveAddress = 0x60;

                if (_is0x60Selected)
                    selectedSlaveAddress = 0x60;
                else if (_is0x51Selected)
                    selectedSlaveAddress = 0x51;

                // 切换从地址
                _sensorDevice.SwitchSlaveAddress(selectedSlaveAddress);

                // 初始化传感器
                await _sensorDevice.InitializeAsync();

                _logger.LogInformation("Sensor manual initialization completed.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to manually initialize sensor.");
            }
        }

        /// <summary>
        /// Runs synchronously. When neither address flag is set nothing is read or published.
        /// </summary>
        public void ReadInterrupt()
        {
            try
            {
                // 根据当前选择确定从地址
                    if (_is0x60Selected)
                    {
                    // Both branches make the same device call; the selection only picks the trace
                    // label.
                    var InterruptValue = _sensorDevice.ReadInterruptFlag();
                    _sensorInterruptSubject.OnNext(InterruptValue);
                    _logger.LogTrace("0x60 interrupt flag: {InterruptFlag}", InterruptValue);
                }
                else if (_is0x51Selected)
                    {
                    var InterruptValue = _sensorDevice.ReadInterruptFlag();
                    _sensorInterruptSubject.OnNext(InterruptValue);
                    _logger.LogTrace("0x51 interrupt flag: {InterruptFlag}", InterruptValue);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to read interrupt flag.");
            }
        }

        // 实现IDisposable模式
        public void Dispose()
        {
            StopAsync();
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposes the injected sensor device too, so that device must not be used after the
            // service is disposed.
            if (disposing)
            {
                // 停止后台任务和定时器
                _cancellationTokenSource?.Cancel();
                _timer?.Dispose();
                _cancellationTokenSource?.Dispose();

                _sensorDevice?.Dispose();

                // 完成Subject，让所有订阅者知道不会再收到数据
                _sensor0x60PsSubject?.Dispose();
                _sensor0x51PsSubject?.Dispose();
                _sensorInterruptSubject?.Dispose();
            }
        }
    }
}
