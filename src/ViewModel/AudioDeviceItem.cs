/*
 * Bindable audio device entry in which two flags each drive a derived Visibility, and each flag's
 * setter passes the derived property's name to OnPropertyChanged, not its own.
 */
using System.Windows;

namespace EasyVideoWin.ViewModel
{
    class AudioDeviceItem : ViewModelBase
    {
        private bool _selected = false;
        public AudioDeviceItem() { }

        public string Name { get; set; }

        public string Desc { get; set; }

        public string OriginalName { get; set; }

        public bool Selected
        {
            set
            {
                _selected = value;
                OnPropertyChanged("SelectedIconVisibility");
            }
            get
            {
                return _selected;
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the icon's space in layout, so rows stay aligned
        /// whether selected or not.
        /// </summary>
        public Visibility SelectedIconVisibility
        {
            get
            {
                return Selected ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private bool _placeHolder = false;
        public bool PlaceHolder
        {
            get
            {
                return _placeHolder;
            }
            set
            {
                _placeHolder = value;
                OnPropertyChanged("ItemVisibility");
            }
        }

        /// <summary>
        /// A placeholder item stays Hidden, keeping its layout slot while showing nothing.
        /// </summary>
        public Visibility ItemVisibility
        {
            get
            {
                return PlaceHolder ? Visibility.Hidden : Visibility.Visible;
            }
        }
    }
}
