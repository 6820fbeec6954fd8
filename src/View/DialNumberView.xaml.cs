/*
 * Code-behind for a dialing panel: it builds keypad buttons from a static key list that append
 * characters to the ConferenceNumber text box, while a delete button trims the last character and
 * Return starts the view model's video call. The view model is taken from DataContext during
 * construction. Its SelectedCallHistoryItem changes scroll the history list, and each visibility
 * change hides history detail and reloads history when shown.
 */
using EasyVideoWin.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyVideoWin.View
{
    /// <summary>
    /// DialNumberView.xaml 的交互逻辑
    /// </summary>
    public partial class DialNumberView : UserControl
    {
        DialNumberViewModel _dialNumberViewModel;
        public DialNumberView()
        {
            InitializeComponent();


            // Each key becomes a button styled from the application resource "DialNumberButton"
            // and added to DialNumberPlate in array order, sharing one click handler.
            foreach (String key in DialNumberKeys)
            {
                Button bt = new Button();
                bt.Style = Application.Current.Resources["DialNumberButton"] as Style;
                bt.Content = key;
                DialNumberPlate.Children.Add(bt);
                bt.Click += DialNumberKey_Click;
            }

            // DataContext is read once here; every handler below uses this field.
            _dialNumberViewModel = this.DataContext as DialNumberViewModel;
            if (_dialNumberViewModel != null)
            {
                _dialNumberViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(DialNumberViewModel_PropertyChanged);
            }
            this.Loaded+=new System.Windows.RoutedEventHandler(DialNumberView_Loaded);

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(DialNumberView_IsVisibleChanged);
        }

        private void DialNumberView_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Detail info is hidden on both show and hide, but history is reloaded only when the
            // control becomes visible.
            _dialNumberViewModel.HideHistoryItemDetailedInfo();
            if ((bool)e.NewValue)
            {
                _dialNumberViewModel.RefreshCallHistory();
            }
        }

        void DialNumberView_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the number box on load so typing and Return work at once.
            System.Windows.Input.Keyboard.Focus(ConferenceNumber);
        }

        void DialNumberViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ("SelectedCallHistoryItem" == e.PropertyName)
            {
                // A null selection causes no scroll.
                if (_dialNumberViewModel.SelectedCallHistoryItem == null)
                {
                    return;
                }
                // Items are compared by reference; the first match is scrolled into view.
                for (Int32 i = 0; i < HistoryList.Items.Count; ++i)
                {
                    if (HistoryList.Items[i] == _dialNumberViewModel.SelectedCallHistoryItem)
                    {
                        HistoryList.ScrollIntoView(HistoryList.Items[i]);
                        break;
                    }
                }
            }
        }

        void DialNumberKey_Click(object sender, RoutedEventArgs e)
        {
            Button key = sender as Button;
            // The button's content is appended as text, e.g. "12" plus key "3" gives "123".
            ConferenceNumber.Text += key.Content;
        }

        static string[] DialNumberKeys = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", ".", "0", "*" };

        private void DelConferenceNumber_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(ConferenceNumber.Text))
            {
                return;
            }
            // Drops the last character, e.g. "123" becomes "12".
            ConferenceNumber.Text = ConferenceNumber.Text.Substring(0, ConferenceNumber.Text.Length - 1);
        }

        private void ConferenceNumber_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Key.Return == e.Key)
            {
                // Return runs the call command with a null parameter.
                _dialNumberViewModel.StartVideoCallCommand.Execute(null);
            }
        }
    }
}
