/*
 * Lets a user enter the Method connection settings, checks them against the live service and
 * stores them. LoadConfig copies the stored MethodConfig into the reactive properties on the
 * main-thread scheduler, and the bound view edits those properties. SaveConfig builds a fresh
 * MethodConfig from the properties and runs a trial registration through CheckAccessToMethod. Only
 * if that succeeds does it require admin permission, then save, notify and close the host window.
 * Saving is enabled only while CanSaveConfig accepts the current server, sector and key.
 */
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Extensions;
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
using Clients.Method.Models;
using Clients.Method.Interfaces;
using Splat;
using Resto.Front.Api.UI;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using Autofac;

namespace Plugin.App.Wpf.ViewModels.Configs {
    public partial class MethodConfiguratorViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger {
        public string UrlPathSegment => "MethodConfiguratorView";
        /// <summary>
        /// Emits a new result from CanSaveConfig whenever Server, Sector, Key or MtdRef changes,
        /// starting with their current values; SaveConfigCommand cannot execute while the latest
        /// result is false.
        /// </summary>
        public IObservable<bool> CanSaveConfigObservable { get; }
        public IScreen HostScreen { get; }

        public IViewManager ViewManager { get; }

        /// <summary>
        /// Holds the ThrownExceptions subscriptions made in the constructor, so command failures
        /// are logged instead of reaching ReactiveUI's default exception handler.
        /// </summary>
        private readonly CompositeDisposable _disposables;

        private readonly ILogger _logger;
        private readonly BaseConfigurationService<MethodConfig> _configurationService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Last configuration read by LoadConfig; SaveConfig does not reuse it and builds a new
        /// object from the properties.
        /// </summary>
        private MethodConfig _config;

        [Reactive]
        public partial string Server { get; set; }

        [Reactive]
        public partial string MtdRef { get; set; }

        [Reactive]
		public partial string Key { get; set; }

		[Reactive]
		public partial int Sector { get; set; }

		[Reactive]
        public partial int LifePeriod { get; set; }

		[Reactive]
		public partial int Currency { get; set; }

		/// <summary>
		/// The cast requires the host screen to be an AppRouterScreen; any other IScreen makes this
		/// getter throw InvalidCastException.
		/// </summary>
		public Dispatcher Dispatcher => ((AppRouterScreen)HostScreen).View.Dispatcher;
            

        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }

        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }

        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(((AppRouterScreen)HostScreen).View.Close);

        public MethodConfiguratorViewModel(ILogger logger, BaseConfigurationService<MethodConfig> configurationService, IScreen screen, IViewManager viewManager, IDialogService dialogService) {
            HostScreen = screen;
            _configurationService = configurationService;
            ViewManager = viewManager;
            _dialogService = dialogService;
            _logger = logger;

            CanSaveConfigObservable = this.WhenAnyValue(
                x => x.Server,
                x => x.Sector,
                x => x.Key,
                x => x.MtdRef,
                CanSaveConfig);

            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig, CanSaveConfigObservable);

            _disposables = new CompositeDisposable {
                LoadConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                SaveConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
            };
        }

        public IObservable<Unit> LoadConfig() {
            return Observable.Start(() => {
                // Runs on the main-thread scheduler so the property setters, which raise change
                // notifications for bound controls, execute on the UI thread.
                _config = _configurationService.Get();
                Server = _config.Server;
                MtdRef = _config.MtdRef;
                Key = _config.Key;
                Sector = _config.Sector;
                LifePeriod = _config.LifePeriod;
                Currency = _config.Currency;
            }, RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> SaveConfig() {
            // The whole save, including the network probe and the dialogs, runs inside the task
            // started here; only the window close is sent back to the view's dispatcher.
            return Observable.StartAsync(() => {
                return Task.Factory.StartNew(() => {
                    MethodConfig config = new MethodConfig {
                        Server = Server,
                        MtdRef = MtdRef,
                        Key = Key,
                        Sector = Sector,
                        LifePeriod = LifePeriod,
                        Currency = Currency
                    };
                    // When the service check fails it has already shown its own notification, so
                    // nothing more happens here and the window stays open.
                    if (CheckAccessToMethod(config)) {
                        // Admin permission is checked only after the service accepts the settings;
                        // without it nothing is saved and the window stays open.
                        if (ViewManager.CheckAdminPermission()) {
                            _configurationService.Save(config);
                            _dialogService.ShowNotification(
                                "Настройка завершена успешно",
                                "Теперь вы можете принимать оплату\nс помощью Method.",
                                "Хорошо");
                            // Dispatcher.Invoke runs the close on the view's UI thread and blocks
                            // this task until it finishes.
                            Dispatcher.Invoke(() => ((AppRouterScreen)HostScreen).View.Close());
                        } else {
                            _dialogService.ShowNotification(
                                "Ошибка",
                                "Для сохранения данных необходимо использовать пин код пользователя с правами администратора.",
                                "Назад");
                        }
                    }
                });
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Accepts only a non-empty server, a non-empty key and a sector above zero; for example
        /// server "a", key "b" and sector 0 fail at the sector check and return false.
        /// </summary>
        internal bool CanSaveConfig(string server, int sector, string key, string mtdRef) {
            if (string.IsNullOrEmpty(server)) {
                return false;
            }

            if (sector <= 0) {
                return false;
            }

            if (string.IsNullOrEmpty(key)) {
                return false;
            }

            return true;
        }

        internal bool CheckAccessToMethod(MethodConfig config) {
            // Builds the purchase client from the candidate settings rather than the stored ones,
            // so the trial call tests exactly what would be saved.
            var purchaseClient = Plugin.Sdk.Wpf.PluginContext.Container.Resolve<IPurchaseClient>(
                new NamedParameter("configuration", config)
            );

            // Sends a real registration request as a probe; the checks below run in order, and the
            // first one that fails shows its notification and returns false.
            var result = purchaseClient.Register(100, "Заказ для проверки конфигуратора");
            // A status code of 0 is treated as no response at all, so the message points the user
            // to network access.
            if (result.StatusCode == 0) {
                _dialogService.ShowNotification(
                    "Ошибка",
                    "Неудалось получить доступ к сервису.\nПроверьте доступ к сети интернет.",
                    "Назад");
                return false;
            }
            if (!result.IsSuccessStatusCode) {
                _dialogService.ShowNotification(
                    "Ошибка",
                    "Система Method ответила ошибкой попробуйте еще раз.",
                    "Назад");
                return false;
            }
            // A success status with no order id in the data still counts as failure, reported as
            // the service not being activated.
            if (result.Data?.Id is null) {
                _dialogService.ShowNotification(
                    "Ошибка",
                    "Система Method не активирована. Вернитесь на предыдущий шаг и проверьте корректность введенных данных.",
                    "Назад");
                return false;
            }
            return true;
        }
    }
}
