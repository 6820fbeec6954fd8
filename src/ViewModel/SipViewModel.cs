/*
 * Backs the SIP settings screen with bindable properties that the view reads and edits.
 * RefreshData copies a stored SipSetting into those properties, and it picks the transport entry
 * by key from a fixed TCP/UDP/TLS list. SaveCommand runs Save, which validates the proxy address
 * and screen name and stops at the first problem. When the values pass, Save stores a trimmed
 * SipSetting, unregisters from the SDK, and registers again with either the proxy's domain address
 * or the local IP address. The proxy field's error styling is shared state: both the
 * ProxyServerAddress setter and Save switch ProxyServerAddressBorderBrush and
 * ProxyServerAddressTag between the normal and error values.
 */
using EasyVideoWin.CustomControls;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.SdkWrapper;
using System;
using System.Collections.ObjectModel;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace EasyVideoWin.ViewModel
{
    class SipViewModel : ViewModelBase
    {
        /// <summary>
        /// The text in theBorderBrush of the server's TextBlock when in normal status
        /// </summary>
        private static readonly string CONTENT_BORDER_NORMAL_COLOR = "#abadb3";
        /// <summary>
        /// The text in theBorderBrush of the server's TextBlock when the user has input a invalid value
        /// </summary>
        private static readonly string ERROR_PROMPT_COLOR = "#f14d4d";
        /// <summary>
        /// The tips on the SIP Setting UI
        /// </summary>
        private static readonly string SIP_SERVER_TIP = LanguageUtil.Instance.GetValueByKey("SIP_SERVER");
        /// <summary>
        /// The tips of SIP Server address when the user input a invalid value
        /// </summary>
        private static readonly string SIP_SERVER_ERROR_TIP = LanguageUtil.Instance.GetValueByKey("INPUT_SERVER_IPADDRESS");

        /// <summary>
        /// Defaults to true, so the registration fields are visible until RefreshData loads the
        /// stored flag.
        /// </summary>
        private bool _enableRegistration = true;
        private ObservableCollection<TransportProtocol> _transportProtocolSource = null;
        /// <summary>
        /// The proxy field starts in the normal state, with the normal border and the normal tip.
        /// </summary>
        private string _proxyServerAddressBorderBrush = CONTENT_BORDER_NORMAL_COLOR;
        private string _proxyServerAddressTag = SIP_SERVER_TIP;

        public SipViewModel()
        {
            // Save ignores the command parameter and reads only this view model's properties.
            SaveCommand = new RelayCommand(Save);
        }

        public RelayCommand SaveCommand { get; set; }

        private string _screenName;
        public string ScreenName
        {
            get
            {
                return _screenName;
            }
            set
            {
                _screenName = value;
                OnPropertyChanged("ScreenName");
            }
        }

        /*Cisco CUCM Register*/

        public Visibility SipRegistrationInfoVisibility
        {
            // This property has no setter or field of its own, so the view learns of changes only
            // through the EnableRegistration setter.
            get { return EnableRegistration ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool EnableRegistration
        {
            get { return _enableRegistration; }
            set
            {
                _enableRegistration = value;
                OnPropertyChanged("EnableRegistration");
                // Also raised here because SipRegistrationInfoVisibility is derived from
                // EnableRegistration and would otherwise keep its old value in the view.
                OnPropertyChanged("SipRegistrationInfoVisibility");
            }
        }

        private string _proxyServerAddress;
        public string ProxyServerAddress
        {
            get
            {
                return _proxyServerAddress;
            }
            set
            {
                if (!string.IsNullOrEmpty(_proxyServerAddress)&&"" == value)
                {
                    ProxyServerAddressBorderBrush = ERROR_PROMPT_COLOR;
                    ProxyServerAddressTag = SIP_SERVER_ERROR_TIP;
                } else {
                    ProxyServerAddressBorderBrush = CONTENT_BORDER_NORMAL_COLOR;
                    ProxyServerAddressTag = SIP_SERVER_TIP;
                }
                // The field is assigned after the check, because the check compares the new value
                // with the old one.
                _proxyServerAddress = value;               
                OnPropertyChanged("ProxyServerAddress");
            }
        }

        public string ProxyServerAddressBorderBrush
        {
            get
            {
                return _proxyServerAddressBorderBrush;
            }
            set {
                _proxyServerAddressBorderBrush = value;
                OnPropertyChanged("ProxyServerAddressBorderBrush");
            }
        }

        public string ProxyServerAddressTag
        {
            get
            {
                return _proxyServerAddressTag;
            }
            set {
                _proxyServerAddressTag = value;
                OnPropertyChanged("ProxyServerAddressTag");
            }
        }

        private string _domain;
        public string Domain
        {
            get
            {
                return _domain;
            }
            set
            {
                _domain = value;
                OnPropertyChanged("Domain");
            }
        }

        /*Cisco VCS Register*/
        private string _signInAddress;
        public string SignInAddress
        {
            get
            {
                return _signInAddress;
            }
            set
            {
                _signInAddress = value;
                OnPropertyChanged("SignInAddress");
            }
        }

        private string _authenticationUserName;
        public string AuthenticationUserName
        {
            get
            {
                return _authenticationUserName;
            }
            set
            {
                _authenticationUserName = value;
                OnPropertyChanged("AuthenticationUserName");
            }
        }

        private string _authenticationPassword;
        public string AuthenticationPassword
        {
            get
            {
                return _authenticationPassword;
            }
            set
            {
                _authenticationPassword = value;
                OnPropertyChanged("AuthenticationPassword");
            }
        }

        private TransportProtocol _selectedTransportProtocol;
        public TransportProtocol SelectedTransportProtocol
        {
            get
            {
                return _selectedTransportProtocol;
            }
            set
            {
                _selectedTransportProtocol = value;
                OnPropertyChanged("SelectedTransportProtocol");
            }
        }

        public ObservableCollection<TransportProtocol> TransportProtocolSource
        {
            get
            {
                // Built once on first access and then reused, so the item that RefreshData assigns
                // to SelectedTransportProtocol is the same instance the view's list holds.
                if (_transportProtocolSource == null)
                {
                    _transportProtocolSource = new ObservableCollection<TransportProtocol>(){
                        new TransportProtocol(){ Key="TCP", Label="TCP"},
                        new TransportProtocol(){ Key="UDP", Label="UDP"},
                        new TransportProtocol(){ Key="TLS", Label="TLS"}
                               };
                }
                return _transportProtocolSource;
            }
        }

        public void RefreshData()
        {
            SipSetting config = Utils.GetSipSetting();
            string transportProtocolKey = config.TransportProtocol;
            // An empty stored key selects the first entry, TCP. A key that matches no entry leaves
            // the current selection unchanged.
            if ("" == transportProtocolKey)
            {
                SelectedTransportProtocol = TransportProtocolSource[0];
            }
            else
            {
                foreach (TransportProtocol item in TransportProtocolSource)
                {
                    if (item.Key == transportProtocolKey)
                    {
                        SelectedTransportProtocol = item;
                        break;
                    }
                }
            }
            // Assigned through the property setters, so each one raises its change notification
            // for the view.
            ScreenName = config.ScreenName;

            /*Cisco CUCM Register*/
            EnableRegistration = config.EnableRegistration;
            // Going through the setter runs the error-state logic. A refresh that loads "" after a
            // non-empty address shows the error state at once, while the first load of "" does
            // not.
            ProxyServerAddress = config.ProxyServerAddress;
            Domain = config.Domain;

            /*Cisco VCS Register*/
            SignInAddress = config.SignInAddress;
            AuthenticationUserName = config.AuthenticationUserName;
            AuthenticationPassword = config.AuthenticationPassword;
        }

        private void Save(object parameter)
        {
            // An empty proxy address blocks saving only when registration is enabled. In that case
            // only the field is marked, with no dialog.
            if (EnableRegistration)
            {
                if ("" == ProxyServerAddress)
                {
                    ProxyServerAddressBorderBrush = ERROR_PROMPT_COLOR;
                    ProxyServerAddressTag = SIP_SERVER_ERROR_TIP;
                    return;
                }
            }

            // The length limit and the character check apply to the trimmed name.
            // INVALID_SCREEN_NAME_CHAR matches any double quote, '<' or '>'.
            string screenName = ScreenName.Trim();
            const string INVALID_SCREEN_NAME_CHAR = "[\"<>]+";
            // For example, a 65-character name after trimming shows the length dialog, and nothing
            // is saved or registered.
            if (screenName.Length > 64)
            {
                MessageBoxTip msgBox = new MessageBoxTip();
                msgBox.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                    LanguageUtil.Instance.GetValueByKey("SCREEN_NAME_MAX_LENGTH"),
                    LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                msgBox.Owner = Application.Current.MainWindow;
                msgBox.ShowDialog();
            }
            else if (Regex.IsMatch(screenName, INVALID_SCREEN_NAME_CHAR))
            {
                MessageBoxTip msgBox = new MessageBoxTip();
                msgBox.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                    LanguageUtil.Instance.GetValueByKey("SCREEN_NAME_INCORRECT_PROMPT"),
                    LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                msgBox.Owner = Application.Current.MainWindow;
                msgBox.ShowDialog();
            }
            else
            {
                // Every stored string is trimmed. The transport comes from the selected entry's
                // Key.
                SipSetting config = new SipSetting {
                                                TransportProtocol = SelectedTransportProtocol.Key.Trim(),
                                                ScreenName = screenName,
                                                EnableRegistration = EnableRegistration,
                                                ProxyServerAddress = ProxyServerAddress.Trim(),
                                                Domain = Domain.Trim(),
                                                SignInAddress = SignInAddress.Trim(),
                                                AuthenticationUserName = AuthenticationUserName.Trim(),
                                                AuthenticationPassword = AuthenticationPassword.Trim()
                                            };

                string domainAddress = "";
                // The address must pass Utils.isDomainAddressValid before anything is stored. The
                // domainAddress it returns is the server passed to sipRegister when registration
                // is enabled.
                if (!Utils.isDomainAddressValid(ProxyServerAddress, out domainAddress))
                {
                    MessageBoxTip msgBox = new MessageBoxTip();
                    msgBox.Owner = Application.Current.MainWindow;
                    msgBox.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                        LanguageUtil.Instance.GetValueByKey("SERVER_IPADDRESS_ERROR"),
                        LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                    msgBox.ShowDialog();
                }
                else
                {
                    // The setting is stored before the SDK calls, so it is kept whichever
                    // registration path runs next.
                    Utils.SaveSipSetting(config);
                    LoginManager.Instance.IsNeedUrlJoinConf = false;
                    // The current registration is dropped first, so the sipRegister call below
                    // applies the new settings.
                    SdkWrapper.SdkWrapper.Instance.sipUnRegister();
                    if (config.EnableRegistration)
                    {
                        // An empty screen name falls back to the authentication user name for the
                        // registered display name. The stored setting keeps the empty name.
                        if(string.IsNullOrEmpty(screenName))
                        {
                            screenName = config.AuthenticationUserName;
                        }
                        SdkWrapper.SdkWrapper.Instance.sipRegister(domainAddress, screenName, config.AuthenticationUserName, config.AuthenticationPassword, config.TransportProtocol);
                    }
                    else
                    {
                        // Without registration, sipRegister gets an empty server and empty
                        // password, with the local IP address as the user name. The IP address is
                        // also used as the display name when none is set.
                        string ipAddress = Utils.getSystemIPAddress();
                        if(string.IsNullOrEmpty(screenName))
                        {
                            screenName = ipAddress;
                        }
                        SdkWrapper.SdkWrapper.Instance.sipRegister("", screenName, ipAddress, "", config.TransportProtocol);
                    }

                    // Shown once the SDK calls return; no result from sipRegister is read here.
                    MessageBoxTip saveSuccessTip = new MessageBoxTip();
                    saveSuccessTip.Owner = Application.Current.MainWindow;
                    saveSuccessTip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"), 
                        LanguageUtil.Instance.GetValueByKey("SAVE_SUCCESSFULLY"), 
                        LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                    saveSuccessTip.ShowDialog();
                }
            }
        }
    }
}
