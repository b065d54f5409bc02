/*
 * Shows a payment link to the guest as a QR code, then a paid or cancelled state, and then closes
 * its window. The work runs on thread pool tasks wrapped as observables, while every property
 * change and the close go through the host view's Dispatcher. HostScreen must therefore be an
 * AppRouterScreen whose View is set. Each command's exceptions are logged through subscriptions
 * kept in _disposables.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Plugin.App.Enums;
using QRCoder;
using QRCoder.Xaml;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;

namespace Plugin.App.Wpf.ViewModels.Configs
{
    public partial class GuestQrViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly string _qrCodeString;

        [Reactive] public partial System.Windows.Media.DrawingImage QrCodeSource { get; set; }
        [Reactive] public partial GuestQrViewState State { get; set; }
        /// <summary>
        /// Read from the host view on each access; the as-cast yields null for any other IScreen
        /// type, and the View access then throws.
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher => (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen).View.Dispatcher;
        public string UrlPathSegment => nameof(GuestQrViewModel);
        public IScreen HostScreen { get; }

        public GuestQrViewModel(ILogger logger, IScreen screen, string qrCodeString)
        {
            _qrCodeString = qrCodeString;
            _logger = logger;

            HostScreen = screen;

            GenerateQrCodeCommand = ReactiveCommand.CreateFromObservable(
                GenerateQrCode);

            SetPaidStateCommand = ReactiveCommand.CreateFromObservable(
                SetPaidState);

            SetCancelStateCommand = ReactiveCommand.CreateFromObservable(
                SetCancelState);

            _disposables = new CompositeDisposable();

            // Subscribing to ThrownExceptions keeps ReactiveUI from treating a command failure as
            // unhandled, so the failure is only logged.
            _disposables.Add(GenerateQrCodeCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));

            _disposables.Add(SetPaidStateCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));

            _disposables.Add(SetCancelStateCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));
        }

        public ReactiveCommand<Unit, Unit> GenerateQrCodeCommand { get; }
        public ReactiveCommand<Unit, Unit> SetPaidStateCommand { get; }
        public ReactiveCommand<Unit, Unit> SetCancelStateCommand { get; }

        public IObservable<Unit> GenerateQrCode()
        {
            // The task runs on the thread pool, and the observable's completion is delivered on
            // the main thread scheduler.
            return
                Observable.StartAsync(() => Task.Factory.StartNew(() =>
                    {
                        var qrGenerator = new QRCodeGenerator();
                        // Uses the lowest error-correction level, which keeps the code as small as
                        // possible for a given link.
                        var qrData = qrGenerator.CreateQrCode(_qrCodeString, QRCodeGenerator.ECCLevel.L);

                        var qrCode = new XamlQRCode(qrData);

                        Dispatcher.Invoke(() =>
                        {
                            State = GuestQrViewState.Wait;
                            // Draws 10 pixels per module, opaque black on a fully transparent
                            // background, with no quiet-zone border.
                            QrCodeSource = qrCode.GetGraphic(10, "#FF000000", "#00FFFFFF", false);
                        });
                    }), RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> SetPaidState()
        {
            return
                Observable.StartAsync(() => Task.Factory.StartNew(() =>
                {
                    // The paid state stays visible for 5 seconds and the cancel state for 3 before
                    // the window closes.
                    SetStateAndClose(GuestQrViewState.Paid, TimeSpan.FromSeconds(5));
                }), RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> SetCancelState()
        {
            return
                Observable.StartAsync(() => Task.Factory.StartNew(() =>
                {
                    SetStateAndClose(GuestQrViewState.Cancel, TimeSpan.FromSeconds(3));
                }), RxApp.MainThreadScheduler);
        }

        private void SetStateAndClose(GuestQrViewState state, TimeSpan sleepBeforeClose)
        {
            // Invoke is synchronous, so the state is set before the pause begins.
            Dispatcher.Invoke(() =>
            {
                State = state;
            });

            // Sleeps on the task's worker thread rather than the UI thread, so the window keeps
            // showing the new state while it waits.
            Thread.Sleep(sleepBeforeClose);

            Dispatcher.Invoke(() =>
            {
                (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen).View.Close();
            });
        }
    }
}
