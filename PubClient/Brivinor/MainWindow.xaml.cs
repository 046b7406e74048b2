/*
 * Drives the pairing of this client with a clinic as a chain of steps tracked by
 * AuthenticationStatus. The steps are an OIDC login through AuthWindow, API discovery with the
 * resulting access token, loading the account's clinics, an optional clinic choice, and finally
 * the pairing call whose result is saved. The window hides itself once its content is first
 * rendered and shows the login window; the login starts only when that window reports its WebView
 * is ready. Each step stores what later steps need in _loginResult, _discoveryResponse and
 * SelectedClinic, then moves AuthenticationStatus on.
 */
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using PubClient.Brivinor.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;


namespace PubClient.Brivinor
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backs AuthenticationStatus; a new window starts at Authenticating.
        /// </summary>
        public static readonly DependencyProperty AuthenticationStatusProperty =
            DependencyProperty.Register(nameof(AuthenticationStatus), typeof(BrivinorAuthStatus), typeof(MainWindow),
                new PropertyMetadata(BrivinorAuthStatus.Authenticating));

        private LoginResult _loginResult;

        private DiscoveryResponse _discoveryResponse;

        private AuthWindow _authWindow;


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the caller's name when none is passed; the setters below pass
        /// their names explicitly.
        /// </summary>
        internal void OnPropertyChanged([CallerMemberName]string propName = "")
        {
            if(PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        public ObservableCollection<Clinic> Clinics { get; set; }

        private bool PairingFinished { get; set; }
        public BrivinorAuthStatus AuthenticationStatus
        {
            get { return (BrivinorAuthStatus)GetValue(AuthenticationStatusProperty); }
            set { SetValue(AuthenticationStatusProperty, value); }
        }

        private Clinic _selectedClinic;
        public Clinic SelectedClinic
        {
            get { return _selectedClinic; }
            set
            {
                _selectedClinic = value;
                OnPropertyChanged("SelectedClinic");
                // Only a non-null selection marks the choice as valid; assigning null leaves
                // IsSelectedClinicValid as it was.
                if (value != null)
                    IsSelectedClinicValid = true;
            }
        }



        private bool _isSelectedClinicValid;
        public bool IsSelectedClinicValid
        {
            get { return _isSelectedClinicValid; }
            set
            {
                _isSelectedClinicValid = value;
                OnPropertyChanged("IsSelectedClinicValid");
            }
        }




        public MainWindow()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ContentRendered is on the window's PresentationSource, so the login window is opened
            // only after this one has been drawn.
            PresentationSource source = PresentationSource.FromVisual((System.Windows.Media.Visual)sender);

            //subscribe to the event
            source.ContentRendered += MainWindow_ContentRendered;
        }

        private void Window_Closed(object? sender, EventArgs e)
        {
            // Both the hidden state during login and the PairingFinished flag keep a close from
            // being reported as a cancellation; both operands are evaluated, since & is used.
            if (!PairingFinished & this.Visibility != Visibility.Hidden)
            {
                Utils.ShutDown(AuthExitCode.OPERATION_CANCELED);
            }

        }

        private async void AuthWindow_AuthWindowLoadedAsync(object? sender, EventArgs e)
        {

            // Unsubscribed first so the login flow runs only once for this window.
            _authWindow.AuthWindowLoaded -= AuthWindow_AuthWindowLoadedAsync;
          
            // Endpoints are built from the authority, e.g. {authority}/oauth2/token, instead of
            // being discovered; with the signature and key-set requirements off and LoadProfile
            // false, the client needs no key set or user-info call.
            var options = new OidcClientOptions
            {
                ProviderInformation = new ProviderInformation()
                {
                    IssuerName = App.Current.appConfig.BrivinorIdentityAuthority,
                    AuthorizeEndpoint = App.Current.appConfig.BrivinorIdentityAuthority + "/oauth2/authorize",
                    TokenEndpoint = App.Current.appConfig.BrivinorIdentityAuthority + "/oauth2/token",
                    EndSessionEndpoint = App.Current.appConfig.BrivinorIdentityAuthority + "/oauth2/logout",
                },                  
                ClientId = App.Current.appConfig.BrivinorClientId,
                ClientSecret = EncryptionHelper.Decrypt(App.Current.appConfig.BrivinorParameter),
                Scope = App.Current.appConfig.BrivinorScope,
                RedirectUri = App.Current.appConfig.BrivinorRedirectUri,
                Browser = _authWindow,
                LoadProfile=false,
                Policy = new Policy()
                {
                    RequireIdentityTokenSignature = false,
                    Discovery = new DiscoveryPolicy()
                    {
                        RequireKeySet = false
                    }

                }
            };
            // Because Browser is _authWindow, LoginAsync drives that window through its
            // InvokeAsync.
            OidcClient oidcClient = new(options);
            try
            {
                // Adds loginPage=brivinor_app_login.jsp to the authorize request sent through the
                // browser.
                var loginRequest = new LoginRequest()
                {
                    FrontChannelExtraParameters = new IdentityModel.Client.Parameters() { { "loginPage", "brivinor_app_login.jsp" } }
                };
                _loginResult = await oidcClient.LoginAsync(loginRequest);
            }
            catch (Exception ex)
            {
                // Exceptions from the login are treated like a token error, not a cancellation.
                Utils.Log("ERROR: " + ex.Message);
                Utils.ShutDown(AuthExitCode.ACQUIRE_TOKEN_ERROR);
                return;
            }

            if (_loginResult.IsError)
            {
                // UserCancel is the only error mapped to the cancellation exit code; any other
                // error is logged first.
                if (_loginResult.Error == "UserCancel")
                {
                    Utils.ShutDown(AuthExitCode.OPERATION_CANCELED);
                    return;
                }
                else
                {
                    Utils.Log("ERROR: " + _loginResult.Error);

                    Utils.ShutDown(AuthExitCode.ACQUIRE_TOKEN_ERROR);
                    return;
                }
            }


            // A successful login only moves on to Discovering; the token stays in _loginResult for
            // the later calls.
            AuthenticationStatus = BrivinorAuthStatus.Discovering;
        }

        private void MainWindow_ContentRendered(object? sender, EventArgs e)
        {
            //unsubscribe from event
            PresentationSource source = (PresentationSource)sender;
            source.ContentRendered -= MainWindow_ContentRendered;

           
            _authWindow = new AuthWindow();
            _authWindow.AuthWindowLoaded += AuthWindow_AuthWindowLoadedAsync;
            _authWindow.Show();
            // Hidden while the login runs; the redirect handler in AuthWindow makes it visible
            // again.
            this.Visibility = Visibility.Hidden;

        }

        private async void Discovering_LoadedAsync(object sender, RoutedEventArgs e)
        {
            // Discovery needs the access token from the login step; only the first returned API is
            // used later, so it must carry both Domain and Path.
            _discoveryResponse = await ApiClient.DiscoveryAsync(_loginResult.AccessToken);
            if (_discoveryResponse == null || _discoveryResponse.APIs.Count < 1 ||
                string.IsNullOrEmpty(_discoveryResponse.APIs.FirstOrDefault().Domain) ||
                string.IsNullOrEmpty(_discoveryResponse.APIs.FirstOrDefault().Path))
            {
                Utils.Log("ERROR: Discovery failed, mandatory information are missing.");
                Utils.ShutDown(AuthExitCode.DISCOVERY_ERROR);
            }
            AuthenticationStatus = BrivinorAuthStatus.LoadingClinics;
        }

        private async void LoadingClinics_LoadedAsync(object sender, RoutedEventArgs e)
        {
            // The clinics are fetched from the first discovered API with the same access token.
            List<Clinic> clinics = await ApiClient.GetClinicsAsync(_loginResult.AccessToken, _discoveryResponse.APIs.FirstOrDefault());
            Clinics = clinics == null ? null : new ObservableCollection<Clinic>(clinics);
            if (Clinics != null && Clinics.Count != 0)
            {
                // Two or more clinics, e.g. three, lead to SelectClinic for the user to pick;
                // exactly one is selected automatically and only needs confirming.
                if (Clinics.Count > 1)
                    AuthenticationStatus = BrivinorAuthStatus.SelectClinic;
                else
                {
                    SelectedClinic = Clinics.First();
                    AuthenticationStatus = BrivinorAuthStatus.ConfirmClinic;
                }    
            }
            else
            {
                // A null result and an empty list are both treated as a pairing failure.
                Utils.Log("ERROR: Clinic pairing failed.");
                Utils.ShutDown(AuthExitCode.CLINIC_PAIRING_ERROR);
            }
        }



        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            // Confirming a clinic only changes the status; the pairing call runs in
            // PairingClinic_LoadedAsync.
            AuthenticationStatus = BrivinorAuthStatus.PairingClinic;
        }
 
        private async void PairingClinic_LoadedAsync(object sender, RoutedEventArgs e)
        {
            // Pairs by the selected clinic's AccountId, so SelectedClinic must be set before this
            // step.
            PairResponse? pairResponse = await ApiClient.PairWithClinicAsync(new PairRequest() { AccountId = SelectedClinic.AccountId },
                                                                            _loginResult.AccessToken, _discoveryResponse.APIs.FirstOrDefault());
            // Set before the outcome is known, so that closing the window from here on is never
            // turned into a cancellation exit.
            PairingFinished = true;
            if (pairResponse != null)
            {
                // The pairing response, clinic, discovery data and resource name are saved
                // together; the app exits with OK only if that write succeeds.
                if (!AuthInfo.SaveLoginResult(pairResponse, SelectedClinic, _discoveryResponse, App.Current.resourceName))
                {
                    Utils.Log("ERROR: Write briviNor authentication result failed.");
                    Utils.ShutDown(AuthExitCode.ACCESS_AUTH_FILE_ERROR);
                }
                else
                {
                    Utils.Log("Application stop.");
                    Utils.ShutDown(AuthExitCode.OK);
                }
                    
            }
            else
            {
                Utils.Log("ERROR: Clinic pairing failed.");
                // A missing pairing response ends with the token error code and is logged as a
                // pairing failure.
                Utils.ShutDown(AuthExitCode.ACQUIRE_TOKEN_ERROR);
            }  
        }
    }
}
