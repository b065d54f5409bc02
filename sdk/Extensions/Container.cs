/*
 * Extension methods on the built Autofac container, chained in order after building: hand the
 * container to a caller's holder, mirror every typed registration into Splat's Locator, resolve
 * the classes marked with PrecreationAttribute, then run the plugin. When an IDiagnosticService is
 * registered, running also adds a menu button, and the handle it returns joins the plugin's
 * CompositeDisposable.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Splat;
using IFrontPlugin = Plugin.Sdk.Interfaces.IFrontPlugin;

namespace Plugin.Sdk.Extensions.Container
{
    /// <summary>
    /// The steps after the container is built: each returns the container.
    /// </summary>
    public static class ContainerExtensions
    {
        public static IContainer SetContainerToLocator(this IContainer container, Action<IContainer> setContainer)
        {
            // The caller decides where the container is kept, for instance with
            // PluginContext.SetContainer.
            setContainer(container);
            return container;
        }

        /// <summary>
        /// Splat's Locator, which ReactiveUI and the views ask, finds the container's services.
        /// </summary>
        public static IContainer SetReactiveLifetimeScope(this IContainer container)
        {
            // Keyed or named services are skipped by OfType<TypedService>; Distinct registers a
            // type once even when several registrations offer it.
            var serviceTypes = container.ComponentRegistry.Registrations
                .SelectMany(registration => registration.Services)
                .OfType<TypedService>()
                .Select(service => service.ServiceType)
                .Distinct();

            foreach (var serviceType in serviceTypes)
            {
                // Locator calls back into the container on each request, so the lifetime set in
                // Autofac still decides whether an instance is new or shared.
                Locator.CurrentMutable.Register(() => container.Resolve(serviceType), serviceType);
            }

            return container;
        }

        public static IContainer CreateAllWithPrecreationAttribute(this IContainer container)
        {
            var registrations = container.ComponentRegistry.Registrations
                .Where(registration => registration.Activator.LimitType.IsDefined(typeof(PrecreationAttribute), false));

            foreach (var registration in registrations)
            {
                // Resolving any one service of the registration creates its instance; for single
                // instances this keeps it alive from now on.
                container.Resolve(registration.Services.OfType<TypedService>().First().ServiceType);
            }

            return container;
        }

        /// <summary>
        /// Runs the plugin; where it has diagnostics, the plugins menu gets a button that shows them.
        /// </summary>
        public static IContainer RunPlugin(this IContainer container, IFrontPlugin plugin, CompositeDisposable subscription)
        {
            plugin.Run(container, subscription);

            // The button is added only when a diagnostic service was registered.
            if (container.IsRegistered<IDiagnosticService>())
            {
                container.Resolve<IOperationService>()
                    .AddButtonToPluginsMenu("Диагностика", _ => ShowDiagnostics(container))
                    .DisposeWith(subscription);
            }

            return container;
        }

        private static void ShowDiagnostics(IContainer container)
        {
            // An item with Status Ok becomes "Name: OK"; any other becomes the name, "ошибка", and
            // its Information on the next line, with a blank line between items.
            var items = container.Resolve<IDiagnosticService>().GetDiagnosticItems()
                .Select(item => item.Status == DiagnosticsStatus.Ok
                    ? $"{item.Name}: OK"
                    : $"{item.Name}: ошибка\n{item.Information}");

            container.Resolve<IDialogService>().ShowNotification("Диагностика", string.Join("\n\n", items), "Закрыть");
        }
    }
}
