/*
 * Starts the application: it loads appsettings.json from the working directory and builds a
 * service container with NLog logging, AppSettings options and transient windows. It shows the
 * main window only when the command-line arguments name an existing file, which it keeps in
 * InputFilePath. Configuration is built before ConfigureServices because the options binding reads
 * its AppSettings section. The logger is resolved before the argument check so that a failed start
 * is logged.
 */
using System.Configuration;
using System.IO;
using System.Windows;
using ClickAndShareWebView.Enum;
using ClickAndShareWebView.setting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using Prism.Commands;

namespace ClickAndShareWebView;


public partial class App : Application
{
    public static App Current => (App)Application.Current;
    public string InputFilePath { get; set; }
    public IServiceProvider ServiceProvider { get; private set; }
    public IConfiguration Configuration { get; private set; }
    
    private ILogger<App> _logger;

    protected override void OnStartup(StartupEventArgs e)
    {
        // Because optional is false, a missing appsettings.json throws here, before any logger
        // exists.
        Configuration = new ConfigurationBuilder()
                        .SetBasePath(Directory.GetCurrentDirectory())
                        .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                        .Build();

        var services = new ServiceCollection();
        ConfigureServices(services);

        ServiceProvider = services.BuildServiceProvider();

        _logger = ServiceProvider.GetRequiredService<ILogger<App>>();
        _logger.LogInformation("Program has started.");
        
        if (!ParseCmdLine(e))
        {
            _logger.LogError("Invalid parameter");
            ShutdownApp(EExitCode.InvalidParameter);
            // Shutdown does not end this method, so the return keeps the main window from being
            // resolved and shown.
            return;
        }
        
        // show main window
        var mainWindow = ServiceProvider.GetRequiredService<MainWindow>();
        mainWindow.Show();
    }
    
    private void ConfigureServices(IServiceCollection services)
    {
        // Register configuration
        var appSettingsSection = Configuration?.GetSection("AppSettings");
        services.Configure<AppSettings>(appSettingsSection);

        // Register logging
        services.AddLogging(loggingBuilder =>
        {
            loggingBuilder.AddNLog("nlog.config");
        });

        // Register other services
        services.AddTransient<MainWindow>();
        services.AddTransient<Header>();
    }

    private bool ParseCmdLine(StartupEventArgs e)
    {
        if (e.Args.Length == 0)
            return false;

        // Joining with spaces rebuilds a path that was split at its spaces, e.g. the arguments
        // "C:\My" and "doc.txt" become "C:\My doc.txt".
        string filePath = string.Join(" ", e.Args);

        if (!File.Exists(filePath))
        {
            return false;
        }

        InputFilePath = filePath;
        return true;
    }
    
    public void ShutdownApp(EExitCode code)
    {
        // The null-conditional call lets this run even if logging was never set up; the enum's
        // integer value becomes the process exit code.
        _logger?.LogInformation("Program is exiting with code {ExitCode}.", (int)code);
        this.Shutdown((int)code);
    }
}
