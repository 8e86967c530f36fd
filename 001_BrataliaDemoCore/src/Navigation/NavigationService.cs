/*
 * Keeps two independent navigation slots, a main view model and a sub view model, and raises that
 * slot's event when it receives a different object. The generic overloads resolve the view model
 * from the DI container and pass it to the object overloads. Those overloads ignore null, so a
 * type that cannot be resolved leaves the current view model unchanged. Dispose drops all event
 * subscribers and both references.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Bratalia.Demo.Core.Navigation
{
    public interface INavigationService
    {
        // navigation 1
        object CurrentViewModel { get; }
        event EventHandler<ViewModelChangedEventArgs> ViewModelChanged;
        void NavigateTo<T>() where T : class;
        void NavigateTo(object viewModel);

        // navigation 2
        object CurrentSubViewModel { get; }
        event EventHandler<ViewModelChangedEventArgs> SubViewModelChanged;
        void NavigateSubTo<T>() where T : class;
        void NavigateSubTo(object viewModel);

    }

    public class ViewModelChangedEventArgs : EventArgs
    {
        public object ViewModel { get; }

        public ViewModelChangedEventArgs(object viewModel)
        {
            ViewModel = viewModel;
        }
    }

    public class NavigationService : INavigationService, IDisposable
    {
        private readonly IServiceProvider _serviceProvider;
        private object _currentViewModel;
        private object _currentSubViewModel;
        private bool _disposed;

        public NavigationService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public object CurrentViewModel 
        { 
            get => _currentViewModel;
            private set
            {
                // The comparison is by reference for object, so navigating again to the same
                // instance (for example a singleton) raises no event.
                if (_currentViewModel != value)
                {
                    _currentViewModel = value;
                    // safe NULL event subscription 
                    ViewModelChanged?.Invoke(this, new ViewModelChangedEventArgs(value));
                }
            }
        }

        public object CurrentSubViewModel 
        { 
            get => _currentSubViewModel;
            private set
            {
                // Same rule as the main slot: only a different instance updates the sub slot and
                // notifies its subscribers.
                if (_currentSubViewModel != value)
                {
                    _currentSubViewModel = value;
                    // safe NULL event subscription 
                    SubViewModelChanged?.Invoke(this, new ViewModelChangedEventArgs(value));
                }
            }
        }

        public event EventHandler<ViewModelChangedEventArgs> ViewModelChanged;
        public event EventHandler<ViewModelChangedEventArgs> SubViewModelChanged;

        public void NavigateTo<T>() where T : class
        {
            // GetService returns null when T is not registered; whether a fresh instance or a
            // shared one comes back depends on the registration lifetime.
            var viewmodel = _serviceProvider.GetService<T>();
            NavigateTo(viewmodel);
        }

        public void NavigateTo(object viewModel)
        {
            // Null is ignored instead of stored, so subscribers never receive a null view model.
            if (viewModel != null)
            {
                CurrentViewModel = viewModel;
            }
        }

        public void NavigateSubTo<T>() where T : class
        {
            var viewmodel = _serviceProvider.GetService<T>();
            NavigateSubTo(viewmodel);
        }

        public void NavigateSubTo(object viewModel)
        {
            if (viewModel != null)
            {
                CurrentSubViewModel = viewModel;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The _disposed flag makes a second Dispose call do nothing.
            if (!_disposed && disposing)
            {
                // unsubscribe event subscription,eliminating wild reference 
                ViewModelChanged = null;
                SubViewModelChanged = null;
                
                _currentViewModel = null;
                _currentSubViewModel = null;
                
                _disposed = true;
            }
        }
    }
}
