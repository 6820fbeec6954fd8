/*
 * Bindable page indicator dot: Active chooses the first hex colour string when true, the second
 * otherwise, and its setter passes FillColor to OnPropertyChanged.
 */
namespace EasyVideoWin.ViewModel
{
    class PageDot : ViewModelBase
    {
        public PageDot() { }

        private bool _active;
        public bool Active
        {
            get { return _active; }
            set
            {
                _active = value;
                OnPropertyChanged("FillColor");
            }
        }

        public string FillColor
        {
            get
            {
                return Active ? "#c1c1c1" : "#f1f1f1";
            }
        }
    }
}
