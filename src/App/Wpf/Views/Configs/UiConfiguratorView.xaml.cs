/*
 * Settings view for the interface theme. Two radio buttons edit one dark-mode flag on the view
 * model, the continue and close buttons run view-model commands, and loading the config starts
 * from the Loaded handler. All bindings exist only while the view is activated and are disposed
 * with it.
 */
namespace Plugin.App.Wpf.Views.Configs;

using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;
using Unit = System.Reactive.Unit;

/// <summary>
/// Окно.
/// </summary>
public partial class UiConfiguratorView : UserControl, IViewFor<UiConfiguratorViewModel>
{
  /// <summary>
  /// Представление.
  /// </summary>
  public UiConfiguratorView()
  {
    this.InitializeComponent();

    this.WhenActivated(disposable =>
    {
      // The dark radio maps straight to DarkMode, and an unset (null) IsChecked is written back as
      // dark.
      this.Bind(this.ViewModel, x => x.DarkMode, x => x.DarkRadio.IsChecked, x => x, x => x ?? true).DisposeWith(disposable);
      // The light radio is the inverse of the same flag, so the two radios stay opposite. A null
      // IsChecked here becomes !(true), which sets DarkMode to false.
      this.Bind(this.ViewModel, x => x.DarkMode, x => x.LightRadio.IsChecked, x => !x, x => !(x ?? true)).DisposeWith(disposable);

      this.BindCommand(this.ViewModel, x => x.SaveConfigCommand, x => x.ContinueButton).DisposeWith(disposable);
      // The whole view's Visibility follows SaveConfigCommand.IsExecuting through
      // TrueToHiddenConverter.
      this.WhenAnyObservable(x => x.ViewModel.SaveConfigCommand.IsExecuting).BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter()).DisposeWith(disposable);
      this.BindCommand(this.ViewModel, x => x.CloseCommand, x => x.CloseButton).DisposeWith(disposable);
    });

    // Theme resources are applied only when both a locator and a ResourceService exist; otherwise
    // this step is skipped without error.
    Locator.Current?.GetService<ResourceService>()?.SetTheme(this.Resources);
  }

  #region MVVM.

  /// <summary>
  /// Бизнес-логика.
  /// </summary>
  public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(UiConfiguratorViewModel), typeof(UiConfiguratorView));

  /// <inheritdoc cref="ViewModelProperty" />
  public UiConfiguratorViewModel ViewModel
  {
    get => (UiConfiguratorViewModel)this.GetValue(ViewModelProperty);
    set => this.SetValue(ViewModelProperty, value);
  }

  object IViewFor.ViewModel
  {
    get => this.ViewModel;
    set => this.ViewModel = (UiConfiguratorViewModel)value;
  }

  #endregion

  #region Event handlers.

  private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
  {
    // Выполнение команд после открытия, чтобы при zero-touch их обработчики получили окно как родительское.
    _ = this.ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);
  }

  #endregion
}
