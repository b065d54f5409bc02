// Stand-in for ReactiveUI.WPF's view activation (the package is not served by the NuGet registry reachable here):
// a FrameworkElement view is active between its Loaded and Unloaded events, so this.WhenActivated works.
using System;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI.Wpf
{
    /// <summary>Activates FrameworkElement views on Loaded and deactivates them on Unloaded.</summary>
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) =>
            typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (!(view is FrameworkElement element))
            {
                return Observable.Empty<bool>();
            }

            var loaded = Observable.FromEvent<RoutedEventHandler, bool>(
                raise => (sender, e) => raise(true),
                h => element.Loaded += h,
                h => element.Loaded -= h);
            var unloaded = Observable.FromEvent<RoutedEventHandler, bool>(
                raise => (sender, e) => raise(false),
                h => element.Unloaded += h,
                h => element.Unloaded -= h);

            // A view that is already loaded when activation is first watched counts as active at once.
            return Observable.Defer(() => loaded.Merge(unloaded).StartWith(element.IsLoaded))
                .DistinctUntilChanged();
        }
    }
}
