using EasyVideoWin.Model;
using EasyVideoWin.ViewModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The contacts page: the signed-in user's contacts, the selected contact's detail, and the
    /// user search that adds contacts.
    /// </summary>
    public partial class ContactsView : UserControl
    {
        public ContactsView()
        {
            InitializeComponent();
            ContactList.ItemsSource = ContactManager.Instance.GetContacts();
            ContactManager.Instance.ContactListChanged += OnContactListChanged;
        }

        /// <summary>
        /// May be raised off the UI thread. AddContact and DeleteContact have already changed the
        /// bound collection in place; a removed selection hides the detail through
        /// SelectionChanged.
        /// </summary>
        private void OnContactListChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if ("ClearList" == e.PropertyName)
                {
                    ContactList.ItemsSource = null;
                    UserSearch.Visibility = Visibility.Collapsed;
                }
                else if ("RefreshList" == e.PropertyName)
                {
                    // Each fetch makes a new collection.
                    ContactList.ItemsSource = ContactManager.Instance.GetContacts();
                }
            });
        }

        private void ContactList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WebCastContactData contact = ContactList.SelectedItem as WebCastContactData;
            if (contact == null)
            {
                ContactDetail.Visibility = Visibility.Collapsed;
                return;
            }
            UserSearch.Visibility = Visibility.Collapsed;
            ContactDetail.DataContext = new ContactDetailViewModel(contact);
            ContactDetail.Visibility = Visibility.Visible;
        }

        private void SearchUser_Click(object sender, RoutedEventArgs e)
        {
            ContactList.SelectedItem = null;
            UserSearch.Visibility = Visibility.Visible;
        }
    }
}
