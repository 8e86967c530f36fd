/*
 * Switches the proximity tab's sub-view and tracks which one is current. A fixed table maps each
 * sub-view enum value to a view model type. Navigation calls the navigation service's generic
 * NavigateSubTo through reflection with that type. Each change of CurrentSubView raises change
 * notifications for all eight Is*Selected flags, which bindings use to highlight the active item.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using VCNL36829UM.Proximity.Basic;
using VCNL36829UM.Proximity.Cancellation;
using VCNL36829UM.Proximity.Detector;
using VCNL36829UM.Proximity.Emitter;
using VCNL36829UM.Proximity.Interrupt;
using VCNL36829UM.Proximity.MeasurementRate;
using VCNL36829UM.Proximity.SlaveAddress;
using VCNL36829UM.Proximity.Sunlight;
using Bratalia.Demo.Core.Navigation;
using Bratalia.Demo.Core.Products.Base;

namespace VCNL36829UM.Proximity.TabControl
{
    public partial class ProximityTab_ViewModel : ObservableObject
    {
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Only enum values in this table can be navigated to, and any other value is ignored.
        /// </summary>
        private readonly Dictionary<ProxSubView, Type> _subViewTypes;

        [ObservableProperty]
        private ProxSubView currentSubView;

        public ProximityTab_ViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            _subViewTypes = new Dictionary<ProxSubView, Type>
            {
                { ProxSubView.SlaveAddress, typeof(SlaveAddress_ViewModel) },
                { ProxSubView.Basic, typeof(Basic_ViewModel) },
                { ProxSubView.Detector, typeof(Detector_ViewModel) },
                { ProxSubView.Emitter, typeof(Emitter_ViewModel) },
                { ProxSubView.MeasurementRate, typeof(MeasurementRate_ViewModel) },
                { ProxSubView.Interrupt, typeof(Interrupt_ViewModel) },
                { ProxSubView.Sunlight, typeof(Sunlight_ViewModel) },
                { ProxSubView.Cancellation, typeof(Cancellation_ViewModel) },
            };

            // Setting the property first and then navigating to the same value changes nothing the
            // second time. The generated setter skips equal values, so no extra notifications
            // fire.
            CurrentSubView = ProxSubView.SlaveAddress;
            NavigateToSubView(ProxSubView.SlaveAddress);
        }

        [RelayCommand]
        private void NavigateToSubView(object parameter)
        {
            // The parameter must be a string holding an enum member name, such as "Sunlight".
            // Other objects and unknown names are silently ignored.
            if (parameter is string viewName && Enum.TryParse<ProxSubView>(viewName, out var subView))
            {
                NavigateToSubView(subView);
            }
        }

        private void NavigateToSubView(ProxSubView subView)
        {
            if (_subViewTypes.TryGetValue(subView, out var viewModelType))
            {
                CurrentSubView = subView;

                // The type is only known at run time, so the parameterless generic method is found
                // by name and closed over it before it is invoked. For example, Sunlight gives
                // NavigateSubTo<Sunlight_ViewModel>().
                var method = typeof(INavigationService).GetMethod("NavigateSubTo", Type.EmptyTypes);
                var genericMethod = method.MakeGenericMethod(viewModelType);
                genericMethod.Invoke(_navigationService, null);
            }
        }

        /// <summary>
        /// The Is*Selected properties are computed from CurrentSubView and have no setters of their
        /// own, so each one must be raised here explicitly.
        /// </summary>
        partial void OnCurrentSubViewChanged(ProxSubView value)
        {
            OnPropertyChanged(nameof(IsSlaveAddressSelected));
            OnPropertyChanged(nameof(IsBasicSelected));
            OnPropertyChanged(nameof(IsDetectorSelected));
            OnPropertyChanged(nameof(IsEmitterSelected));
            OnPropertyChanged(nameof(IsMeasurementSelected));
            OnPropertyChanged(nameof(IsInterruptSelected));
            OnPropertyChanged(nameof(IsSunlightSelected));
            OnPropertyChanged(nameof(IsCancellationSelected));
        }

        /// <summary>
        /// At most one of these flags is true at a time, since each compares the single current
        /// value with a different enum member.
        /// </summary>
        public bool IsSlaveAddressSelected => CurrentSubView == ProxSubView.SlaveAddress;
        public bool IsBasicSelected => CurrentSubView == ProxSubView.Basic;
        public bool IsDetectorSelected => CurrentSubView == ProxSubView.Detector;
        public bool IsEmitterSelected => CurrentSubView == ProxSubView.Emitter;
        public bool IsMeasurementSelected => CurrentSubView == ProxSubView.MeasurementRate;
        public bool IsInterruptSelected => CurrentSubView == ProxSubView.Interrupt;
        public bool IsSunlightSelected => CurrentSubView == ProxSubView.Sunlight;
        public bool IsCancellationSelected => CurrentSubView == ProxSubView.Cancellation;
    }
}
