using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Models;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// The plugin's own part of the start: tags for the log, registrations, what runs after the container is built.
    /// </summary>
    public interface IFrontPlugin
    {
        Dictionary<string, string> GetTags(IComponentContext context);
        void Configuration(ContainerBuilder builder);
        void Run(IContainer container, CompositeDisposable subscription);
        void Stop(IContainer container);
    }

    public interface IGeneralConstantsService
    {
        /// <summary>
        /// PIN of the host's user that the plugin acts as.
        /// </summary>
        string IikoUserPin { get; }
    }

    public interface IDiagnosticService
    {
        IEnumerable<DiagnosticItem> GetDiagnosticItems();
    }
}

namespace Plugin.Sdk.Attributes
{
    using System;

    /// <summary>
    /// The class is created as soon as the container is built.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums
{
    public enum DiagnosticsStatus
    {
        Ok,
        Error
    }
}

namespace Plugin.Sdk.Wpf.Dialogs.Diagnostics.Models
{
    using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums;

    public class DiagnosticItem
    {
        public string Name { get; set; }
        public string Information { get; set; }
        public DiagnosticsStatus Status { get; set; }
    }
}
