using EasyVideoWin.View;
using System.Windows;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// Base of the side-menu panels (the signed-in user's panel and the settings after skipping):
    /// the page in the panel's ContentArea and the entries both panels have. Each page is made
    /// once, when first shown.
    /// </summary>
    abstract class ContentAreaViewModel : ViewModelBase
    {
        private object _currentView;
        private LoginUserSettingView _generalSettingView;
        private LoginUserAboutView _aboutView;

        public object CurrentView
        {
            get { return _currentView; }
            protected set
            {
                _currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }

        protected void ShowGeneralSetting()
        {
            CurrentView = _generalSettingView ?? (_generalSettingView = new LoginUserSettingView());
        }

        protected void ShowAbout()
        {
            CurrentView = _aboutView ?? (_aboutView = new LoginUserAboutView());
        }

        /// <summary>
        /// Device selection is its own modal window; the page in ContentArea stays as it is.
        /// </summary>
        protected void ShowDeviceSelection()
        {
            SelectDeviceView selectDeviceView = new SelectDeviceView();
            selectDeviceView.Owner = Application.Current.MainWindow;
            selectDeviceView.ShowDialog();
        }
    }
}
