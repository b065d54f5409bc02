using System;
using System.Windows.Forms;
using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;

namespace Plugin.Sdk.Wpf.Interfaces
{
    /// <summary>
    /// The plugin's windows; callable from any thread.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// A modal window with the view model's view; the view model gets the window as its IScreen.
        /// </summary>
        void ShowDialog<TViewModel>(params Parameter[] parameters)
            where TViewModel : class;

        /// <summary>
        /// A window on the given monitor, left open; returns its view model.
        /// </summary>
        TViewModel Show<TViewModel>(ProcessAttachingType attachingType, Screen screen, params Parameter[] parameters)
            where TViewModel : class;

        void ShowNotification(string title, string message, string button);

        /// <summary>
        /// A modal window that polls isDone: calls onDone when it is, onCancel when the window is closed first; returns after.
        /// </summary>
        void ShowWait(string title, string message, string cancelButton, Func<bool> isDone, Action onCancel, Action onDone);
    }
}

namespace Plugin.Sdk.Wpf.Enums
{
    public enum ProcessAttachingType
    {
        OnTop
    }
}

namespace Plugin.Sdk.Wpf.Helpers
{
    using System.Linq;

    public static class ScreenHelper
    {
        public static Screen GetScreen(Func<Screen, bool> predicate)
        {
            return Screen.AllScreens.FirstOrDefault(predicate);
        }
    }
}

namespace Plugin.Sdk.Wpf.ViewModels
{
    using System.Windows;
    using ReactiveUI;

    public class AppRouterScreen : IScreen
    {
        public AppRouterScreen(Window view)
        {
            View = view;
        }

        public Window View { get; }

        public RoutingState Router { get; } = new RoutingState();
    }
}

namespace Plugin.Sdk.Wpf.Converters
{
    using System.Windows;
    using ReactiveUI;

    public class TrueToHiddenConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            return fromType == typeof(bool) && toType == typeof(Visibility) ? 100 : 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            result = from is true ? Visibility.Hidden : Visibility.Visible;
            return true;
        }
    }
}
