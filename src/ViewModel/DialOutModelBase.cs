/*
 * Shared dialing path for view models that place calls. StartCall checks the number, network
 * reachability and registration, shows a localized tip for each failure, and otherwise hands the
 * number to CallController.DialOut.
 */
using System;
using System.Windows;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;

namespace EasyVideoWin.ViewModel
{
    class DialOutModelBase : ViewModelBase
    {
        protected void StartCall(string callNumber, bool isVideoCall)
        {
            // A number made only of whitespace returns without any message.
            if (string.IsNullOrEmpty(callNumber.Trim()))
            {
                return;
            }
            if (false == CallController.Instance.IsNetworkReachable)
            {
                var tip = new CustomControls.MessageBoxTip();
                tip.Owner = Application.Current.MainWindow;
                tip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"), 
                                   LanguageUtil.Instance.GetValueByKey("FAIL_TO_CALL_FOR_BAD_NETWORK"), 
                                   LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                tip.ShowDialog();
            }
            else if ((LoginManager.Instance.CurrentLoginStatus == LoginStatus.LoggedIn && !CallController.Instance.RegisterStatus)
                || (LoginManager.Instance.CurrentLoginStatus == LoginStatus.LoginSkipped && 
                    !CallController.Instance.RegisterStatus && 
                    !CallController.Instance.IsCallNumberIPMode(callNumber)))
            {
                // Reached when the user is logged in but unregistered, or when login was skipped,
                // the client is unregistered and the number is not in IP mode. So after a skipped
                // login, an unregistered client can still dial an IP-mode number.
                var tip = new CustomControls.MessageBoxTip();
                tip.Owner = Application.Current.MainWindow;
                tip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                                   LanguageUtil.Instance.GetValueByKey("FAIL_TO_CALL_FOR_REGISTER_FAILURE"),
                                   LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                tip.ShowDialog();
            }
            else
            {
                // Cleared on every dial that passes the checks, before DialOut is called.
                LoginManager.Instance.IsNeedUrlJoinConf = false;
                CallController.Instance.DialOut(callNumber, isVideoCall);
            }
        }
    }
}
