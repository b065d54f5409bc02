/*
 * Configuration is checked through BaseConfigurationService resolved from the host's container and
 * through the two configurator view models. Load reads method_config.xml, else
 * base.method_config.xml, else built-in defaults, and Save makes Get return the saved values. The
 * admin check takes the typed PIN from TestKeyboard and checks it against the users the host
 * added.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using Autofac;
using Clients.Method.Models;
using Plugin.App.Models;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Extensions;
using ReactiveUI;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>
    /// The settings files and the two settings dialogs' view models.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void Method_settings_come_from_the_config_file_else_the_base_file_else_the_defaults()
        {
            using (var host = new PluginHost())
            {
                var service = host.Container.Resolve<BaseConfigurationService<MethodConfig>>();
                // With the host's file gone and no base file yet, Load falls back to the defaults.
                File.Delete(host.ConfigPath("method_config.xml"));

                var defaults = service.Load();
                // The defaults are the public test server, currency 643, lifetime 480 and sector
                // 0, since no sector is set.
                Assert.Equal(("https://test.paygine.com", 643, 480, 0), (defaults.Server, defaults.Currency, defaults.LifePeriod, defaults.Sector));

                // The base file sets only Sector and Key; Load fills Server, Currency and
                // LifePeriod from the defaults, as the next assert checks.
                host.WriteFile("base.method_config.xml", new MethodConfig { Sector = 3, Key = "base" });
                var filled = service.Load();
                Assert.Equal(("https://test.paygine.com", 643, 480, 3, "base"), (filled.Server, filled.Currency, filled.LifePeriod, filled.Sector, filled.Key));

                // With both files present, the plugin's own config file wins over the base file.
                host.WriteFile("method_config.xml", host.Config("own"));
                Assert.Equal("own", service.Load().Key);

                // Get returns the saved values, including this host's server.
                service.Save(host.Config("saved"));
                Assert.Equal("saved", service.Get().Key);
                Assert.Equal(host.ServerUrl, service.Get().Server);
            }
        }

        [Fact]
        public void Method_settings_are_saved_only_complete_and_accepted_by_Method()
        {
            using (var host = new PluginHost())
            {
                var viewModel = Resolve<MethodConfiguratorViewModel>(host);
                var canSave = true;
                // The observable pushes a new value as properties change; canSave starts true, so
                // the first false proves a value was pushed.
                viewModel.CanSaveConfigObservable.Subscribe(value => canSave = value);

                viewModel.Server = host.ServerUrl;
                // A server and key without a sector cannot be saved; the wrong key passes here
                // because only completeness is checked, while CheckAccessToMethod asks Method.
                viewModel.Key = "wrong";
                Assert.False(canSave);
                viewModel.Sector = PluginHost.Sector;
                Assert.True(canSave);
                viewModel.Server = string.Empty;
                Assert.False(canSave);

                // A refused check adds one notification, and the accepted check adds none, so the
                // count stays one.
                Assert.False(viewModel.CheckAccessToMethod(host.Config("wrong")));
                Assert.Equal(
                    "Система Method не активирована. Вернитесь на предыдущий шаг и проверьте корректность введенных данных.",
                    Assert.Single(host.Dialogs.Notifications));
                Assert.True(viewModel.CheckAccessToMethod(host.Config(PluginHost.Key)));
                Assert.Single(host.Dialogs.Notifications);
            }
        }

        [Fact]
        public void Only_an_administrator_pin_passes_the_admin_check()
        {
            // The host is never used directly, but building it puts the users below into
            // PluginContext.Operations.
            using (new PluginHost())
            {
                // Only the administrator's PIN passes: the cashier's PIN matches a user who is not
                // an administrator, and 0000 and null match no user at all.
                Assert.True(new TestKeyboard(PluginHost.AdminPin).CheckAdminPermission());
                Assert.False(new TestKeyboard(PluginHost.CashierPin).CheckAdminPermission());
                Assert.False(new TestKeyboard("0000").CheckAdminPermission());
                Assert.False(new TestKeyboard(null).CheckAdminPermission());
            }
        }

        [Fact]
        public void Interface_settings_load_the_saved_theme_dark_by_default()
        {
            using (var host = new PluginHost())
            {
                var viewModel = Resolve<UiConfiguratorViewModel>(host);

                // Execute returns an observable and Wait blocks until loading ends, so DarkMode is
                // set before the assert; with no saved UI config the theme is dark.
                viewModel.LoadConfigCommand.Execute().Wait();
                Assert.True(viewModel.DarkMode);

                // Saving through the service and reloading shows the view model reads the saved
                // value.
                host.Container.Resolve<BaseConfigurationService<UiConfig>>().Save(new UiConfig { DarkMode = false });
                viewModel.LoadConfigCommand.Execute().Wait();
                Assert.False(viewModel.DarkMode);
            }
        }

        private static T Resolve<T>(PluginHost host)
        {
            // The TypedParameter supplies null for the IScreen argument and the NamedParameter
            // supplies the keyboard for the argument named viewManager.
            return host.Container.Resolve<T>(new TypedParameter(typeof(IScreen), null), new NamedParameter("viewManager", new TestKeyboard(null)));
        }
    }
}
