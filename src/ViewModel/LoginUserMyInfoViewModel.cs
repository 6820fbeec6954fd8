/*
 * Exposes the signed-in user's profile to the view. Each value is read straight from the
 * LoginManager singleton, and its property changes are re-raised under the view's names. It also
 * opens the header picture picker; after an accepted choice, it fetches the user record in the
 * background, points ImageURL at the new picture and downloads it.
 */
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.View;
using System.ComponentModel;
using System.Windows;

namespace EasyVideoWin.ViewModel
{
    class LoginUserMyInfoViewModel : ViewModelBase
    {
        public RelayCommand ChangeHeaderImageCommand { get; set; }

        /// <summary>
        /// Each getter reads the singleton live and caches nothing, so the view shows new values
        /// once the matching notification arrives.
        /// </summary>
        public string LoginToken
        {
            get { return LoginManager.Instance.LoginToken; }
        }

        public string Email
        {
            get { return LoginManager.Instance.Email; }
        }

        public string Cellphone
        {
            get { return LoginManager.Instance.Cellphone; }
        }

        public string Telephone
        {
            get { return LoginManager.Instance.Telephone; }
        }

        public string ImageURL
        {
            get { return LoginManager.Instance.ImageURL; }
        }

        public string Name
        {
            get { return LoginManager.Instance.DisplayName; }
        }

        public string Account
        {
            get { return LoginManager.Instance.Name; }
        }

        public LoginUserMyInfoViewModel()
        {
            ChangeHeaderImageCommand = new RelayCommand(ChangeHeaderImage);
            LoginManager.Instance.PropertyChanged += OnLoginManagerPropertyChanged;
        }

        /// <summary>
        /// Maps LoginManager names to this class's names. Two differ: DisplayName is raised as
        /// Name, and Name is raised as Account. Unlisted names are ignored.
        /// </summary>
        private void OnLoginManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if ("LoginToken" == args.PropertyName)
            {
                OnPropertyChanged("LoginToken");
            }
            else if ("Email" == args.PropertyName)
            {
                OnPropertyChanged("Email");
            }
            else if ("Cellphone" == args.PropertyName)
            {
                OnPropertyChanged("Cellphone");
            }
            else if ("Telephone" == args.PropertyName)
            {
                OnPropertyChanged("Telephone");
            }
            else if ("ImageURL" == args.PropertyName)
            {
                OnPropertyChanged("ImageURL");
            }
            else if ("DisplayName" == args.PropertyName)
            {
                OnPropertyChanged("Name");
            }
            else if ("Name" == args.PropertyName)
            {
                OnPropertyChanged("Account");
            }
        }

        private void ChangeHeaderImage(object parameter)
        {
            var changeWin = new PopUpHeaderSelectWindow();
            changeWin.Owner = Application.Current.MainWindow;
            // ShowDialog returns bool?, and only true refreshes; closing or cancelling leaves the
            // picture as it is.
            if (!changeWin.ShowDialog().Value)
            {
                return;
            }
            RefreshHeaderImage();
        }

        /// <summary>
        /// After an upload from either path of the page. The server keeps the picture's address,
        /// so a changing query makes the bound image load the new picture, as for participants.
        /// </summary>
        public void RefreshHeaderImage()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                // The lookup runs off the UI thread. A null result leaves ImageURL and the saved
                // picture unchanged.
                WebCastUserData userData = ContactManager.Instance.GetUserByUserId(LoginManager.Instance.Id);
                if (userData != null)
                {
                    // Ticks give each refresh a different query, for example ".../a.png?v=1234"
                    // and later ".../a.png?v=5678".
                    LoginManager.Instance.ImageURL = userData.imageURL + "?v=" + System.DateTime.Now.Ticks;
                    LoginManager.Instance.DownloadLoginUserHeaderImage();
                }
            };
            worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                ProgressDialog.Instance.Hide();
            };
            // Started before the modal ShowDialog, which blocks until the completion handler hides
            // the progress dialog.
            worker.RunWorkerAsync();

            ProgressDialog.Instance.ShowDialog();
        }
    }
}
