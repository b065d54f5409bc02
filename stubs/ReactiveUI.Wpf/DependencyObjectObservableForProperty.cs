// Stand-in for ReactiveUI.WPF's dependency-property change notification (the package is not served by the
// NuGet registry reachable here): without it, WhenAnyValue and two-way Bind never see a control's
// dependency property (TextBox.Text, RadioButton.IsChecked, ...) change.
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using Expression = System.Linq.Expressions.Expression;

namespace ReactiveUI.Wpf
{
    /// <summary>Watches a DependencyObject's dependency property through DependencyPropertyDescriptor.</summary>
    public class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
        {
            if (beforeChanged || !typeof(DependencyObject).IsAssignableFrom(type))
            {
                return 0;
            }

            return FindDependencyProperty(type, propertyName) != null ? 4 : 0;
        }

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(
            object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var type = sender.GetType();
            var property = FindDependencyProperty(type, propertyName);
            var descriptor = property == null ? null : DependencyPropertyDescriptor.FromProperty(property, type);
            if (descriptor == null)
            {
                throw new ArgumentException($"{type.FullName}.{propertyName} is not a dependency property.", nameof(propertyName));
            }

            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler handler = (s, e) => observer.OnNext(new ObservedChange<object, object>(sender, expression, null));
                descriptor.AddValueChanged(sender, handler);
                return Disposable.Create(() => descriptor.RemoveValueChanged(sender, handler));
            });
        }

        // WPF convention: the property Foo is backed by a public static field FooProperty (possibly on a base class).
        private static DependencyProperty FindDependencyProperty(Type type, string propertyName)
        {
            var field = type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field?.GetValue(null) as DependencyProperty;
        }
    }
}
