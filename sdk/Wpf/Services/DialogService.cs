/*
 * Builds and shows the plugin's windows, and every public method runs its window work through the
 * dispatcher saved by ViewExtensions.Initialize, so that call must come first and callers on any
 * thread block until the window work ends. Every window starts in CreateWindow, which merges the
 * theme when a ResourceService is registered and binds the background and foreground to the
 * theme's brushes. View-model windows then resolve the view model and its IViewFor view from the
 * same lifetime scope, while message windows get a text and one close button. ShowWait adds a
 * background poll that closes its message window once the condition holds.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Screen = System.Windows.Forms.Screen;

namespace Plugin.Sdk.Wpf.Services
{
    /// <summary>
    /// Opens the plugin's windows on the host application's dispatcher, in the saved theme.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly ILifetimeScope _scope;

        public DialogService(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public void ShowDialog<TViewModel>(params Parameter[] parameters)
            where TViewModel : class
        {
            // Invoke returns only when the modal window is closed, because ShowDialog blocks until
            // then.
            ViewExtensions.Dispatcher.Invoke(() => CreateWindow<TViewModel>(parameters).Window.ShowDialog());
        }

        public TViewModel Show<TViewModel>(ProcessAttachingType attachingType, Screen screen, params Parameter[] parameters)
            where TViewModel : class
        {
            return ViewExtensions.Dispatcher.Invoke(() =>
            {
                var (window, viewModel) = CreateWindow<TViewModel>(parameters);
                // Replaces CreateWindow's centred, auto-sized, topmost defaults: the window fills
                // the chosen screen with no frame and stays topmost only for OnTop.
                window.SizeToContent = SizeToContent.Manual;
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.WindowStyle = WindowStyle.None;
                window.Topmost = attachingType == ProcessAttachingType.OnTop;
                // Screen bounds are physical pixels and WPF places windows in device-independent
                // units, so each value is divided by the DPI scale; at 150% a 1920-pixel-wide
                // screen gives a width of 1280.
                var dpi = VisualTreeHelper.GetDpi(window);
                window.Left = screen.Bounds.Left / dpi.DpiScaleX;
                window.Top = screen.Bounds.Top / dpi.DpiScaleY;
                window.Width = screen.Bounds.Width / dpi.DpiScaleX;
                window.Height = screen.Bounds.Height / dpi.DpiScaleY;
                window.Show();
                return viewModel;
            });
        }

        public void ShowNotification(string title, string message, string button)
        {
            ViewExtensions.Dispatcher.Invoke(() => CreateMessageWindow(title, message, button).ShowDialog());
        }

        public void ShowWait(string title, string message, string cancelButton, Func<bool> isDone, Action onCancel, Action onDone)
        {
            // The dispatcher call returns only after the window has closed, giving true only when
            // the poll closed it.
            var done = ViewExtensions.Dispatcher.Invoke(() =>
            {
                var result = false;
                var closed = false;
                var window = CreateMessageWindow(title, message, cancelButton);
                // The poll stops once this flag is set, whether the button, Escape or the poll
                // itself closed the window.
                window.Closed += (sender, args) => closed = true;

                // isDone runs on a pool thread, once a second, until it holds or the window
                // closes, so it must not touch WPF objects.
                Task.Run(() =>
                {
                    while (!closed)
                    {
                        if (isDone())
                        {
                            window.Dispatcher.Invoke(() =>
                            {
                                // Checked again on the dispatcher: if the user closed the window
                                // after the poll saw isDone, closed is already true, result stays
                                // false and onCancel runs.
                                result = !closed;
                                window.Close();
                            });
                            return;
                        }

                        // One poll a second, so onDone can start up to about a second after the
                        // work is done.
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                    }
                });

                window.ShowDialog();
                return result;
            });

            // Both callbacks run on the calling thread after the window is gone, not on the
            // dispatcher.
            if (done)
            {
                onDone();
            }
            else
            {
                onCancel();
            }
        }

        private (Window Window, TViewModel ViewModel) CreateWindow<TViewModel>(Parameter[] parameters)
            where TViewModel : class
        {
            var window = CreateWindow(string.Empty);
            // The IScreen bound to this window goes after the caller's parameters; as a typed
            // parameter it is used in place of any registered IScreen.
            var screen = new TypedParameter(typeof(IScreen), new AppRouterScreen(window));
            var viewModel = _scope.Resolve<TViewModel>(parameters.Append(screen));
            // The view is resolved separately by IViewFor<TViewModel>; either Resolve call throws
            // when nothing is registered for its type.
            var view = _scope.Resolve<IViewFor<TViewModel>>();
            view.ViewModel = viewModel;
            window.Content = view;
            return (window, viewModel);
        }

        private Window CreateMessageWindow(string title, string message, string button)
        {
            var window = CreateWindow(title);
            // IsCancel lets Escape press this button as well.
            var closeButton = new Button { Content = button, IsCancel = true, MinWidth = 120, Margin = new Thickness(0, 20, 0, 0) };
            closeButton.Click += (sender, args) => window.Close();

            // With text wrapping, MaxWidth keeps long messages to lines of at most 480 units,
            // since the window sizes itself to its content.
            var panel = new StackPanel { Margin = new Thickness(20), MaxWidth = 480 };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(closeButton);
            window.Content = panel;
            return window;
        }

        private Window CreateWindow(string title)
        {
            var window = new Window
            {
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };

            // The theme is merged only when a ResourceService is registered, and its Load must
            // have run so the theme URIs are set.
            _scope.ResolveOptional<ResourceService>()?.SetTheme(window.Resources);
            // These are dynamic resource references, so the brushes are looked up in the merged
            // theme rather than fixed at this call.
            window.SetResourceReference(Control.BackgroundProperty, "BackgroundBrush");
            window.SetResourceReference(Control.ForegroundProperty, "ForegroundBrush");
            return window;
        }
    }
}
