/*
 * Loads and saves the interface settings, which hold only the dark-mode flag, using the same
 * load-edit-save pattern as the Method configurator. LoadConfig reads the stored UiConfig on the
 * main-thread scheduler and copies it into DarkMode. SaveConfig writes a new UiConfig built from
 * DarkMode and then closes the host window, with no validation or permission check.
 */
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using Serilog;
using ILogger = Serilog.ILogger;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows;
using ReactiveUI.SourceGenerators;
using Splat;
using Resto.Front.Api.UI;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Wpf.ViewModels.Configs {
    public partial class UiConfiguratorViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger {
        public string UrlPathSegment => "UiConfiguratorView";

        public IScreen HostScreen { get; }

        public IViewManager ViewManager { get; }

        /// <summary>
        /// Keeps the subscriptions that log command exceptions, so a failed load or save is written
        /// to the log rather than rethrown by ReactiveUI's default handler.
        /// </summary>
        private readonly CompositeDisposable _disposables;

        private readonly ILogger _logger;
        private readonly BaseConfigurationService<UiConfig> _configurationService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Set only by LoadConfig; SaveConfig ignores it and writes a fresh object.
        /// </summary>
        private UiConfig _config;

        [Reactive]
        public partial bool DarkMode { get; set; }

        /// <summary>
        /// Requires HostScreen to be an AppRouterScreen; the cast throws otherwise.
        /// </summary>
        public Dispatcher Dispatcher => ((AppRouterScreen)HostScreen).View.Dispatcher;

        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }

        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }

        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(((AppRouterScreen)HostScreen).View.Close);

        public UiConfiguratorViewModel(ILogger logger, BaseConfigurationService<UiConfig> configurationService, IDialogService dialogService, IScreen screen, IViewManager viewManager) {
            HostScreen = screen;
            _configurationService = configurationService;
            _dialogService = dialogService;
            ViewManager = viewManager;
            _logger = logger;

            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            // Created without a can-execute observable, so saving is not gated by any condition on
            // the settings.
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig);

            _disposables = new CompositeDisposable {
                LoadConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                SaveConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
            };
        }

        public IObservable<Unit> LoadConfig() {
            // Scheduled on the main thread because setting DarkMode raises change notifications
            // for bound controls.
            return Observable.Start(() => {
                _config = _configurationService.Get();
                DarkMode = _config.DarkMode;
            }, RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> SaveConfig() {
            return Observable.StartAsync(() => {
                return Task.Factory.StartNew(() => {
                    _configurationService.Save(new UiConfig {
                        DarkMode = DarkMode,
                    });

                    // The close goes through the view's dispatcher because this code runs inside
                    // the task started above.
                    Dispatcher.Invoke(() => ((AppRouterScreen)HostScreen).View.Close());
                });
            }, RxApp.MainThreadScheduler);
        }
    }
}
