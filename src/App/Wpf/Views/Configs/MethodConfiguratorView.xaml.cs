/*
 * Displays the Method settings form and wires it to MethodConfiguratorViewModel. While the control
 * is active, four text inputs are two-way bound to Server, MtdRef, Key and Sector, and the
 * continue and close buttons are bound to the save and close commands. The control's Visibility
 * follows whether a save is running. When the control loads, the inputs receive the view model's
 * ViewManager and the stored configuration is loaded into the bound properties.
 */
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Converters;
using ReactiveUI;
using Splat;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.App.Wpf.Views.Configs {
    public partial class MethodConfiguratorView : UserControl, IViewFor<MethodConfiguratorViewModel> {
        public MethodConfiguratorView() {
            InitializeComponent();
            this.WhenActivated(disposable => {
                // Bindings are created on activation and released through the disposable when the
                // control deactivates.
                this.Bind(ViewModel, x => x.Server, x => x.ServerInput.Text)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, x => x.MtdRef, x => x.MtdRefInput.Text)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Key, x => x.KeyInput.Text)
                    .DisposeWith(disposable);
                // Sector is an int bound to a text box, so this binding relies on ReactiveUI's
                // binding converters to turn the text into a number and back.
                this.Bind(ViewModel, x => x.Sector, x => x.SectorInput.Text)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.SaveConfigCommand, x => x.ContinueButton)
                    .DisposeWith(disposable);
                // TrueToHiddenConverter turns IsExecuting into a Visibility value for the whole
                // control while a save is in progress.
                this.WhenAnyObservable(x => x.ViewModel.SaveConfigCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton)
                    .DisposeWith(disposable);
            });

            // The theme is applied only when a ResourceService is registered in the Splat locator;
            // otherwise the control keeps its own resources.
            var resourceService = Splat.Locator.Current?.GetService<Sdk.Wpf.Services.ResourceService>();
            resourceService?.SetTheme(Resources);
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(MethodConfiguratorViewModel),
            typeof(MethodConfiguratorView)
        );

        /// <summary>
        /// Backed by ViewModelProperty, so the view model can be set through WPF binding as well as
        /// from code.
        /// </summary>
        public MethodConfiguratorViewModel ViewModel {
            get => (MethodConfiguratorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel {
            get => ViewModel;
            set => ViewModel = (MethodConfiguratorViewModel)value;
        }

        /// <summary>
        /// ViewModel must already be set when this runs, since every line dereferences it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            ServerInput.ViewManager = ViewModel.ViewManager;
            MtdRefInput.ViewManager = ViewModel.ViewManager;
            KeyInput.ViewManager = ViewModel.ViewManager;
            SectorInput.ViewManager = ViewModel.ViewManager;

            // The load is started without being awaited and cannot be cancelled; its failures are
            // also reported through LoadConfigCommand.ThrownExceptions, which the view model logs.
            ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);
        }
    }
}
