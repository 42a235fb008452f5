/*
 * Presents a task group member by their account's user name, marking members who have no
 * DateJoined as pending and re-raising DisplayString whenever the member's DateJoined changes.
 */
using System.ComponentModel;

namespace US.Todo.ViewModels
{
	public class MemberViewModel : BaseViewModel
	{
		public AccountViewModel AccountViewModel { get; private set; }
		public TaskGroupMember Member { get; private set; }


		public Account Account
		{
			get { return this.AccountViewModel.Account; }
		}

		public MemberViewModel(AccountViewModel accountViewModel, TaskGroupMember member)
			: base(accountViewModel.Controller)
		{
			this.AccountViewModel = accountViewModel;
			this.Member = member;
			// Without this subscription the pending marker would stay on screen after the member
			// joins.
			Member.PropertyChanged += Member_PropertyChanged;
		}

		void Member_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DateJoined")
				OnPropertyChanged("DisplayString");
		}



		public string DisplayString
		{
			get
			{
				if (Member.DateJoined != null && Member.DateJoined.HasValue)
					return AccountViewModel.Account.UserName;
				else
					return string.Format("{0}    (Pending)", AccountViewModel.Account.UserName);
			}
		}
	}
}
