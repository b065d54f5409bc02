/*
 * Extension methods on Autofac's ContainerBuilder register the plugin's parts: the host's
 * services, a Serilog logger that also writes into the host's log, and classes picked from an
 * assembly by namespace or interface. Workers, handlers and cheque task processors become single
 * instances that are created as soon as the container is built, and the disposable ones join the
 * shared CompositeDisposable. Payment processors are instead handed to the host when they are
 * first created, and what that returns joins the same subscription. Every method returns the
 * builder so the steps chain, and all assembly scans go through Classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Resto.Front.Api;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using IFrontPlugin = Plugin.Sdk.Interfaces.IFrontPlugin;

namespace Plugin.Sdk.Extensions.Builder
{
    /// <summary>
    /// The steps of the plugin's container: each registers its part and returns the builder.
    /// </summary>
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddIiko(this ContainerBuilder builder)
        {
            // The lambda reads PluginContext.Operations on each resolve rather than once here, and
            // with no lifetime given each resolve runs it again.
            builder.Register(_ => PluginContext.Operations).As<IOperationService>();
            builder.Register(_ => PluginContext.Integration).As<IPluginIntegrationService>();
            return builder;
        }

        public static ContainerBuilder AddLogger(
            this ContainerBuilder builder,
            Func<LoggerConfiguration> configuration,
            Func<IComponentContext, Dictionary<string, string>> getTags)
        {
            builder.Register(context =>
            {
                // SingleInstance means this body and configuration() run once, on the first
                // resolve of ILogger; HostLogSink is added to whatever sinks the caller already
                // configured.
                var loggerConfiguration = configuration().WriteTo.Sink(new HostLogSink());

                // getTags receives the resolving context, so tag values can come from other
                // registered services.
                foreach (var tag in getTags(context))
                {
                    loggerConfiguration.Enrich.WithProperty(tag.Key, tag.Value);
                }

                // Also sets Serilog's static Log.Logger, so code that logs through the static Log
                // uses this logger, but only after ILogger has been resolved once.
                return Log.Logger = loggerConfiguration.CreateLogger();
            }).As<ILogger>().SingleInstance();

            return builder;
        }

        public static ContainerBuilder AddAndRegisterWorkers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            return builder.AddAndRegister(assembly, subscription, type => InNamespace(type, "Workers"));
        }

        public static ContainerBuilder AddAndRegisterHandlers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            // Payment processors are left out here because AddAndRegisterPaymentProcessors
            // registers them with its own activation step; matching both would register such a
            // class twice.
            return builder.AddAndRegister(assembly, subscription,
                type => InNamespace(type, "Handlers") && !typeof(IPaymentProcessor).IsAssignableFrom(type));
        }

        public static ContainerBuilder AddAndRegisterChequeTaskProcessor(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            return builder.AddAndRegister(assembly, subscription, type => InNamespace(type, "ChequeTaskProcessors"));
        }

        public static ContainerBuilder AddPluginConfigurations(this ContainerBuilder builder, IFrontPlugin plugin)
        {
            plugin.Configuration(builder);
            return builder;
        }

        public static ContainerBuilder AddGeneralConstantsService<T>(this ContainerBuilder builder)
            where T : IGeneralConstantsService
        {
            builder.RegisterType<T>().As<IGeneralConstantsService>().SingleInstance();
            return builder;
        }

        /// <summary>
        /// Each payment processor is handed to the host when it is created; the subscription takes it back.
        /// </summary>
        public static ContainerBuilder AddAndRegisterPaymentProcessors(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            // No namespace filter: any creatable class in the assembly that implements
            // IPaymentProcessor is taken.
            foreach (var type in Classes(assembly).Where(typeof(IPaymentProcessor).IsAssignableFrom))
            {
                // Being a single instance, OnActivated runs once per processor, so the host gets
                // each processor once; without AutoActivate this happens only when the processor
                // is first resolved.
                builder.RegisterType(type).AsSelf().As<IPaymentProcessor>().SingleInstance()
                    .OnActivated(args => subscription.Add(
                        args.Context.Resolve<IOperationService>().RegisterPaymentSystem((IPaymentProcessor)args.Instance)));
            }

            return builder;
        }

        /// <summary>
        /// View models, their views as IViewFor of the view model, and the dialogs that show them.
        /// </summary>
        public static ContainerBuilder RegisterScreens(this ContainerBuilder builder, Assembly assembly)
        {
            foreach (var type in Classes(assembly))
            {
                if (typeof(IRoutableViewModel).IsAssignableFrom(type))
                {
                    builder.RegisterType(type).AsSelf();
                }

                // Each closed IViewFor<T> the class implements becomes a service, so resolving
                // IViewFor<SomeViewModel> yields this view; views get no lifetime, so each resolve
                // makes a new one.
                foreach (var view in type.GetInterfaces().Where(item => item.IsGenericType && item.GetGenericTypeDefinition() == typeof(IViewFor<>)))
                {
                    builder.RegisterType(type).As(view);
                }
            }

            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            return builder;
        }

        /// <summary>
        /// Classes of a Services namespace, as their interfaces and base class, a new one for each dependency.
        /// </summary>
        public static ContainerBuilder RegisterServices(this ContainerBuilder builder, Assembly assembly)
        {
            foreach (var type in Classes(assembly).Where(item => InNamespace(item, "Services")))
            {
                // No lifetime is set, so Autofac's default applies and each dependency gets a new
                // instance.
                var registration = builder.RegisterType(type).AsSelf().AsImplementedInterfaces();

                // Only the direct base class is added: a class deriving from
                // BaseConfigurationService<Settings> also resolves as
                // BaseConfigurationService<Settings>, but not as that class's own ancestors.
                if (type.BaseType != typeof(object))
                {
                    registration.As(type.BaseType);
                }
            }

            return builder;
        }

        private static ContainerBuilder AddAndRegister(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription, Func<Type, bool> isOfKind)
        {
            foreach (var type in Classes(assembly).Where(isOfKind))
            {
                // AutoActivate creates the instance when the container is built; only instances
                // that implement IDisposable are tracked by the subscription.
                builder.RegisterType(type).AsSelf().AsImplementedInterfaces().SingleInstance().AutoActivate()
                    .OnActivated(args => (args.Instance as IDisposable)?.DisposeWith(subscription));
            }

            return builder;
        }

        private static bool InNamespace(Type type, string name)
        {
            // Wrapping both sides in dots matches whole segments: "App.Handlers.Pay" becomes
            // ".App.Handlers.Pay." and contains ".Handlers.", while "App.HandlersOld" does not; a
            // null namespace gives ".." and matches nothing.
            return $".{type.Namespace}.".Contains($".{name}.");
        }

        /// <summary>
        /// The assembly's classes that can be created; those whose types can't load here (WPF under Mono) are left out.
        /// </summary>
        private static IEnumerable<Type> Classes(Assembly assembly)
        {
            Type[] types;

            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                // The exception's Types array holds the types that did load and null for the rest;
                // the nulls are dropped below.
                types = exception.Types;
            }

            // Nested and abstract classes are excluded, so only top-level concrete classes are
            // registered.
            return types.Where(type => type != null && type.IsClass && !type.IsAbstract && !type.IsNested);
        }

        /// <summary>
        /// Writes the plugin's log into the host's log.
        /// </summary>
        private sealed class HostLogSink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
                var message = logEvent.RenderMessage();

                // Error and Fatal go to the host with the exception; Warning maps to Warn;
                // Verbose, Debug and Information all map to Info without the exception.
                if (logEvent.Level >= LogEventLevel.Error)
                {
                    PluginContext.Log.Error(message, logEvent.Exception);
                }
                else if (logEvent.Level == LogEventLevel.Warning)
                {
                    PluginContext.Log.Warn(message);
                }
                else
                {
                    PluginContext.Log.Info(message);
                }
            }
        }
    }
}
