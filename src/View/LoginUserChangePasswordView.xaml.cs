/*
 * Validates a password change entirely on the UI thread, then sends it to the server on a
 * BackgroundWorker while a modal progress dialog is shown. The click handler stops at the first
 * failed check, in this order: old, new and confirm lengths, new/confirm match, new differs from
 * old, and old matches the value returned by Utils.getPwd. Each failure shows a tip dialog and
 * returns before any request. Only an "ok" result from the server updates the password that later
 * changes are checked against.
 */
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.Model.RcmModel;
using System.Windows;
using System.Windows.Controls;

namespace EasyVideoWin.View
{
    /// <summary>
    /// LoginUserChangePasswordView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginUserChangePasswordView : UserControl
    {
        public LoginUserChangePasswordView()
        {
            InitializeComponent();
            UpdateLanguage();
        }

        /// <summary>
        /// 确定修改密码响应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveChangeBtn_Click(object sender, RoutedEventArgs e)
        {
            // All three password entries are trimmed, so the trimmed text is what gets validated,
            // compared, sent and stored.
            string oldPwd = this.oldPwdBox.Password.Trim();
            string newPwd1 = this.newPwd1Box.Password.Trim();
            string newPwd2 = this.newPwd2Box.Password.Trim();

            // Accepts 4 to 16 characters after trimming, so "abc" or a 17-character entry is
            // rejected; the empty check is already covered by the length test.
            if (oldPwd.Equals("") || oldPwd.Length < 4 || oldPwd.Length > 16)
            {
                CustomControls.MessageBoxTip messageBoxTip = new CustomControls.MessageBoxTip();
                messageBoxTip.Owner = Application.Current.MainWindow;
                messageBoxTip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                    LanguageUtil.Instance.GetValueByKey("CHECK_INPUT_OLD_PASSWORD"), LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                messageBoxTip.ShowDialog();
                return;
            }

            if (newPwd1.Equals("") || newPwd1.Length < 4 || newPwd1.Length > 16)
            {
                CustomControls.MessageBoxTip messageBoxTip = new CustomControls.MessageBoxTip();
                messageBoxTip.Owner = Application.Current.MainWindow;
                messageBoxTip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                    LanguageUtil.Instance.GetValueByKey("CHECK_INPUT_NEW_PASSWORD"), LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                messageBoxTip.ShowDialog();
                return;
            }

            if (newPwd2.Equals("") || newPwd2.Length < 4 || newPwd2.Length > 16)
            {
                CustomControls.MessageBoxTip messageBoxTip = new CustomControls.MessageBoxTip();
                messageBoxTip.Owner = Application.Current.MainWindow;
                messageBoxTip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                    LanguageUtil.Instance.GetValueByKey("CHECK_INPUT_CONFIRM_PASSWORD"), LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                messageBoxTip.ShowDialog();
                return;
            }

            // Runs only after both new entries passed the length check, so a mismatch here is a
            // typing difference, not a length problem.
            if (!newPwd1.Equals(newPwd2))
            {
                CustomControls.MessageBoxTip messageBoxTip = new CustomControls.MessageBoxTip();
                messageBoxTip.Owner = Application.Current.MainWindow;
                messageBoxTip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                    LanguageUtil.Instance.GetValueByKey("NEW_PASSWORD_DIFFERENT"), LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                messageBoxTip.ShowDialog();
                return;
            }

            // By this point newPwd1 equals newPwd2, so comparing the old password with either one
            // gives the same answer.
            if (oldPwd.Equals(newPwd2))
            {
                CustomControls.MessageBoxTip messageBoxTip = new CustomControls.MessageBoxTip();
                messageBoxTip.Owner = Application.Current.MainWindow;
                messageBoxTip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                    LanguageUtil.Instance.GetValueByKey("THE_SAME_NEW_AND_OLD_PASSWORD"), LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                messageBoxTip.ShowDialog();
                return;
            }

            // The old password is checked against the value returned by Utils.getPwd before
            // anything is sent, so a wrong old password never reaches the server.
            string oldPwdLocal = Utils.getPwd();
            if (!oldPwdLocal.Equals(oldPwd))
            {
                CustomControls.MessageBoxTip messageBoxTip = new CustomControls.MessageBoxTip();
                messageBoxTip.Owner = Application.Current.MainWindow;
                messageBoxTip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                    LanguageUtil.Instance.GetValueByKey("CHECK_OLD_PASSWORD"), LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                messageBoxTip.ShowDialog();
                return;
            }

            // 更新密码
            Model.RcmModel.RcmRest.PasswordRest passwordRest = new Model.RcmModel.RcmRest.PasswordRest();
            // The request carries the trimmed old and new passwords, matching what was validated
            // above.
            passwordRest.password = oldPwd;
            passwordRest.newPassword = newPwd1;
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += delegate (object workerSender, System.ComponentModel.DoWorkEventArgs workerE) {
                // Runs on a worker thread; the login id is read at that moment, and the returned
                // object becomes workerE.Result for the completion handler.
                workerE.Result = RcmApiManager.Instance.ChangePassword(LoginManager.Instance.Id, passwordRest);
            };
            worker.RunWorkerCompleted += delegate (object workerSender, System.ComponentModel.RunWorkerCompletedEventArgs workerE) {
                // BackgroundWorker raises this handler on the UI thread, so the progress dialog
                // can be hidden and tip dialogs shown here directly.
                ProgressDialog.Instance.Hide();
                Model.RcmModel.RcmRest.ResultRest resultRest = workerE.Result as Model.RcmModel.RcmRest.ResultRest;
                // A null result, or one that is not the expected type, counts as a failure just
                // like an explicit "failure" answer.
                if (resultRest == null || resultRest.result.Equals("failure"))
                {
                    CustomControls.MessageBoxTip messageBoxTip = new CustomControls.MessageBoxTip();
                    messageBoxTip.Owner = Application.Current.MainWindow;
                    messageBoxTip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                        LanguageUtil.Instance.GetValueByKey("CHANGE_PASSWORD_FAILURE"), LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                    messageBoxTip.ShowDialog();
                }
                else
                {
                    // Any result other than "ok" or "failure" shows no message and leaves the
                    // stored password unchanged.
                    if (resultRest.result.Equals("ok"))
                    {
                        // Storing the new password only after the server accepts it keeps the
                        // old-password check above in step with the server for the next change.
                        Utils.setPwd(newPwd1);
                        CustomControls.MessageBoxTip messageBoxTip = new CustomControls.MessageBoxTip();
                        messageBoxTip.Owner = Application.Current.MainWindow;
                        messageBoxTip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                            LanguageUtil.Instance.GetValueByKey("CHANGE_PASSWORD_SUCCESS"), LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                        messageBoxTip.ShowDialog();
                    }
                }

            };
            // The worker is started before the modal dialog, because ShowDialog blocks this
            // handler until the dialog is dismissed; the completion handler is what hides it.
            worker.RunWorkerAsync();
            // Being modal, the progress dialog stops the user from starting a second change while
            // the first request is still running.
            ProgressDialog.Instance.ShowDialog();

        }

        /// <summary>
        /// The page may be built before signing in, so the account is read each time it is shown.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            accountTextBlock.Text = LoginManager.Instance.Name;
        }

        private void UpdateLanguage()
        {
            
        }
    }
}
