/*
 * Hosts a WebView2 page and connects it to a local JSON input file. The constructor loads the
 * input file named by App.Current.InputFilePath. Once the wrapper's WebView2 has loaded, the
 * window picks a culture, creates a new case id, builds a WebView2 environment in a per-machine
 * folder and navigates to the base URL. Messages from the page are dispatched by action to
 * handlers that post JSON replies, track ordering state, send case data, launch the connect plugin
 * or shut the app down. Handlers share state through fields: _meshFile is set only by an IsMesh
 * check that finds exactly one mesh, and SendMesh later uses it.
 */
using ClickAndShareWebView.Controls;
using ClickAndShareWebView.Enum;
using ClickAndShareWebView.Helper;
using ClickAndShareWebView.Interface;
using ClickAndShareWebView.Model;
using ClickAndShareWebView.setting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Threading.Tasks;
using System.IO;
using System.Threading;
using System.Globalization;
using ClickAndShareWebView.ViewModel;

namespace ClickAndShareWebView
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private readonly ILogger<MainWindow> _logger;
        /// <summary>
        /// Stays null when no input file path was given; most handlers guard against that with
        /// null-conditional access.
        /// </summary>
        private IInputArgFile? _inputArgFile { get; set; }
        /// <summary>
        /// Null until an IsMesh message finds exactly one mesh entry; SendMesh passes it to
        /// CreateXml.
        /// </summary>
        private IInputFile? _meshFile { get; set; }


        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Set by Ordering messages and cleared by OrderOK or OrderError; it decides whether
        /// Closing asks for confirmation before exiting.
        /// </summary>
        private bool _isOrdering { get; set; }

        /// <summary>
        /// Static so that the static GetUDFPath can read it; each constructor call overwrites it.
        /// </summary>
        private static AppSettings? _settings;
        private string? _initials;
        /// <summary>
        /// Replaced by a new GUID each time the WebView2 loads; the partner, service and user
        /// fields below are filled by Ordering messages and copied into the case data on OrderOK.
        /// </summary>
        private string _caseId;
        private string _partnerCode;
        private string _serviceName;
        private string _userOid;
        private string _baseUrl;

        /// <summary>
        /// Stays null until the WebView2 has loaded; while it is null, URLs are built without the
        /// lng query.
        /// </summary>
        private string? _language;


        /// <summary>
        /// Raises PropertyChanged so that bound UI updates when an Initials message arrives.
        /// </summary>
        public string? Initials
        {
            get { return _initials; }
            set
            {
                _initials = value; NotifyPropertyChanged("Initials");
            }
        }

        /// <summary>
        /// Settings are stored before InitInputFileLoad because that method logs and may shut down.
        /// The WebView2 hook is deferred to Loaded, after InitializeComponent has built the named
        /// elements.
        /// </summary>
        public MainWindow(IOptions<AppSettings> settings, ILogger<MainWindow> logger)
        {
            _logger = logger;
            _settings = settings.Value;
            _caseId = "";
            _partnerCode = "";
            _serviceName = "";
            _userOid = "";
            _baseUrl = "";

            _language = null;

            InitInputFileLoad();

            InitializeComponent();

            Loaded += MainWindowLoaded;
            Topmost = _settings.ShowOnTop;
        }

        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            // If the DataContext does not implement ICloseWindows, the close command is never
            // wired to Closing.
            if (DataContext is ICloseWindows vm)
            {
                vm.Close += Closing;
            }

            webViewWrapper.WebView2Loaded += WebViewWrapper_WebView2Loaded;
        }

        /// <summary>
        /// When no order is in progress, the app exits at once with ExitClicked. During an order, a
        /// modal ExitDialog appears; only a confirmed result exits with OperationCancelled,
        /// otherwise the window stays open.
        /// </summary>
        public void Closing()
        {
            if (!_isOrdering)
            {
                App.Current.ShutdownApp(EExitCode.ExitClicked);
                return;
            }

            ExitDialog exitMessageDialog = new ExitDialog() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            exitMessageDialog.ShowDialog();

            // DialogResult is a nullable bool, so both false and null (dialog dismissed) count as
            // not confirmed.
            if (exitMessageDialog.DialogResult.Equals(true))
            {
                App.Current.ShutdownApp(EExitCode.OperationCancelled);
            }
        }

        private async void WebViewWrapper_WebView2Loaded(object? sender, EventArgs e)
        {
            // This en-US fallback is shared by both catch blocks.
            var defaultLanguage = new CultureInfo("en-US", false);
            try
            {

                // An unknown culture name throws, and so does a null Language or a missing input
                // file; those cases reach the general catch and fall back to en-US.
                CultureInfo cultureInfo = new CultureInfo(_inputArgFile.Language, false);
                // The normalized name selects both the translation file and the URL query; for
                // example "fr-FR" loads resource/translations/Strings.fr-FR.xaml and appends
                // "?lng=fr-FR".
                _language = cultureInfo.Name.Replace('_', '-');
                _logger.Log(LogLevel.Information, "Language used: '{language}'", _language);

                // Switch translation dictionary on the fly
                ResourceDictionary oldTranslationDict = Application.Current.Resources.MergedDictionaries[0];

                // The new dictionary is built before the old one is removed, so if its Source
                // fails to load, the current translations stay in place.
                ResourceDictionary newTranslationDict = new ResourceDictionary()
                {
                    Source = new Uri("resource/translations/Strings." + _language + ".xaml", UriKind.Relative)
                };

                Application.Current.Resources.MergedDictionaries.Remove(oldTranslationDict);
                Application.Current.Resources.MergedDictionaries.Add(newTranslationDict);

                // Set language
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                // Only the current UI thread's cultures are changed.
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
            }
            catch (IOException ioEx)
            {
                // Any IOException arises after _language was set, so the environment and URL still
                // receive the requested language, while the thread culture falls back to en-US.
                _logger.LogError("Translation file not found: {}", ioEx.Message);

                Thread.CurrentThread.CurrentCulture = defaultLanguage;
                Thread.CurrentThread.CurrentUICulture = defaultLanguage;

                _logger.Log(LogLevel.Information, "English used as default language for webview.");
            }
            catch (Exception ex)
            {
                _logger.LogError("Cannot convert input language, {Message}", ex.Message);
                // On this path the page and the WebView2 environment are both switched to English.
                _language = defaultLanguage.Name;

                Thread.CurrentThread.CurrentCulture = defaultLanguage;
                Thread.CurrentThread.CurrentUICulture = defaultLanguage;

                _logger.Log(LogLevel.Information, "lang used: '{language}' by default.", _language);
            }
            // This id is sent to the page in OrderInfo and ReferralSharingInfo replies and to the
            // data collector on OrderOK.
            _caseId = Guid.NewGuid().ToString();
            _logger.LogInformation("Case id is: {caseId}", _caseId);


            // The cast assumes the wrapper raises the event with its WebView2 as sender.
            WebView2 webView = (WebView2)sender;  // Get the webview that raised the event
                                                  // Make sure the Environment is ready to use
            string udfPath = GetUDFPath();
            // The user data folder comes from GetUDFPath and the browser language from _language;
            // EnsureCoreWebView2Async must finish before CoreWebView2 is accessed.
            CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, udfPath, new CoreWebView2EnvironmentOptions(null, _language));
            await webView.EnsureCoreWebView2Async(environment);

            // The registry value "Url" under RegistryKeyPath\ClickAndShare overrides the
            // configured Url. Trailing slashes are trimmed so that appending "/services" or
            // "?lng=" never produces a double slash.
            _baseUrl = RegistryKeyHelper.GetFromRegistryKey(_settings?.RegistryKeyPath + "\\ClickAndShare", "Url", _settings?.Url)?.TrimEnd('/');
            webView.CoreWebView2.Settings.AreDevToolsEnabled = _settings.ShowDevTools;

            if (_settings.ShowDevTools == true)
            {
                webView.CoreWebView2.OpenDevToolsWindow();
            }

            // The handler is subscribed before navigating, so messages posted during the first
            // page load are not missed.
            webView.CoreWebView2.WebMessageReceived += WebViewMessageReceived;
            string url = (_language != null) ?  _baseUrl + "?lng=" + _language : _baseUrl;
            webView.CoreWebView2.Navigate(url);
        }

        /// <summary>
        /// Reads the AppDataPathKey value under RegistryKeyPath, defaulting to the common
        /// application data folder plus AppDataFolder, then appends CSWebViewFolder. SendMesh also
        /// uses this result as the parent of its temp folder.
        /// </summary>
        public static string GetUDFPath()
        {
            var commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var path = RegistryKeyHelper.GetFromRegistryKey(_settings?.RegistryKeyPath, _settings?.AppDataPathKey, commonApplicationData + "\\" + _settings?.AppDataFolder);
            return path + "\\" + _settings?.CSWebViewFolder;
        }

        /// <summary>
        /// The page posts JSON of the form {action, payload}. The payload remains a Newtonsoft
        /// token, so handlers call ToString on it and deserialize the resulting text into their own
        /// payload types.
        /// </summary>
        private void WebViewMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            if (e.WebMessageAsJson is null) return;

            Message<object>? message = JsonConvert.DeserializeObject<Message<object>>(e.WebMessageAsJson);

            if (message is null) return;
            _logger.Log(LogLevel.Information, "post message received with {action} action", message.action);
            // Safe to cast here because WebMessageReceived is raised by CoreWebView2.
            var webViewCore = (CoreWebView2)sender;
            switch (message.action)
            {
                case EAction.Initials:
                    WebViewReceiveInitialsMessage(message);
                    break;
                case EAction.IsMesh:
                    WebViewReceiveMeshCheckMessage(webViewCore);
                    break;
                case EAction.SendMesh:
                    WebViewReceiveSendMesh(message, webViewCore);
                    break;
                case EAction.Ordering:
                    WebViewReceiveIsOrderingMessage(message);
                    break;
                case EAction.OrderInfo:
                    ReceiveOrderInfoMessage(webViewCore);
                    break;
                case EAction.OrderOK:
                    WebViewReceiveOrderOK();
                    break;
                case EAction.OrderError:
                    WebViewReceiveOrderError();
                    break;
                case EAction.OrderClose:
                    WebViewReceiveOrderClose();
                    break;
                case EAction.ReturnToServicesPage:
                    ReceiveReturnToServicesPageMessage(webViewCore);
                    break;
                case EAction.ApplicationInfo:
                    WebViewReceiveApplicationInfoMessage(webViewCore);
                    break;
                case EAction.ReferralSharingInfo:
                    WebViewReceiveReferralSharingInfoMessage(webViewCore);
                    break;
                case EAction.ShareWithReferral:
                    WebViewReceiveShareWithReferralMessage(message);
                    break;
                case EAction.SharingCancelled:
                    WebViewReceiveSharingCancelledMessage();
                    break;
                default:
                    // Actions not listed here are logged and produce no reply.
                    _logger.Log(LogLevel.Error, "Unknown or invalid post message received");
                    break;
            }
        }

        /// <summary>
        /// Clears _isOrdering so that closing no longer prompts, then sends the order fields
        /// gathered from the last Ordering message.
        /// </summary>
        private void WebViewReceiveOrderOK()
        {
            _isOrdering = false;
            CaseInformation caseInfo = new CaseInformation
            {
                IsReferralSharing = false,
                CaseId = _caseId,
                PartnerCode = _partnerCode,
                ServiceName = _serviceName,
                UserOid = _userOid
            };
            // Task.Run keeps SendDataAsync's awaits off the UI context so that GetResult can block
            // without deadlocking; the window stays unresponsive until the send completes, and any
            // exception surfaces here.
            Task.Run(() => DataCollectorHelper.SendDataAsync(_logger, _inputArgFile, caseInfo, _settings)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Ends the order state without sending any data.
        /// </summary>
        private void WebViewReceiveOrderError()
        {
            _isOrdering = false;
        }

        private void WebViewReceiveOrderClose()
        {
            App.Current.ShutdownApp(EExitCode.Ok);
        }

        /// <summary>
        /// Navigates only after the user confirms; with _language "de-DE" the target is the base
        /// URL plus "/services?lng=de-DE".
        /// </summary>
        private void ReceiveReturnToServicesPageMessage(CoreWebView2 webViewCore)
        {
            ExitDialog exitMessageDialog = new ExitDialog() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            exitMessageDialog.ShowDialog();

            if (exitMessageDialog.DialogResult.Equals(true))
            {
                string url = _baseUrl + "/services";
                url = (_language != null) ? url+"?lng=" + _language : url;
                webViewCore.Navigate(url);
            }
        }

        private void WebViewReceiveIsOrderingMessage(Message<object> message)
        {
            // A null payload becomes an empty string, which deserializes to null; the error is
            // then logged and the previous ordering state is kept.
            var payload = JsonConvert.DeserializeObject<IsOrderingPayload>(message?.payload?.ToString() ?? string.Empty);
            if (payload == null)
            {
                _logger.LogError("Failed to get ordering information.");
                return;
            }
            _isOrdering = payload.IsOrdering;
            _partnerCode = payload.PartnerCode;
            _serviceName = payload.ServiceName;
            _userOid = payload.UserOid;
        }

        private void WebViewReceiveInitialsMessage(Message<object> message)
        {
            // A string payload yields its raw text; a missing payload sets Initials to null.
            Initials = message?.payload?.ToString();
        }

        private void WebViewReceiveMeshCheckMessage(CoreWebView2 webViewCore)
        {
            // Without input data, no reply is posted at all.
            var data = _inputArgFile?.Data;
            if (data == null)
            {
                return;
            }
            Message<object> messageMesh = new Message<object>()
            {
                action = EAction.IsMesh,
                payload = new { isMesh = false, reason = "No mesh data has been selected." }
            };
            // All returns true for an empty array, so the length check only states that case
            // explicitly.
            if (data.Length == 0 || data.All(f => f.Metadata?.Type != EFileType.Mesh))
            {
                webViewCore.PostWebMessageAsJson(JsonConvert.SerializeObject(messageMesh));
            }
            else if (data.Count(f => f?.Metadata?.Type == EFileType.Mesh) > 1)
            {
                messageMesh.payload = new
                {
                    isMesh = false,
                    reason = "Labs exchange manages ONE mesh data ONLY per transfer."
                };
                webViewCore.PostWebMessageAsJson(JsonConvert.SerializeObject(messageMesh));
            }
            else
            {
                // Exactly one mesh exists here; it is stored for a later SendMesh.
                _meshFile = Array.Find(data, f => f?.Metadata?.Type == EFileType.Mesh);
                messageMesh.payload = new { isMesh = true, reason = "" };
                webViewCore.PostWebMessageAsJson(JsonConvert.SerializeObject(messageMesh));
            }
        }

        private void ReceiveOrderInfoMessage(CoreWebView2 webViewCore)
        {
            // Order info is sent only when the patient id is non-empty; otherwise the page
            // receives an error payload.
            if (!string.IsNullOrEmpty(_inputArgFile?.Patient?.Id))
            {
                var metadataList = new List<OrderFileMetadata>();
                foreach (var file in _inputArgFile.Data)
                {
                    // CBCT files also report slice count and acquisition date; every other type
                    // reports only type, name and size.
                    if (file.Metadata.Type.Equals(EFileType.CBCT))
                    {
                        OrderCBCTMetadata? metadata = new OrderCBCTMetadata
                        {
                            Type = file.Metadata.Type.ToString()??string.Empty,
                            FileName = file.Metadata.FileName,
                            FileSize = file.Metadata.FileSize,
                            NumberOfSlices = file.Metadata.Number,
                            AcquisitionDate = file.Metadata.AcquisitionDate
                        };
                        metadataList.Add(metadata);
                    }
                    else
                    {
                        OrderFileMetadata metadata = new OrderFileMetadata
                        {
                            Type = file.Metadata.Type.ToString()??string.Empty,
                            FileName = file.Metadata.FileName,
                            FileSize = file.Metadata.FileSize,
                        };
                        metadataList.Add(metadata);
                    }

                }

                // FilesMetadata and CaseMetadata are embedded as camelCase JSON strings, so the
                // page receives text it must parse again. A missing CaseMetadata is sent as "{}".
                Message<object> message = new Message<object>()
                {
                    action = EAction.OrderInfo,
                    payload = new OrderInfoPayload
                    {
                        CaseId = _caseId,
                        Patient = new PatientOutput(_inputArgFile.Patient),
                        FilesMetadata = JsonConvert.SerializeObject(metadataList,
                                                                new JsonSerializerSettings
                                                                {
                                                                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                                                                }),
                        CaseMetadata = _inputArgFile.CaseMetadata != null ? JsonConvert.SerializeObject(_inputArgFile.CaseMetadata,
                                                                    new JsonSerializerSettings
                                                                    {
                                                                        ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                                                                    }) : "{}",
                        CSILicense = _inputArgFile.LicenseKey
                    }
                };
                webViewCore.PostWebMessageAsJson(JsonConvert.SerializeObject(message));
            }
            else
            {
                _logger.Log(LogLevel.Error, "Failed to provide order information: patient id is missing.");
                var messageWithoutInfo = new Message<object>()
                {
                    action = EAction.OrderInfo,
                    payload = new OrderInfoPayload
                    {
                        Message = "Error: No order info available."
                    }
                };
                webViewCore.PostWebMessageAsJson(JsonConvert.SerializeObject(messageWithoutInfo));
            }
        }

        private void WebViewReceiveSendMesh(Message<object> message, CoreWebView2 webViewCore)
        {
            // The lab and token come from the page; if the payload is missing, null values are
            // passed on to CreateXml.
            var sendMeshInfo = JsonConvert.DeserializeObject<SendMeshPayload>(message?.payload?.ToString() ?? string.Empty);
            var udfPath = GetUDFPath();

            CreateDirectory(udfPath + "/temp");
            // A timestamp in the form yyyy_MM_dd_H_mm_ss keeps file names distinct per second.
            string path = udfPath + "/temp/cs_connect_plugin_" + DateTime.Now.ToString("yyyy_MM_dd_H_mm_ss") + ".xml";
            CSConnectHelper.CreateXml(path, _inputArgFile?.Patient, _meshFile, sendMeshInfo?.lab, sendMeshInfo?.token, _logger);
            string csConnectPluginInstallDir = RegistryKeyHelper.GetFromRegistryKey(_settings?.CSConnectPluginRegistryKeyPath, _settings?.CsConnectPluginInstallDirKey, null) ?? "";
            string target = RegistryKeyHelper.GetFromRegistryKey(_settings?.CSConnectPluginRegistryKeyPath, _settings?.CsConnectPluginTargetKey, null) ?? "";
            // The executable path is the install directory concatenated directly with the target,
            // so one of them must supply the path separator.
            int? exitCode = CSConnectHelper.CallProcess(path, csConnectPluginInstallDir + target, _logger);

            // When no exit code is returned, the page receives no SendMesh reply.
            if (exitCode != null)
            {
                Message<object> messageMesh = new Message<object>()
                {
                    action = EAction.SendMesh,
                    payload = exitCode
                };
                webViewCore.PostWebMessageAsJson(JsonConvert.SerializeObject(messageMesh));
            }

        }

        private void WebViewReceiveApplicationInfoMessage(CoreWebView2 webViewCore)
        {
            var message = new Message<object>()
            {
                action = EAction.ApplicationInfo,
                payload = new ApplicationInfoPayload() { SharingMode = _inputArgFile != null ? _inputArgFile.SharingMode : default(ESharingMode) }
            };
            webViewCore.PostWebMessageAsJson(JsonConvert.SerializeObject(message));
        }

        private void WebViewReceiveReferralSharingInfoMessage(CoreWebView2 webViewCore)
        {
            // Without a patient, this request is silently ignored.
            if (_inputArgFile?.Patient is not null)
            {
                var message = new Message<object>()
                {
                    action = EAction.ReferralSharingInfo,
                    payload = new ReferralSharingInfoPayload
                    {
                        Patient = new PatientOutput(_inputArgFile.Patient),
                        LicenseKey = _inputArgFile.LicenseKey,

                        CaseId = _caseId
                    }
                };
                webViewCore.PostWebMessageAsJson(JsonConvert.SerializeObject(message));
            }
        }

        private void WebViewReceiveShareWithReferralMessage(Message<object> message)
        {
            // Only the referral data is filled in, so CaseId and the partner fields stay null for
            // this send, which blocks the UI just as OrderOK does.
            var payload = JsonConvert.DeserializeObject<ReferralSharing>(message?.payload?.ToString() ?? string.Empty);
            CaseInformation caseInfo = new CaseInformation
            {
                IsReferralSharing = true,
                ReferralSharing = payload
            };
            Task.Run(() => DataCollectorHelper.SendDataAsync(_logger, _inputArgFile, caseInfo, _settings)).GetAwaiter().GetResult();
        }

        private void WebViewReceiveSharingCancelledMessage()
        {
            // Exits without the confirmation dialog that Closing shows.
            App.Current.ShutdownApp(EExitCode.OperationCancelled);
        }

        private void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        /// <summary>
        /// With no input path, _inputArgFile stays null. Read or parse errors are logged in full
        /// and the app is shut down with FileLoadingFail.
        /// </summary>
        private void InitInputFileLoad()
        {
            try
            {
                if (App.Current.InputFilePath == null)
                {
                    return;
                }
                _inputArgFile = JsonConvert.DeserializeObject<InputArgFile>(File.ReadAllText(App.Current.InputFilePath));
                _logger.Log(LogLevel.Information, "Input file has been loaded");
            }
            catch (Exception e)
            {
                _logger.Log(LogLevel.Error, "{Exception}", e.ToString());
                App.Current.ShutdownApp(EExitCode.FileLoadingFail);
            }
        }

        private void CreateDirectory(string path)
        {
            if (!System.IO.Directory.Exists(path))
            {
                // Also creates any missing parent folders.
                System.IO.Directory.CreateDirectory(path);
            }
        }

    }
}
