/*
 * Lists users from the contact service that match a search keyword, and lets the user add one as a
 * contact. Each keyword change or refresh starts a background fetch while a progress dialog is
 * shown, and the completed fetch hides the dialog and replaces UserList. AddContactCommand runs
 * the add on a worker and then marks the matching user as no longer addable.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using EasyVideoWin.Model;
using System.Reflection;
using log4net;
using EasyVideoWin.Model.RcmModel.RcmRest;
using System.ComponentModel;
using EasyVideoWin.Helpers;

namespace EasyVideoWin.ViewModel
{
	class UserListViewModel : ViewModelBase
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ObservableCollection<WebCastUserData> _userList = new ObservableCollection<WebCastUserData>();
		private string _searchKeyWord = "";
		public RelayCommand AddContactCommand { get; set; }

		public UserListViewModel()
		{
			AddContactCommand = new RelayCommand(AddContact);
		}

		public ObservableCollection<WebCastUserData> UserList
		{
			get { return _userList; }
			set
			{
				_userList = value;
				OnPropertyChanged("UserList");
			}
		}

		public string SearchKeyWord
		{
			get
			{
				return _searchKeyWord;
			}
			set
			{
				// A fetch starts only when the text actually changes; setting the same text again
				// does nothing.
				if (value.Equals(_searchKeyWord) == false)
				{
					_searchKeyWord = value;
					GetUserListAsync(_searchKeyWord);
				}
			}
		}

		/// <summary>
		/// Sets the field directly, so the setter's fetch does not run; after the search box is
		/// cleared, exactly one fetch runs with the empty keyword.
		/// </summary>
		public void RefreshUserList()
		{
			Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					_searchKeyWord = "";
					ContactManager.Instance.ChangedSearchBoxText("");
				}));
		
			GetUserListAsync(_searchKeyWord);
		}

		private void GetUserListAsync(string keyword)
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += (object sender, DoWorkEventArgs e) =>
			{
				e.Result = ContactManager.Instance.getAllUsers(keyword);
			};

			worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
			{
				// The dialog is hidden here, so it closes whether the fetch failed or succeeded.
				View.ProgressDialog.Instance.Hide();

				if (e.Error != null)
				{
					log.ErrorFormat("failed to getAllUsers, exception: {0}", e.Error);
				}
				else if (e.Result != null)
				{
					// If the result is not that collection type, the cast yields null and UserList
					// becomes null.
					UserList = e.Result as ObservableCollection<WebCastUserData>;
				}
			};

			worker.RunWorkerAsync();
			View.ProgressDialog.Instance.ShowDialog();

			return;
		}

		private void AddContact(object parameter)
		{
			
			BackgroundWorker worker = new BackgroundWorker();

			worker.DoWork += (object sender, DoWorkEventArgs e) =>
			{
				// The command parameter must be a boxed int; any other value throws here, which
				// surfaces as e.Error and is logged.
				int userId = (int)e.Argument;
				e.Result = ContactManager.Instance.AddContact(userId);
			};

			worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
			{
				if (e.Error != null)
				{
					log.ErrorFormat("failed to Add a contact whose userId is {0}", parameter);
				}
				else if (e.Result != null)
				{
					ContactRest contact = e.Result as ContactRest;
					//update person data
					foreach (WebCastUserData person in UserList)
					{
						// Only the first user whose id matches is marked; UserList is re-raised so
						// that bindings read the list again.
						if (person.id == contact.userId)
						{
							person.canAddContact = false;
							OnPropertyChanged("UserList");
							break;
						}
					}
				}

				View.ProgressDialog.Instance.Hide();
			};

			worker.RunWorkerAsync(parameter);
			View.ProgressDialog.Instance.ShowDialog();
			
		}
	}
}
