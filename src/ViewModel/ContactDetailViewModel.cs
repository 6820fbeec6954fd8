/*
 * Backs a contact's detail view. It holds one contact record, decides whether the call and delete
 * buttons apply, picks which header picture to show, and turns its three commands into a video
 * call, an audio call or a confirmed deletion. Calls go through the inherited StartCall, which
 * checks the network and registration before dialing. Deletion runs on a background worker while a
 * modal progress dialog blocks the window until the worker finishes.
 */
using EasyVideoWin.CustomControls;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.View;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;

namespace EasyVideoWin.ViewModel
{
    class ContactDetailViewModel : DialOutModelBase
    {
        /// <summary>
        /// Logger tied to the declaring class; here it only reports a failed deletion.
        /// </summary>
        log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The contact shown. It is replaced through ContactData and read by the picture, call and
        /// delete paths.
        /// </summary>
        WebCastContactData _contact;
        bool _showOperationButton;

        public RelayCommand StartContectVideoCallCommand { get; set; }
        public RelayCommand StartContectAudioCallCommand { get; set; }
        public RelayCommand DeleteContactCommand { get; set; }

        public ContactDetailViewModel(WebCastContactData data)
        {
            _contact = data;

            // Buttons are enabled only for someone other than the signed-in user. A null contact,
            // or one whose userId equals LoginManager.Instance.Id parsed as an int, leaves the
            // flag at its default false.
            if (data != null && data.userId != int.Parse(LoginManager.Instance.Id))
            {
                ShowOperationButton = true;
            }

            StartContectVideoCallCommand = new RelayCommand(StartVideoCall);
            StartContectAudioCallCommand = new RelayCommand(StartAudioCall);
            DeleteContactCommand = new RelayCommand(DeleteContact);
        }

        public string HeaderUrl
        {
            get
            {
                // Another contact shows its own picture from the server; only the signed-in user's
                // own row shows the picture saved at sign-in.
                if (ShowOperationButton)
                {
                    // An empty imageURL falls back to the packed resource icon, so the bound image
                    // always has a source.
                    return string.IsNullOrEmpty(_contact.imageURL) ? "pack://application:,,,/Resources/Icons/delete_info_hover.png" : _contact.imageURL;
                }
                // For the signed-in user's own row, a saved path that is empty or no longer on
                // disk falls back to the same packed icon.
                var showHeaderPath = Utils.getCurSavedUserHeaderImgPath();
                if (string.IsNullOrEmpty(showHeaderPath) || !File.Exists(showHeaderPath))
                {
                    return "pack://application:,,,/Resources/Icons/delete_info_hover.png";
                }
                else
                    return showHeaderPath;
            }
        }

        public WebCastContactData ContactData
        {
            get
            {
                return _contact;
            }
            set
            {
                // Notifies only when the value differs by Equals; the null check means any
                // assignment over a null contact always notifies.
                if (_contact == null || !_contact.Equals(value))
                {
                    _contact = value;
                    OnPropertyChanged("ContactData");
                }
            }
        }

        public bool ShowOperationButton
        {
            get
            {
                return _showOperationButton;
            }
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _showOperationButton = value;
                OnPropertyChanged("ShowOperationButton");
            }
        }

        private void StartVideoCall(object parameter)
        {
            // An empty call number shows a localized tip instead of dialing. StartAudioCall
            // repeats the same branch with isVideoCall false.
            if (!string.IsNullOrEmpty(ContactData.callNumber))
            {
                string callNumber = ContactData.callNumber;
                StartCall(callNumber, true);
            }
            else
            {
                var tip = new MessageBoxTip();
                tip.Owner = Application.Current.MainWindow;
                tip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                                   LanguageUtil.Instance.GetValueByKey("NO_CALL_OUT_ID"),
                                   LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                tip.ShowDialog();
            }
        }

        private void StartAudioCall(object parameter)
        {
            // Same guard as the video path; only the call type passed to StartCall differs.
            if (!string.IsNullOrEmpty(ContactData.callNumber))
            {
                string callNumber = ContactData.callNumber;
                StartCall(callNumber, false);
            }
            else
            {
                var tip = new MessageBoxTip();
                tip.Owner = Application.Current.MainWindow;
                tip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                                   LanguageUtil.Instance.GetValueByKey("NO_CALL_OUT_ID"),
                                   LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                tip.ShowDialog();
            }
        }

        private void DeleteContact(object parameter)
        {
            var messageBoxEx = new MessageBoxConfirm();
            messageBoxEx.Owner = Application.Current.MainWindow;
            // Localized texts are passed in this order: title, message, first button (cancel),
            // second button (confirm). That is why the handler below is attached to
            // GridButtonText2.
            messageBoxEx.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                                        LanguageUtil.Instance.GetValueByKey("ARE_YOU_SURE_TO_DELETE_CONTACT"),
                                        LanguageUtil.Instance.GetValueByKey("CANCEL"),
                                        LanguageUtil.Instance.GetValueByKey("CONFIRM"));
            // Deletion is tied to the confirm button's preview mouse-down. Closing the dialog any
            // other way skips it, since the result of ShowDialog is not read.
            messageBoxEx.GridButtonText2.PreviewMouseLeftButtonDown += (object sender, System.Windows.Input.MouseButtonEventArgs e) =>
            {
                messageBoxEx.Close();
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (object workerSender, DoWorkEventArgs workerE) =>
                {
                    // Runs off the UI thread; _contact.id is read when the work starts.
                    ContactManager.Instance.DeleteContact(_contact.id);
                };
                worker.RunWorkerCompleted += (object workerSender, RunWorkerCompletedEventArgs workerE) =>
                {
                    // An exception from DeleteContact arrives here as workerE.Error and is logged;
                    // the progress dialog is hidden in either case.
                    if (workerE.Error != null)
                    {
                        log.ErrorFormat("failed to delete a contact whose username is {0}, exception: {1}", _contact.userName, workerE.Error);
                    }
                    ProgressDialog.Instance.Hide();
                };
                // The worker must start before ShowDialog, because the modal progress dialog
                // blocks this handler until RunWorkerCompleted hides it.
                worker.RunWorkerAsync();
                ProgressDialog.Instance.ShowDialog();
            };

            messageBoxEx.ShowDialog();
        }
    }
}
