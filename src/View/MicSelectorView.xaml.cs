/*
 * Code-behind for a microphone list that hands each list box selection change to the view model
 * its XAML sets as DataContext.
 */
using EasyVideoWin.CustomControls;
using EasyVideoWin.Model;
using EasyVideoWin.ViewModel;
using System.Windows;
using System.Windows.Controls;
using static System.Net.Mime.MediaTypeNames;

namespace EasyVideoWin.View
{
    /// <summary>
    /// Interaction logic for MicSelectorView.xaml
    /// </summary>
    public partial class MicSelectorView : UserControl
    {
        MicrophoneViewModel _viewModel;
        public MicSelectorView()
        {
            InitializeComponent();
            _viewModel = this.DataContext as MicrophoneViewModel;
        }

        private void SelectItem(object sender, SelectionChangedEventArgs args)
        {
            ListBox lsb = sender as ListBox;
            if (lsb.HasItems)
            {
                // SelectedIndex is -1 when the selection is cleared and is passed on unchanged;
                // empty lists are skipped.
                _viewModel.SelectItem(lsb.SelectedIndex);
            }

        }
    }
}
