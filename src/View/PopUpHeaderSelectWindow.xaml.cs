/*
 * Lets the user pick a picture file and send it to the server as their picture. Browse puts the
 * chosen path in the text box and enables the upload button. Upload sends whatever the text box
 * holds through RcmApiManager.HttpUploadFile. Only an answer containing "success" ends the dialog
 * with a true result. Any other answer, null included, shows a localized failure tip and leaves
 * the window open for another try.
 */
using EasyVideoWin.CustomControls;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model.RcmModel;
using System.Windows;

namespace EasyVideoWin.View
{
    /// <summary>
    /// Picks a picture and uploads it as the signed-in user's picture; ShowDialog returns true
    /// only when the server took it.
    /// </summary>
    public partial class PopUpHeaderSelectWindow : Window
    {
        public PopUpHeaderSelectWindow()
        {
            InitializeComponent();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            string path = LoginUserMyInfoView.SelectPictureFile();
            if (path != null)
            {
                pathTextBox.Text = path;
                uploadButton.IsEnabled = true;
            }
        }

        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            string answer = RcmApiManager.Instance.HttpUploadFile(pathTextBox.Text);
            if (answer != null && answer.Contains("success"))
            {
                // Setting DialogResult also closes the window.
                DialogResult = true;
                return;
            }
            var failureTip = new MessageBoxTip
            {
                Owner = this
            };
            failureTip.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"),
                LanguageUtil.Instance.GetValueByKey("UPLOAD_PIC_FAILURE"),
                LanguageUtil.Instance.GetValueByKey("CONFIRM"));
            failureTip.ShowDialog();
        }
    }
}
