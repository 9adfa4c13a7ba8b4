/*
 * Base for view models that act on one Item through an upload command and a delete command. The
 * base constructor runs first, then CreateCommands wires each command to a pair of abstract
 * execute and can-execute methods that subclasses supply. When the connection state changes, the
 * inherited handler updates IsOnline, and this class then asks both commands to re-query their
 * can-execute methods, so their enabled state follows connectivity.
 */
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Services;
using MeldaRix.Client.Core.Services.Connection;

namespace MeldaRix.Client.ViewModels
{
	public abstract class SFActionViewModelBase : SFViewModelBase
	{
		private Item _item;

		#region Properties

		public Item Item
		{
			get
			{
				return _item;
			}
			set
			{
				if (_item != value)
				{
					_item = value;
					RaisePropertyChanged("Item");
				}
			}
		}

		private RelayCommand _uploadCommand;

		public RelayCommand UploadCommand
		{
			get
			{
				return _uploadCommand;
			}
			private set
			{
				if (_uploadCommand != value)
				{
					_uploadCommand = value;
					RaisePropertyChanged("UploadCommand");
				}
			}
		}

		private RelayCommand _deleteCommand;

		public RelayCommand DeleteCommand
		{
			get
			{
				return _deleteCommand;
			}
			private set
			{
				if (_deleteCommand != value)
				{
					_deleteCommand = value;
					RaisePropertyChanged("DeleteCommand");
				}
			}
		}

		#endregion

		#region Constructors

		protected SFActionViewModelBase(IAppService appService)
			: base(appService)
		{
			// Called from the constructor, so an override runs before the derived class's own
			// constructor body, and values that body sets are not yet assigned.
			CreateCommands();
		}

		#endregion

		#region Methods
	
		#region Abstract

		protected abstract void ExecuteUploadCommand();

		protected abstract bool CanExecuteUploadCommand();

		protected abstract void ExecuteDeleteCommand();

		protected abstract bool CanExecuteDeleteCommand();

		#endregion
		#region Virtual

		protected virtual void CreateCommands()
		{
			UploadCommand = new RelayCommand(ExecuteUploadCommand, CanExecuteUploadCommand);
			DeleteCommand = new RelayCommand(ExecuteDeleteCommand, CanExecuteDeleteCommand);
		}

		protected override void ConnectionChanged(object sender, ConnectionChangedEventArgs connectionChangedEventArgs)
		{
			// Runs first so that IsOnline already holds the new state when the can-execute methods
			// are re-queried below.
			base.ConnectionChanged(sender, connectionChangedEventArgs);


			// An override of CreateCommands may leave a command unset, hence the null checks.
			if (UploadCommand != null)
			{
				UploadCommand.RaiseCanExecuteChanged();
			}

			if (DeleteCommand != null)
			{
				DeleteCommand.RaiseCanExecuteChanged();
			}
		}

		#endregion
		#endregion
	}
}
