/*
 * Options bound through IOptions<AppSettings>. MainWindow reads registry paths and key names, a
 * fallback URL, folder names, and flags for developer tools and topmost display from them.
 */
namespace ClickAndShareWebView.setting;

public class AppSettings
{
    public string? Url { get; set; }
    public string? RegistryKeyPath { get; set; }
    public string? CSConnectPluginRegistryKeyPath { get; set; }
    public string? AuthInfoFileName { get; set; }
    public string? AppDataFolder { get; set; }
    public string? AppDataPathKey { get; set; }
    public string? CsConnectPluginInstallDirKey { get; set; }
    public string? CsConnectPluginTargetKey { get; set; }
    public string? CSWebViewFolder { get; set; }
    public bool ShowDevTools { get; set; }
    public string? DataCollectorKey { get; set; }
    public string? DataCollectorPortKey { get; set; }
    public bool ShowOnTop { get; set; }
}
