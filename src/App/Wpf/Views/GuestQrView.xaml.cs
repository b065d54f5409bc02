/*
 * Shows a payment QR code and its status. The image follows the view model's QrCodeSource, and the
 * State value sets the status text, the opacity of the background figures and which of two overlay
 * grids is visible. QR generation starts from the Loaded handler, and every binding is disposed
 * when the view deactivates.
 */
namespace Plugin.App.Wpf.Views;

using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using ReactiveUI;
using Unit = System.Reactive.Unit;
using UserControl = System.Windows.Controls.UserControl;
using ViewModels.Configs;

/// <summary>
/// Окно.
/// </summary>
public partial class GuestQrView : UserControl, IViewFor<GuestQrViewModel>
{
  /// <summary>
  /// Представление.
  /// </summary>
  public GuestQrView()
  {
    InitializeComponent();

    this.WhenActivated(disposable =>
    {
      this.OneWayBind(this.ViewModel, x => x.QrCodeSource, x => x.QrCodeImage.Source).DisposeWith(disposable);

      // Only Cancel and Paid have their own text; Default and any other value show the
      // waiting-for-payment text.
      this.OneWayBind(this.ViewModel, x => x.State, x => x.StateTextBlock.Text, x => x switch
      {
        Enums.GuestQrViewState.Cancel => "Отмена",
        Enums.GuestQrViewState.Paid => "Оплачено",
        _ => "Ожидание оплаты",
      }).DisposeWith(disposable);

      // Figures are fully opaque only in Default; every other state dims them to 0.5.
      this.OneWayBind(this.ViewModel, x => x.State, x => x.BackgroundFigures.Opacity, x => x switch
      {
        Enums.GuestQrViewState.Default => 1,
        _ => 0.5,
      }).DisposeWith(disposable);

      // At most one overlay is visible at a time: the paid grid only in Paid, the cancel grid
      // (next binding) only in Cancel, and neither in Default.
      this.OneWayBind(this.ViewModel, x => x.State, x => x.PaidBackgroundGrid.Visibility, x => x switch
      {
        Enums.GuestQrViewState.Paid => Visibility.Visible,
        _ => Visibility.Collapsed,
      }).DisposeWith(disposable);

      this.OneWayBind(this.ViewModel, x => x.State, x => x.CancelBackgroundGrid.Visibility, x => x switch
      {
        Enums.GuestQrViewState.Cancel => Visibility.Visible,
        _ => Visibility.Collapsed,
      }).DisposeWith(disposable);
    });
  }

  #region MVVM.

  /// <summary>
  /// Бизнес-логика.
  /// </summary>
  public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(GuestQrViewModel), typeof(GuestQrView));

  /// <inheritdoc cref="ViewModelProperty" />
  public GuestQrViewModel ViewModel
  {
    get => (GuestQrViewModel)this.GetValue(ViewModelProperty);
    set => this.SetValue(ViewModelProperty, value);
  }

  /// <summary>
  /// ReactiveUI uses this untyped access. The setter casts, so a value of another type throws
  /// InvalidCastException.
  /// </summary>
  object IViewFor.ViewModel
  {
    get => this.ViewModel;
    set => this.ViewModel = (GuestQrViewModel)value;
  }

  #endregion

  #region Event handlers.

  /// <summary>
  /// The generated image reaches the screen through the QrCodeSource binding. The returned task is
  /// discarded, and nothing here awaits it.
  /// </summary>
  private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
  {
    // Выполнение команд после открытия, чтобы при zero-touch их обработчики получили окно как родительское.
    _ = this.ViewModel.GenerateQrCodeCommand!.Execute().RunAsync(CancellationToken.None);
  }

  #endregion
}
