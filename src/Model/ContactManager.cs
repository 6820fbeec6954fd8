/*
 * Keeps the signed-in user's contact list and converts server user and contact records into
 * bindable objects. Login status changes from LoginManager drive the list: logging in starts a
 * background fetch through RcmApiManager whose result replaces the stored collection, and logging
 * out announces a clear. AddContact and DeleteContact call the server first. On success they edit
 * the stored collection on the UI dispatcher, then raise ContactListChanged with a name saying
 * what happened. User lookups either query the server directly or, in GetUserDataByCallNumber,
 * search a lazily filled cache of all users that ClearWebCastUserList resets.
 */
using EasyVideoWin.Helpers;
using EasyVideoWin.Model.RcmModel;
using EasyVideoWin.SdkWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EasyVideoWin.Model.RcmModel.RcmRest;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace EasyVideoWin.Model
{
    /// <summary>
    /// Bindable view of a server user. Only canAddContact raises PropertyChanged; the other
    /// properties are plain and are filled once by ConvertUserRest2WebCastUserData.
    /// </summary>
    public class WebCastUserData : INotifyPropertyChanged
    {
        public string email { get; set; }
        public string telephone { get; set; }
        public string cellphone { get; set; }
        public string vmr { get; set; }
        public string sipAuthName { get; set; }
        public bool passwordModifiedByUser { get; set; }
        public int company { get; set; }
        public string callNumber { get; set; }
        public string sipUserName { get; set; }
        public string sipPassword { get; set; }
        public string description { get; set; }
        public string imageURL { get; set; }
        public Boolean systemmanager { get; set; }
        public int status { get; set; }
        public string password { get; set; }
        public string name { get; set; }
        public int id { get; set; }
        public long lastModifiedTime { get; set; }
        public string displayName { get; set; }
        public string companyShortName { get; set; }
        public int endpointId { get; set; }

        private bool _canAddContact;
        /// <summary>
        /// True when this user's id matched no contact's userId at conversion time. It is not
        /// recomputed when the contact list changes later.
        /// </summary>
        public bool canAddContact
        {
            get { return _canAddContact; }
            set
            {
                _canAddContact = value;
                OnPropertyChanged("canAddContact");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Bindable view of a contact record. Only imageURL raises PropertyChanged, and name gets a
    /// localized suffix when the contact is the logged-in user.
    /// </summary>
    public class WebCastContactData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int ownerId
        {
            get; set;
        }
        public int userId
        {
            get; set;
        }
        public string email
        {
            get; set;
        }
        public string telephone
        {
            get; set;
        }
        public string cellphone
        {
            get; set;
        }
        public string h323ConfNumber
        {
            get; set;
        }
        public string pstn
        {
            get; set;
        }
        public string sipConfNumber
        {
            get; set;
        }
        private string _imageURL;
        public string imageURL
        {
            get
            {
                return _imageURL;
            }
            set
            {
                _imageURL = value;
                OnPropertyChanged("imageURL");
            }
        }

        public string callNumber
        {
            get; set;
        }
        public string userName
        {
            get; set;
        }
        public string status
        {
            get; set;
        }
        public string name
        {
            get; set;
        }
        public int id
        {
            get; set;
        }
        public long lastModifiedTime
        {
            get; set;
        }
        public string recording
        {
            get; set;
        }
        public void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


    /// <summary>
    /// Singleton. _contactList stays null until the first contacts fetch completes, and each later
    /// fetch replaces it with a new collection.
    /// </summary>
    class ContactManager : INotifyPropertyChanged
    {
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static ContactManager _instance = new ContactManager();
        public static ContactManager Instance => _instance;

        /// <summary>
        /// Cache of all users for call-number lookups. Null means not loaded, so the next lookup
        /// fetches it from the server.
        /// </summary>
        ObservableCollection<WebCastUserData> _webCastUserList = null;
        private ObservableCollection<WebCastContactData> _contactList;
        private BackgroundWorker _fetchContactsWorker = null;
        /// <summary>
        /// Subscribing here means login changes are observed from the moment the singleton is
        /// created, which also forces LoginManager.Instance to be created.
        /// </summary>
        public ContactManager()
        {
            LoginManager.Instance.PropertyChanged += onLoginMgrPropertyChanged;
        }

        private void CancelFetchContactsWorker()
        {
            if (_fetchContactsWorker != null && _fetchContactsWorker.WorkerSupportsCancellation)
            {
                _fetchContactsWorker.CancelAsync();
                // The cancelled fetch is no longer the current one, so its completion is dropped.
                _fetchContactsWorker = null;
            }
        }

        /// <summary>
        /// Reacts only to CurrentLoginStatus. Logging out tells listeners to clear. Logging in
        /// starts a new fetch after cancelling the old one. FetchContacts never checks the cancel
        /// flag, so a superseded fetch still runs to the end, but its completion neither stores
        /// the list nor announces a refresh.
        /// </summary>
        private void onLoginMgrPropertyChanged(object sender, PropertyChangedEventArgs arg)
        {
            if ("CurrentLoginStatus" != arg.PropertyName)
            {
                return;
            }

            // Both checks read LoginManager's current status rather than the event args, so they
            // follow whatever status holds when the handler runs. Any other status leaves the list
            // alone.
            if (LoginManager.Instance.CurrentLoginStatus == LoginStatus.NotLogin)
            {
                CancelFetchContactsWorker();
                // Listeners are told to clear, but _contactList keeps the last list, so
                // GetContacts and IsAContact still see it until the next fetch completes.
                ContactListChanged?.Invoke(this, new PropertyChangedEventArgs("ClearList"));
            }

            if (LoginStatus.LoggedIn == LoginManager.Instance.CurrentLoginStatus)
            {
                CancelFetchContactsWorker();
                _fetchContactsWorker = new BackgroundWorker();
                _fetchContactsWorker.DoWork += (workerSender, e) =>
                {
                    e.Result = FetchContacts();
                };
                _fetchContactsWorker.RunWorkerCompleted += (workerSender, e) =>
                {
                    // A superseded worker no longer matches _fetchContactsWorker, which by then is
                    // null or a newer worker. e.Cancelled is never true here, because DoWork never
                    // sets e.Cancel.
                    if (e.Cancelled || workerSender != _fetchContactsWorker)
                    {
                        return;
                    }
                    // Exceptions from the server call or the conversion are only logged; the old
                    // list stays and no event is raised. A null result, such as from being logged
                    // out when the fetch ran, does the same.
                    if(e.Error != null)
                    {
                        log.ErrorFormat("failed to FetchContacts, exception: {0}", e.Error);
                    }
                    else if(e.Result != null)
                    {
                        // The whole collection is swapped rather than edited, so listeners must
                        // re-read GetContacts when they receive RefreshList.
                        _contactList = (ObservableCollection<WebCastContactData>)e.Result;
                        ContactListChanged?.Invoke(this, new PropertyChangedEventArgs("RefreshList"));
                    }
                };

                _fetchContactsWorker.WorkerSupportsCancellation = true;
                _fetchContactsWorker.RunWorkerAsync();
            }
        }

        public event PropertyChangedEventHandler ContactListChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Removes a contact by its contact id, not its userId. Nothing changes locally unless the
        /// server reports success, and _contactList must already be loaded.
        /// </summary>
        public void DeleteContact(int contactId)
        {
            var isSucceed = RcmApiManager.Instance.DeleteContact(contactId);
            if (!isSucceed)
            {
                return;
            }

            for (int i = 0; i < _contactList.Count; i++)
            {
                if (_contactList[i].id == contactId)
                {
                    // Dispatcher.Invoke is synchronous, so the captured i is still the matched
                    // index when RemoveAt runs on the UI thread, and the loop breaks only after
                    // the removal.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _contactList.RemoveAt(i);
                    }));
                    break;
                }
            }

            // Raised once the server reports success, even when no local entry had the id.
            ContactListChanged(this, new PropertyChangedEventArgs("DeleteContact"));
        }

        /// <summary>
        /// Asks the server to add userId as a contact and returns the created record, or null on
        /// failure. The local append is skipped while no list has been fetched, but
        /// ContactListChanged is still raised.
        /// </summary>
        public ContactRest AddContact(int userId)
        {
            ContactReqRest rest = new ContactReqRest()
            {
                userId = userId
            };
            var result = RcmApiManager.Instance.AddContact(rest);

            if (result != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(()=>
                {
                    _contactList?.Add(convertToWebCastContactData(result));
                }));
                
                ContactListChanged(this, new PropertyChangedEventArgs("AddContact"));
            }

            return result;
        }
        /// <summary>
        /// Matches against each contact's userId and returns false before the first fetch
        /// completes.
        /// </summary>
        public bool IsAContact(int userId)
        {
            if(_contactList != null)
            {
                return _contactList.Any(a => a.userId == userId);
            }
            return false;
        }

        /// <summary>
        /// Returns the live collection, or null before the first fetch. A later fetch replaces it,
        /// so holders should watch ContactListChanged.
        /// </summary>
        public ObservableCollection<WebCastContactData> GetContacts()
        {
            return _contactList;
        }

        /// <summary>
        /// Asks the server on every call and returns null when it returns no user.
        /// </summary>
        public WebCastUserData GetUserByUserId(String userId)
        {
            var userRest = RcmApiManager.Instance.GetUserByUserId(userId);
            if (userRest != null)
            {
                return ConvertUserRest2WebCastUserData(userRest);
            }
            return null;
        }
        /// <summary>
        /// Uses only the first match the server returns. A conversion exception is logged and null
        /// is returned.
        /// </summary>
        public WebCastUserData GetUserByUserName(String userName)
        {
            Dictionary<object, object> queryParameters = new Dictionary<object, object>();
            queryParameters.Add("userName", userName);
            List<UserRest> result = RcmApiManager.Instance.FindUser(queryParameters);
            if (result != null && result.Count > 0)
            {
                try
                {
                    return ConvertUserRest2WebCastUserData(result[0]);

                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            }
            return null;
        }

        /// <summary>
        /// Queries the server by call number, bypassing the cache that GetUserDataByCallNumber
        /// uses; only the first match is used.
        /// </summary>
        public WebCastUserData GetUserByCallNumberDirect(String callNumber)
        {
            Dictionary<object, object> queryParameters = new Dictionary<object, object>();
            queryParameters.Add("callNumber", callNumber);
            List<UserRest> result = RcmApiManager.Instance.FindUser(queryParameters);
            if (result != null && result.Count > 0)
            {
                try
                {
                    return ConvertUserRest2WebCastUserData(result[0]);

                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when logged out or when the server returns no list, and an empty collection
        /// for an empty list. Each entry's canAddContact reflects the contact list at this moment.
        /// </summary>
        public ObservableCollection<WebCastUserData> getAllUsers(String userNameKeyword)
        {
            if (LoginManager.Instance.CurrentLoginStatus == LoginStatus.LoggedIn)
            {
                Dictionary<object, object> queryParameters = new Dictionary<object, object>();
                queryParameters.Add("userName", userNameKeyword);

                List<UserRest> userRestList = RcmApiManager.Instance.FindUser(queryParameters);
                ObservableCollection<WebCastUserData> retList = new ObservableCollection<WebCastUserData>();
                if (userRestList != null)
                {
                    foreach (UserRest item in userRestList)
                    {
                        WebCastUserData tempData = ConvertUserRest2WebCastUserData(item);
                        retList.Add(tempData);
                    }
                    return retList;
                }
            }
            return null;
        }

        /// <summary>
        /// Static, so it converts records without the singleton. imageURL is expanded through
        /// Utils.GetEntireImageUrl.
        /// </summary>
        public static WebCastContactData convertToWebCastContactData(ContactRest contact)
        {
            WebCastContactData wccontactData = new WebCastContactData();

            wccontactData.callNumber = contact.callNumber;
            wccontactData.cellphone = contact.cellphone;
            wccontactData.email = contact.email;
            wccontactData.h323ConfNumber = contact.h323ConfNumber;
            wccontactData.id = contact.id;
            wccontactData.imageURL = Utils.GetEntireImageUrl(contact.imageURL);
            wccontactData.lastModifiedTime = contact.lastModifiedTime;
            wccontactData.userName = contact.userName;
            wccontactData.ownerId = contact.ownerId;
            wccontactData.pstn = contact.pstn;
            wccontactData.sipConfNumber = contact.sipConfNumber;
            wccontactData.status = contact.status;
            wccontactData.telephone = contact.telephone;
            wccontactData.userId = contact.userId;
            var name = contact.name;
            // A null or empty name leaves name null. For the logged-in user's own record, name N
            // becomes "N (" plus the localized ME text plus ")". Int32.Parse throws if
            // LoginManager.Instance.Id is not an integer string.
            if (name != null && name != "")
            {                
                if (wccontactData.userId == Int32.Parse(LoginManager.Instance.Id))
                {
                    wccontactData.name = name + " (" + LanguageUtil.Instance.GetValueByKey("ME") + ")";
                }
                else
                {
                    wccontactData.name = name;
                }
            }
            return wccontactData;
        }

        /// <summary>
        /// Called on the worker thread. Returns null when not logged in or when the server gives
        /// nothing; the fetch's completion stores a new list in place of the old one. Holders of an
        /// earlier GetContacts result keep the old collection.
        /// </summary>
        public ObservableCollection<WebCastContactData> FetchContacts()
        {
            if (LoginManager.Instance.CurrentLoginStatus != LoginStatus.LoggedIn)
            {
                return null;
            }

            // Runs on the worker thread, and the returned collection keeps the server's order.
            List<ContactRest> contactList = RcmApiManager.Instance.GetContacts();

            if (contactList == null)
            {
                return null;
            }

            ObservableCollection<WebCastContactData> retList = new ObservableCollection<WebCastContactData>();
            for (int i = 0; i < contactList.Count; ++i)
            {
                WebCastContactData contactData = convertToWebCastContactData(contactList[i]);

                retList.Add(contactData);
            }
            return retList;
        }

        /// <summary>
        /// Fills _webCastUserList once through getAllUsers with an empty keyword; if that returns
        /// null, the cache stays null and the next call tries again. Matching is an exact string
        /// compare on callNumber, and the first match wins. On a miss the out value is a new empty
        /// object, never null, and the result is false.
        /// </summary>
        public bool GetUserDataByCallNumber(String callNumber, out WebCastUserData webCastUserData)
        {
            if (_webCastUserList == null)
            {
                _webCastUserList = getAllUsers(""); 
            }

            if(_webCastUserList == null)
            {
                webCastUserData = new WebCastUserData();
                return false;
            }

            for (int i = 0; i < _webCastUserList.Count; ++i)
            {
                if (_webCastUserList[i].callNumber == callNumber)
                {
                    webCastUserData = _webCastUserList[i];
                    return true;
                }
            }
            webCastUserData = new WebCastUserData();
            return false;

        }

        /// <summary>
        /// canAddContact is computed from IsAContact against the contact list as it is at
        /// conversion time.
        /// </summary>
        private WebCastUserData ConvertUserRest2WebCastUserData(UserRest rest)
        {
            WebCastUserData retData = new WebCastUserData();
            retData.callNumber = rest.callNumber;
            retData.cellphone = rest.cellphone;
            retData.company = rest.company;
            retData.description = rest.description;
            retData.displayName = rest.displayName;
            retData.email = rest.email;
            retData.id = rest.id;
            retData.imageURL = Utils.GetEntireImageUrl(rest.imageURL);
            retData.lastModifiedTime = rest.lastModifiedTime;
            retData.name = rest.name;
            retData.password = rest.password;
            retData.passwordModifiedByUser = rest.passwordModifiedByUser;
            retData.sipAuthName = rest.sipAuthName;
            retData.sipPassword = rest.sipPassword;
            retData.sipUserName = rest.sipUserName;
            retData.status = rest.status;
            retData.systemmanager = rest.systemmanager;
            retData.telephone = rest.telephone;
            retData.vmr = rest.vmr;
            retData.canAddContact = !IsAContact(retData.id);
            return retData;
        }

        /// <summary>
        /// Drops the cached users so the next GetUserDataByCallNumber call reloads them from the
        /// server.
        /// </summary>
        public void ClearWebCastUserList()
        {
            _webCastUserList = null;
        }

        public delegate void ChangedSearchTexBoxHandler(string text);
        /// <summary>
        /// Receives search box text passed to ChangedSearchBoxText, which does nothing when no
        /// handler is attached.
        /// </summary>
        public event ChangedSearchTexBoxHandler SearchTexBoxHandler = null;

        public void ChangedSearchBoxText(string text)
        {
            if (SearchTexBoxHandler != null)
            {
                SearchTexBoxHandler(text);
            }
        }
    }
}
