/*
 * Runs the main demo window. The constructor resolves one main view, eight proximity sub views and
 * those eight sub view models from the service provider into type-keyed caches. After that,
 * navigation events from the navigation service swap the matching cached view into
 * CurrentViewModel or CurrentSubViewModel, with the view model as its DataContext. Theme changes
 * are mirrored into the icon and title bar brushes. The device status text starts from a one-time
 * FT260Manager check and is then updated from DeviceConnectionChanged messages, which the
 * messenger delivers once IsActive is true. Dispose unsubscribes both event sources and disposes
 * the two chart view models.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using MaterialDesignThemes.Wpf;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VCNL36829UM.Proximity.Basic;
using VCNL36829UM.Proximity.Cancellation;
using VCNL36829UM.Proximity.Detector;
using VCNL36829UM.Proximity.Emitter;
using VCNL36829UM.Proximity.Interrupt;
using VCNL36829UM.Proximity.MeasurementRate;
using VCNL36829UM.Proximity.SlaveAddress;
using VCNL36829UM.Proximity.Sunlight;
using VCNL36829UM.Proximity.TabControl;
using VCNL36829UM.Shell.DashBoard;
using Bratalia.Demo.Core.Messages;
using Bratalia.Demo.Core.Navigation;
using Bratalia.Demo.Core.Usb.FT260;
using Bratalia.Demo.UI;
using Bratalia.Demo.UI.Charting;

namespace VCNL36829UM.Shell.Window
{
    /// <summary>
    /// DemoWindow_ViewModel
    /// </summary>
    public partial class DemoWindow_ViewModel : ObservableRecipient
        , IRecipient<DeviceConnectionChanged>,
        IDisposable
    {
        #region private readonly
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Two separate ChartViewModel instances are injected; only the first is exposed as a
        /// property, and Dispose disposes both.
        /// </summary>
        private readonly ChartViewModel _chartViewModel;
        private readonly ChartViewModel _unifiedChartViewModel;
        private readonly DashBoard_ViewModel _dashBoardViewModel;
        #endregion

        #region private Dictionary
        /// <summary>
        /// Maps a view model type to the single view instance preloaded for it; a navigation to a
        /// type with no entry leaves the current view unchanged.
        /// </summary>
        private readonly Dictionary<Type, UserControl> _mainViewCache = new();
        /// <summary>
        /// Sub-view counterpart of _mainViewCache, read by OnSubViewModelChanged with the same
        /// exact-type lookup.
        /// </summary>
        private readonly Dictionary<Type, UserControl> _subViewCache = new();
        /// <summary>
        /// Filled once by PreloadAllViewModels with the instances the service provider returns,
        /// keyed by their own type.
        /// </summary>
        private readonly Dictionary<Type, object> _subViewModelCache = new();
        #endregion

        /// <summary>
        /// Set only at the very end of a successful Dispose(true); ApplyUIUpdate reads it to ignore
        /// status messages after disposal.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Despite its name, the generated CurrentViewModel property holds a view (a UserControl),
        /// not a view model.
        /// </summary>
        [ObservableProperty]
        private UserControl? currentViewModel;

        [ObservableProperty]
        private UserControl? currentSubViewModel;

        #region SelectButtons
        /// <summary>
        /// Starts true because the constructor's first navigation goes to the proximity tab.
        /// </summary>
        [ObservableProperty]
        private bool _isProxSelected = true;

        [ObservableProperty]
        private bool _isALSSelected;

        [ObservableProperty]
        private bool _isRGBSelected;
        #endregion

        public DemoWindow_ViewModel(
            INavigationService navigationService,
            ChartViewModel chartViewModel,
            ChartViewModel unifiedChartViewModel,
            DashBoard_ViewModel dashBoardViewModel,
            IServiceProvider serviceProvider) // IServiceProvider를 주입받아 모든 뷰를 미리 초기화해야함.
        {
            _navigationService = navigationService;
            _chartViewModel = chartViewModel;
            _unifiedChartViewModel = unifiedChartViewModel;
            _dashBoardViewModel = dashBoardViewModel;

            // The caches must be filled before the handlers below see the first navigation, or
            // that lookup would miss and no view would be shown.
            PreloadAllViews(serviceProvider); // 모든 View & ViewModel을 초기화
            PreloadAllViewModels(serviceProvider);

            _navigationService.ViewModelChanged += OnViewModelChanged;
            _navigationService.SubViewModelChanged += OnSubViewModelChanged;


            // Runs after the handlers are attached, so this initial navigation already sets
            // CurrentViewModel through OnViewModelChanged.
            _navigationService.NavigateTo<ProximityTab_ViewModel>(); // 초기 화면 설정 (ProximityTab_View)

            ThemeService.ThemeChanged += OnThemeChanged; // Theme 변경 이벤트 구독

            // Activating registers this instance for DeviceConnectionChanged messages; CheckFT260
            // then covers a device that was already connected before any message could arrive.
            IsActive = true;
            CheckFT260();
        }


        public ChartViewModel ChartViewModel => _chartViewModel;
        public DashBoard_ViewModel DashBoardViewModel => _dashBoardViewModel;


        /// <summary>
        /// Computed, not generated, so OnThemeChanged raises its change notification by hand.
        /// </summary>
        public PackIconKind ThemeIcon => IsDarkMode ? PackIconKind.WeatherNight : PackIconKind.WeatherSunny;


        #region NavVar
        [RelayCommand]
        private void NavigateToProx()
        {
            _navigationService.NavigateTo<ProximityTab_ViewModel>();
            // Sets the button flags after navigating; the flags are visual state only and do not
            // affect navigation.
            UpdateSelection(true, false, false);
        }

        [RelayCommand]
        private void NavigateToALS()
        {
        }

        [RelayCommand]
        private void NavigateToRGB()
        {
        }

        /// <summary>
        /// Looks the view up by the runtime type of e.ViewModel, so only the exact registered type
        /// matches. The cached instance is reused on every navigation, and its DataContext is
        /// assigned before it becomes current.
        /// </summary>
        private void OnViewModelChanged(object? sender, ViewModelChangedEventArgs e)
        {
            if (e.ViewModel != null)
            {
                var viewModelType = e.ViewModel.GetType();
                if (_mainViewCache.TryGetValue(viewModelType, out var view))
                {
                    view.DataContext = e.ViewModel;
                    CurrentViewModel = view;
                }
            }
        }

        /// <summary>
        /// Same lookup as OnViewModelChanged but against _subViewCache, and it sets
        /// CurrentSubViewModel.
        /// </summary>
        private void OnSubViewModelChanged(object? sender, ViewModelChangedEventArgs e)
        {
            if (e.ViewModel != null)
            {
                var viewModelType = e.ViewModel.GetType();
                if (_subViewCache.TryGetValue(viewModelType, out var view))
                {
                    view.DataContext = e.ViewModel;
                    CurrentSubViewModel = view;
                }
            }
        }

        /// <summary>
        /// 버튼 클릭 시 토글 상태 업데이트
        /// </summary>
        /// <param name="prox"></param>
        /// <param name="als"></param>
        /// <param name="rgb"></param>
        private void UpdateSelection(bool prox, bool als, bool rgb)
        {
            // Writes all three flags, so a call such as (true, false, false) also clears any
            // previously lit button.
            IsProxSelected = prox;
            IsALSSelected = als;
            IsRGBSelected = rgb;
        }

        #endregion





        /// <summary>
        /// MainView 모든 화면 초기화
        /// </summary>
        /// <param name="serviceProvider"></param>
        private void PreloadAllViews(IServiceProvider serviceProvider)
        {
            // Proximity 관련 View 사전 로드
            // The ProximityTab view is the only main view; the others go into the sub view cache
            // keyed by their view model type.
            _mainViewCache[typeof(ProximityTab_ViewModel)] = serviceProvider.GetRequiredService<ProximityTab_View>();

            // GetRequiredService throws when a type is not registered, so any missing view
            // registration makes the whole constructor fail.
            _subViewCache[typeof(SlaveAddress_ViewModel)] = serviceProvider.GetRequiredService<SlaveAddress_View>();

            _subViewCache[typeof(Basic_ViewModel)] = serviceProvider.GetRequiredService<Basic_View>();

            _subViewCache[typeof(Detector_ViewModel)] = serviceProvider.GetRequiredService<Detector_View>();

            _subViewCache[typeof(Emitter_ViewModel)] = serviceProvider.GetRequiredService<Emitter_View>();

            _subViewCache[typeof(MeasurementRate_ViewModel)] = serviceProvider.GetRequiredService<MeasurementRate_View>();


            _subViewCache[typeof(Interrupt_ViewModel)] = serviceProvider.GetRequiredService<Interrupt_View>();

            _subViewCache[typeof(Sunlight_ViewModel)] = serviceProvider.GetRequiredService<Sunlight_View>();

            _subViewCache[typeof(Cancellation_ViewModel)] = serviceProvider.GetRequiredService<Cancellation_View>();

        }

        /// <summary>
        /// Uses the same eight keys as the sub view cache, so each sub view type has a resolved
        /// view model entry alongside it.
        /// </summary>
        private void PreloadAllViewModels(IServiceProvider serviceProvider)
        {
            _subViewModelCache[typeof(SlaveAddress_ViewModel)] = serviceProvider.GetRequiredService<SlaveAddress_ViewModel>();

            _subViewModelCache[typeof(Basic_ViewModel)] = serviceProvider.GetRequiredService<Basic_ViewModel>();

            _subViewModelCache[typeof(Detector_ViewModel)] = serviceProvider.GetRequiredService<Detector_ViewModel>();

            _subViewModelCache[typeof(Emitter_ViewModel)] = serviceProvider.GetRequiredService<Emitter_ViewModel>();

            _subViewModelCache[typeof(MeasurementRate_ViewModel)] = serviceProvider.GetRequiredService<MeasurementRate_ViewModel>();

            _subViewModelCache[typeof(Interrupt_ViewModel)] = serviceProvider.GetRequiredService<Interrupt_ViewModel>();

            _subViewModelCache[typeof(Sunlight_ViewModel)] = serviceProvider.GetRequiredService<Sunlight_ViewModel>();

            _subViewModelCache[typeof(Cancellation_ViewModel)] = serviceProvider.GetRequiredService<Cancellation_ViewModel>();



        }


        #region theme
        [ObservableProperty]
        private bool _isDarkMode;

        [RelayCommand]
        private void ToggleTheme()
        {
            // Only asks ThemeService to switch; IsDarkMode and the brushes change when
            // ThemeChanged comes back into OnThemeChanged.
            ThemeService.ToggleTheme();
        }

        /// <summary>
        /// 테마 변경 시 호출됨
        /// </summary>
        /// <param name="isDarkMode"></param>
        private void OnThemeChanged(object? sender, bool isDarkMode)
        {
            // For example, isDarkMode true gives the WeatherNight icon, a dark grey 0x2F2F2F title
            // bar and white text; false gives a white bar, black text and WeatherSunny.
            IsDarkMode = isDarkMode;
            OnPropertyChanged(nameof(ThemeIcon));

            if (isDarkMode)
            {
                TitleBarBackground = new SolidColorBrush(Color.FromRgb(0x2F, 0x2F, 0x2F));
                TitleBarForeground = new SolidColorBrush(Colors.White);
            }
            else
            {
                TitleBarBackground = new SolidColorBrush(Colors.White);
                TitleBarForeground = new SolidColorBrush(Colors.Black);
            }
        }



        #endregion

        #region Status

        /// <summary>
        /// These defaults are the disconnected state shown until CheckFT260 or a connection message
        /// changes them.
        /// </summary>
        [ObservableProperty]
        private SolidColorBrush _systemStatusColor = new(Colors.Red);


        [ObservableProperty]
        private string _systemStatusText = "Warning : Device disconnect";

        [ObservableProperty]
        private SolidColorBrush _titleBarBackground = new(Colors.White);

        [ObservableProperty]
        private SolidColorBrush _titleBarForeground = new(Colors.Black);


        ////초기 화면이라 TopStatus 를 강제로 업데이트 하기 위해
        private void CheckFT260()
        {
            // Only the connected case is handled, since the field defaults already show the
            // disconnected state.
            if (FT260Manager.IsFT260Detected == true)
            {
                // Uses the same connected colour string as ApplyUIUpdate, so both paths look
                // identical.
                this.SystemStatusColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF13E63E"));
                this.SystemStatusText = "Info : Device Connected";
            }
        }



        /// <summary>
        /// Called by the messenger because of IsActive; the work is passed to ApplyUIUpdate so the
        /// brushes are set through the UI dispatcher.
        /// </summary>
        public void Receive(DeviceConnectionChanged message)
        {
            ApplyUIUpdate(message);
        }

        private void ApplyUIUpdate(DeviceConnectionChanged message)
        {
            // The flag is checked here and again inside the action, because a queued update can
            // run after Dispose has completed.
            if (_disposed == true) return;

            UpdateUI(() =>
            {
                if (_disposed == false)
                {
                    if (message.IsConnected == true)
                    {
                        this.SystemStatusColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF13E63E"));
                        this.SystemStatusText = "Info : Device Connected";
                    }
                    else
                    {
                        this.SystemStatusColor = new SolidColorBrush(Colors.Red);
                        this.SystemStatusText = "Warning : Device disconnect";
                    }
                }
            });
        }

        /// <summary>
        /// With no Application (its dispatcher is null) or when already on the UI thread, the
        /// action runs at once. Otherwise BeginInvoke queues it and returns without waiting, so the
        /// status changes a little later.
        /// </summary>
        private void UpdateUI(Action updateAction)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                updateAction();
                return;
            }

            if (dispatcher.CheckAccess())
            {
                updateAction();
            }
            else
            {
                dispatcher.BeginInvoke(updateAction);
            }
        }
        #endregion

        #region IDisposable impl
        /// <summary>
        /// IDisposable 구현
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Dispose(false) does nothing, and a second Dispose(true) is skipped once _disposed is
            // true.
            if (!_disposed && disposing)
            {
                // Any exception is swallowed; because _disposed is set last, a throw leaves it
                // false, and a later Dispose call repeats every step from the start.
                try
                {
                    // 활성 상태 비활성화
                    IsActive = false;

                    // 이벤트 구독 해제
                    if (_navigationService != null)
                    {
                        // Removes the same handler instances the constructor added, so the
                        // navigation service stops calling back into this object.
                        _navigationService.ViewModelChanged -= OnViewModelChanged;
                        _navigationService.SubViewModelChanged -= OnSubViewModelChanged;
                    }

                    ThemeService.ThemeChanged -= OnThemeChanged;

                    // 관리되는 리소스 해제
                    _chartViewModel?.Dispose();
                    _unifiedChartViewModel?.Dispose();

                    _disposed = true;
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
    }
}
