// Stand-in for ReactiveUI.WPF's Registrations (the package is not served by the NuGet registry reachable here).
// ReactiveUI's InitializeReactiveUI finds this class by name ("ReactiveUI.Wpf.Registrations, ReactiveUI.Wpf,
// Version=<ReactiveUI's version>") and registers what it adds. It leaves RxApp.MainThreadScheduler alone.
using System;

namespace ReactiveUI.Wpf
{
    /// <summary>Registers the WPF view activation and dependency-property change notification.</summary>
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
        }
    }
}
