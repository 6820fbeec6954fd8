/*
 * Forwards list selection changes to the camera selector view model, taken from the DataContext
 * the XAML sets.
 */
using EasyVideoWin.ViewModel;
using System.Windows.Controls;

namespace EasyVideoWin.View
{
    using CustomControls;
    public partial class CameraSelectorView : UserControl
    {
        private CameraSelectorViewModel _viewModel;

        public CameraSelectorView()
        {
            InitializeComponent();
            _viewModel = this.DataContext as CameraSelectorViewModel;
        }

        private void SelectItem(object sender, SelectionChangedEventArgs args)
        {
            var view = sender as ListBox;
            // Skips empty lists; SelectedIndex is passed as is, so it can be -1 when nothing is
            // selected.
            if (view.HasItems)
            {
                _viewModel.SelectItem(view.SelectedIndex);
            }
        }
    }
}
