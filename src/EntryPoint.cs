/*
 * Plugin entry point that builds an Autofac container when constructed and tears it down on
 * Dispose. The constructor creates one CompositeDisposable, which the worker, handler,
 * payment-processor and cheque-task registrations and the final run step all receive. It also
 * creates one FrontPlugin instance, which supplies log tags, configurations and the run step.
 * Dispose stops the plugin, disposes the container and then the subscription, and flushes Serilog
 * last.
 */
namespace Plugin;

using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Autofac;
using Autofac.Builder;
using Plugin.App.Services;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Extensions.Container;
using Plugin.Sdk.Wpf.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;

/// <summary>
/// Стартовый класс плагина.
/// </summary>
[PluginLicenseModuleId(21016318)]
public sealed class EntryPoint : IFrontPlugin
{
  private readonly IContainer _container;
  private readonly Sdk.Interfaces.IFrontPlugin _frontPlugin;
  private readonly System.Reactive.Disposables.CompositeDisposable _subscription;

  /// <summary>
  /// Создает экземпляр класса.
  /// </summary>
  public EntryPoint()
  {
    try
    {
      var assembly = Assembly.GetExecutingAssembly();

      // The WPF view helpers are initialized with the host Application before any container
      // registration.
      Plugin.Sdk.Wpf.Extensions.ViewExtensions.Initialize(Application.Current);

      this._subscription = new System.Reactive.Disposables.CompositeDisposable();

      this._frontPlugin = new FrontPlugin();
      // Every registration step comes before Build. The steps after it work on the built
      // container: they set the locator and the reactive scope, create the precreated types, and
      // end with RunPlugin.
      this._container = new ContainerBuilder()
        .AddIiko()
        .AddLogger(() => new Serilog.LoggerConfiguration(), _frontPlugin.GetTags)
        .AddAndRegisterWorkers(assembly, _subscription)
        .AddAndRegisterHandlers(assembly, _subscription)
        .AddPluginConfigurations(_frontPlugin)
        .AddGeneralConstantsService<GeneralConstantsService>()
        .AddAndRegisterPaymentProcessors(assembly, _subscription)
        .AddAndRegisterChequeTaskProcessor(assembly, _subscription)
        .RegisterScreens(assembly)
        .RegisterServices(assembly)
        .Build(ContainerBuildOptions.None)
        .SetContainerToLocator(Plugin.Sdk.Wpf.PluginContext.SetContainer)
        .SetReactiveLifetimeScope()
        .CreateAllWithPrecreationAttribute()
        .RunPlugin(_frontPlugin, _subscription);
    }
    catch (Exception exception)
    {
      // Any startup failure is logged and not rethrown, so the constructor itself never throws.
      PluginContext.Log.Error(exception.Message, exception);
    }
  }

  /// <inheritdoc/>
  public void Dispose()
  {
    // Each teardown step has its own try block, so a failure in one still lets the later steps
    // run. An InvalidComObjectException is logged only as a warning.
    try
    {
      this._frontPlugin.Stop(this._container);
    }
    catch (InvalidComObjectException exception)
    {
      PluginContext.Log.Warn(exception.Message);
    }
    catch (Exception exception)
    {
      PluginContext.Log.Error(exception.Message, exception);
    }

    try
    {
      this._container.Dispose();
    }
    catch (InvalidComObjectException exception)
    {
      PluginContext.Log.Warn(exception.Message);
    }
    catch (Exception exception)
    {
      PluginContext.Log.Error(exception.Message, exception);
    }

    try
    {
      this._subscription.Dispose();
    }
    catch (InvalidComObjectException exception)
    {
      PluginContext.Log.Warn(exception.Message);
    }
    catch (Exception exception)
    {
      PluginContext.Log.Error(exception.Message, exception);
    }

    // Serilog is flushed after all the components above have been stopped or disposed.
    Serilog.Log.CloseAndFlush();
    PluginContext.Log.Info("Plugin stopped.");
  }
}
