/*
 * Plugin-specific setup that EntryPoint passes into its container chain and calls Stop on. It adds
 * no log tags, registers a cache and the Method client types, and on run adds two settings buttons
 * to the plugins menu.
 */
namespace Plugin;

using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;
using Clients.Method;
using Clients.Method.Base;
using Clients.Method.Clients;
using Clients.Method.Interfaces;
using Clients.Method.Models;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;

/// <summary>
/// Базовый класс плагина.
/// </summary>
public class FrontPlugin : Sdk.Interfaces.IFrontPlugin
{
  /// <inheritdoc/>
  public Dictionary<string, string> GetTags(IComponentContext context)
  {
    return new ();
  }

  /// <inheritdoc/>
  public void Configuration(ContainerBuilder builder)
  {
    // One shared CachingService backs every IAppCache consumer.
    builder.Register(_ => new CachingService()).As<IAppCache>().SingleInstance();

    // No lifetime is set here, so under Autofac's default each resolve reads MethodConfig through
    // Get again.
    builder
      .Register(context => context.Resolve<BaseConfigurationService<MethodConfig>>().Get())
      .AsSelf();

    builder
      .RegisterType<MethodAuthenticator>()
      .AsSelf();

    builder
      .RegisterType<PurchaseClient>()
      .As<IPurchaseClient>();
  }

  /// <inheritdoc/>
  public void Run(IContainer container, CompositeDisposable subscription)
  {
    var operations = container.Resolve<IOperationService>();
    var viewService = container.Resolve<IViewService>();

    // Both button registrations join the shared subscription, so their lifetime ends when
    // EntryPoint.Dispose disposes it.
    operations.AddButtonToPluginsMenu("Настройки Method", viewService.ShowMethodConfiguratorDialog).DisposeWith(subscription);
    operations.AddButtonToPluginsMenu("Настройки интерфейса", viewService.ShowUiConfiguratorDialog).DisposeWith(subscription);
  }

  /// <inheritdoc/>
  public void Stop(IContainer container)
  {
  }
}
