/*
 * Window that only loads its XAML layout; the constructor calls InitializeComponent and adds no
 * behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Security.Principal;
using log4net.Appender;
using log4net;

using Microsoft.Win32;
using EasyVideoWin.Helpers;
using Ionic.Zip;
using EasyVideoWin.Model;

namespace EasyVideoWin.View
{
    /// <summary>
    /// Interaction logic for WaitingCollectLogView.xaml
    /// </summary>
    public partial class WaitingCollectLogView : Window
    {
        public WaitingCollectLogView()
        {
            this.InitializeComponent();
        }
    }
}
