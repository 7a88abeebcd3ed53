/*
 * Starts the WPF app. It sets the localization culture from the saved UI setting, builds a
 * dependency-injection container, then resolves the main window from that container and shows it.
 */
using Microsoft.Extensions.DependencyInjection;
using NeuroNodeController.Bluetooth.ServiceCollectionExtensions;
using NeuroNodeController.UI.Navigation;
using NeuroNodeController.UI.Properties;
using NeuroNodeController.UI.Windows;
using System;
using System.Globalization;
using System.Windows;
using WPFLocalizeExtension.Engine;

namespace NeuroNodeController.UI
{
    public partial class App : Application
    {
        private IServiceProvider _serviceProvider;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // This runs before the window is resolved, so the window's localized text starts in
            // the saved culture. An unknown culture name makes the CultureInfo constructor throw,
            // which stops startup.
            LocalizeDictionary.Instance.Culture = new CultureInfo(Settings.Default.Culture);

            var services = new ServiceCollection();
            services.AddNeuroNodeController();
            services.AddSingleton<NavigationService>();
            services.AddSingleton<MainWindow>();
            // Kept in a field so that the container, and the singletons it holds, stay reachable
            // for the app's lifetime.
            _serviceProvider = services.BuildServiceProvider();

            MainWindow = _serviceProvider.GetRequiredService<MainWindow>();
            MainWindow.Show();
        }
    }
}
