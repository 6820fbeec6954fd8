/*
 * Drives the logged-in user's profile panel by switching among three grids: the info view, the
 * name-change form and the picture-change form. Each handler that changes the panel makes one grid
 * visible and collapses the other two. Name changes trim the typed text and send it through
 * RcmApiManager on a BackgroundWorker while a modal progress dialog blocks input; a non-null
 * reply's name is then copied into nameTag and LoginManager. Picture changes upload, on the UI
 * thread, a path picked through a file dialog into uploadTextBlock. Logout asks for confirmation,
 * then unregisters SIP and logs out off the UI thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using EasyVideoWin.CustomControls;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.Model.RcmModel;
using EasyVideoWin.Model.RcmModel.RcmRest;
using EasyVideoWin.SdkWrapper;
using EasyVideoWin.ViewModel;
using Microsoft.Win32;

namespace EasyVideoWin.View
{
    /// <summary>
    /// LoginUserMyInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginUserMyInfoView : UserControl
    {
        /// <summary>
        /// View model taken from the XAML DataContext; the as-cast leaves it null if the
        /// DataContext is of another type, and the upload and picture-row handlers call into it.
        /// </summary>
        LoginUserMyInfoViewModel _loginUserMyInfoViewModel;
        public LoginUserMyInfoView()
        {
            InitializeComponent();
            _loginUserMyInfoViewModel = this.DataContext as LoginUserMyInfoViewModel;
        }

        /// <summary>
        /// Opens the name-change form and shows the current name, read from nameTag, as the text
        /// being replaced.
        /// </summary>
        private void ChangeName_Click(object sender, RoutedEventArgs e)
        {
            showInfoGrid.Visibility = Visibility.Collapsed;
            showChangeHeaderGrid.Visibility = Visibility.Collapsed;
            showChangeNameGrid.Visibility = Visibility.Visible;
            string curName = nameTag.ContentText;
            curNameTextBlock.Text = curName;
        }

        /// <summary>
        /// Uploads the file whose path was put in uploadTextBlock; the call runs on the UI thread,
        /// so the window does not respond until it returns.
        /// </summary>
        private void UploadHeaderChangeBtn_Click(object sender, RoutedEventArgs e)
        {
            string filePath = uploadTextBlock.Text;
            string uploadResponse = RcmApiManager.Instance.HttpUploadFile(filePath);
            // Success is judged by the raw response text: a null response, or one without the
            // substring "success", shows the failure message and leaves the form open so the user
            // can retry.
            if (uploadResponse != null && uploadResponse.Contains("success"))
            {
                var successTip = new MessageBoxTip
                {
                    Owner = Application.Current.MainWindow
                };
                successTip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                    LanguageUtil.Instance.GetValueByKey("UPLOAD_PIC_SUCCESS"),
                    LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                successTip.ShowDialog();
                showChangeHeaderGrid.Visibility = Visibility.Collapsed;
                showChangeNameGrid.Visibility = Visibility.Collapsed;
                showInfoGrid.Visibility = Visibility.Visible;
                _loginUserMyInfoViewModel.RefreshHeaderImage();

            }
            else
            {
                var failureTip = new MessageBoxTip
                {
                    Owner = Application.Current.MainWindow
                };
                failureTip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                    LanguageUtil.Instance.GetValueByKey("UPLOAD_PIC_FAILURE"),
                    LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                failureTip.ShowDialog();

            }
        }

        private void SelectChangeBtn_Click(object sender, RoutedEventArgs e)
        {
            string path = SelectPictureFile();
            // A cancelled dialog returns null, so the previously chosen path is kept.
            if (path != null)
            {
                uploadTextBlock.Text = path;
            }
        }

        /// <summary>
        /// Asks for a picture file; null when the user cancels.
        /// </summary>
        internal static string SelectPictureFile()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Pictures (*.jpg;*.jpeg;*.png;*.bmp)|*.jpg;*.jpeg;*.png;*.bmp"
            };
            // ShowDialog returns a nullable bool; only true means a file was picked, while false
            // and null both yield null.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private void ChangeHeader_Click(object sender, RoutedEventArgs e)
        {
            showInfoGrid.Visibility = Visibility.Collapsed;
            showChangeNameGrid.Visibility = Visibility.Collapsed;
            showChangeHeaderGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The picture row opens the picture window of the view model, which refreshes the
        /// picture after an upload.
        /// </summary>
        private void HeaderChangeTag_Click(object sender, RoutedEventArgs e)
        {
            // Runs the command with no parameter; unlike ChangeHeader_Click, this does not switch
            // to the inline upload form.
            _loginUserMyInfoViewModel.ChangeHeaderImageCommand.Execute(null);
        }

        /// <summary>
        /// Public reset that returns the panel to the info grid for callers outside this control;
        /// it does not clear the name field.
        /// </summary>
        public void resetUI2Default()
        {
            showInfoGrid.Visibility = Visibility.Visible;
            showChangeHeaderGrid.Visibility = Visibility.Collapsed;
            showChangeNameGrid.Visibility = Visibility.Collapsed;
        }

        private void ReturnChangeNameBtn_Click(object sender, RoutedEventArgs e)
        {
            showChangeNameGrid.Visibility = Visibility.Collapsed;
            showChangeHeaderGrid.Visibility = Visibility.Collapsed;
            showInfoGrid.Visibility = Visibility.Visible;
        }

        private void Logout_Click(object sender, MouseButtonEventArgs e)
        {
            var messageBoxEx = new MessageBoxConfirm
            {
                Owner = Application.Current.MainWindow
            };
            messageBoxEx.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                LanguageUtil.Instance.GetValueByKey("ARE_YOU_SURE_TO_LOGOUT_APP"),
                LanguageUtil.Instance.GetValueByKey("CANCEL"),
                LanguageUtil.Instance.GetValueByKey("CONFIRM"));
            // The handler is attached to the second button before ShowDialog, because ShowDialog
            // blocks until the dialog closes.
            messageBoxEx.GridButtonText2.PreviewMouseLeftButtonDown += (sender1, e1) =>
            {
                var backgroundWorker = new System.ComponentModel.BackgroundWorker();
                backgroundWorker.DoWork +=
                    (workSender, workE) =>
                    {
                        // Unregistration runs before Logout, both on a worker thread so the dialog
                        // stays responsive during the calls.
                        SdkWrapper.SdkWrapper.Instance.sipUnRegister();
                        LoginManager.Instance.Logout();
                    };
                backgroundWorker.RunWorkerCompleted +=
                    (workSender, workE) => { messageBoxEx.Close(); };
                backgroundWorker.RunWorkerAsync();
            };
            messageBoxEx.ShowDialog();
        }

        /// <summary>
        /// Mouse-button variant of the return handler; besides going back to the info grid, it
        /// clears the typed new name so the form opens empty next time.
        /// </summary>
        private void ReturnChangeNameBtn_Click(object sender, MouseButtonEventArgs e)
        {
            showChangeNameGrid.Visibility = Visibility.Collapsed;
            showChangeHeaderGrid.Visibility = Visibility.Collapsed;
            showInfoGrid.Visibility = Visibility.Visible;
            newNameTextBlock.Text = "";
        }

        private void SaveChangeNameBtn_Click(object sender, MouseButtonEventArgs e)
        {
            var newDisName = newNameTextBlock.Text.Trim();
            // Trimming turns whitespace-only input into empty text, which is rejected with a
            // prompt and nothing is sent; for example, "  Ann " is sent as "Ann".
            if (string.IsNullOrEmpty(newDisName))
            {
                var tip = new MessageBoxTip
                {
                    Owner = Application.Current.MainWindow
                };
                tip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                    LanguageUtil.Instance.GetValueByKey("UPDATE_USER_NAME"),
                    LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                tip.ShowDialog();
                return;
            }
            var req = new UserDisplayNameRest();
            req.displayName = newDisName;
            var backgroundWorker = new System.ComponentModel.BackgroundWorker();
            backgroundWorker.DoWork +=
                (workerSender, workerE) =>
                {
                    // The reply reaches RunWorkerCompleted through Result; the user id comes from
                    // LoginManager.
                    workerE.Result = RcmApiManager.Instance.ChangeUserDisplayName(LoginManager.Instance.Id, req);
                };
            backgroundWorker.RunWorkerCompleted +=
                (workerSender, workerE) =>
                {
                    ProgressDialog.Instance.Hide();
                    // A null result leaves the form and the name as they were, with no message
                    // shown.
                    if (workerE.Result != null)
                    {
                        newNameTextBlock.Text = "";
                        showChangeNameGrid.Visibility = Visibility.Collapsed;
                        showChangeHeaderGrid.Visibility = Visibility.Collapsed;
                        showInfoGrid.Visibility = Visibility.Visible;
                        var result = workerE.Result as UserRest;
                        // The name shown and stored is the one the server returned, not the typed
                        // text.
                        nameTag.ContentText = result.displayName;
                        LoginManager.Instance.DisplayName = result.displayName;
                    }
                };
            backgroundWorker.RunWorkerAsync();
            // The worker is started before ShowDialog because the modal progress dialog blocks
            // here until the completion handler hides it.
            ProgressDialog.Instance.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // On load, the shown name is taken from LoginManager, which the save handler keeps in
            // step.
            nameTag.ContentText = LoginManager.Instance.DisplayName;
        }
    }


}
