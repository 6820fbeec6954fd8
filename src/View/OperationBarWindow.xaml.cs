/*
 * Code-behind for the operation bar window: the private constructor keeps construction inside the
 * class, and the static field builds one window when the type is initialized.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using EasyVideoWin.ViewModel;
using log4net;
using System.Reflection;

namespace EasyVideoWin.View
{
    /// <summary>
    /// Interaction logic for OperationBarWindow.xaml
    /// </summary>
    public partial class OperationBarWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static OperationBarWindow _instance = new OperationBarWindow();

        private OperationBarWindowModel _viewModel = null;

        private OperationBarWindow()
        {
            InitializeComponent();
            // The view model is the DataContext that the XAML assigns, so it is read after
            // InitializeComponent.
            _viewModel = this.DataContext as OperationBarWindowModel;
        }
    }
}
