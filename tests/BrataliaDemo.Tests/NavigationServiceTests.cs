/*
 * Checks that sub-navigation shows a view model resolved from the provider, raises its event only
 * on a change, and leaves the main view model null.
 */
using Bratalia.Demo.Core.Navigation;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BrataliaDemo.Tests;

public class NavigationServiceTests
{
    private class SubA { }
    private class SubB { }

    [Fact]
    public void NavigateSubTo_shows_the_registered_instance_once_and_ignores_unregistered_types()
    {
        // The singleton registration makes both SubA navigations resolve the same instance.
        var provider = new ServiceCollection().AddSingleton<SubA>().BuildServiceProvider();
        var navigation = new NavigationService(provider);
        var raised = new List<object>();
        navigation.SubViewModelChanged += (_, e) => raised.Add(e.ViewModel);

        navigation.NavigateSubTo<SubA>();
        navigation.NavigateSubTo<SubA>();
        // SubB is unregistered, so the asserts expect no change and no event.
        navigation.NavigateSubTo<SubB>();

        Assert.Same(provider.GetService<SubA>(), navigation.CurrentSubViewModel);
        Assert.Single(raised);
        Assert.Null(navigation.CurrentViewModel);
    }
}
