/*
 * Base view model that ties a view's state flags to the app's connection, messaging and
 * dispatching services. Construction stores the app service and reads the current connection
 * state. After that, a change of IsVisible subscribes or unsubscribes the connection handler,
 * which keeps IsOnline current. Property changes raised through the RaisePropertyChanged override
 * go onto the UI dispatcher when one is initialized, and a change of IsLoaded also registers or
 * unregisters messages. The action helpers await an action and pass any failure to
 * HandleActionResult, which reports or logs it and broadcasts an ErrorMessage.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MeldaRix.Client.Core;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels.Services;
using MeldaRix.Api.Client;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Core.Actions;
using System.Net.Http;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Client.Core.Extensions;

using System.Diagnostics.CodeAnalysis;
using GalaSoft.MvvmLight.Messaging;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Exceptions;

using System.Runtime.CompilerServices;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.ViewModels
{
	[DebuggerDisplay("{GetType().Name}: IsLoaded = {IsLoaded}")]
	public abstract class SFViewModelBase : ViewModelBase
	{
		#region Members

		private IAppService _appService;
		private IActionService _actionService;
		private bool? _isOnline;

		#endregion
		#region Properties

		#region Services

		public IAppService AppService
		{
			get
			{
				return _appService;
			}
			protected set
			{
				if (_appService != value)
				{
					_appService = value;
					// MeldaRixClient and ReportingService are read through AppService, so their
					// bindings are refreshed too.
					RaisePropertyChanged("MeldaRixClient");
					RaisePropertyChanged("ReportingService");
					RaisePropertyChanged("AppService");
				}
			}
		}

		[NotNull]
		public IMeldaRixClient MeldaRixClient
		{
			get
			{
				return AppService.MeldaRixClient;
			}
		}

		public IReportingService ReportingService
		{
			get
			{
				return AppService.ReportingService;
			}
		}

		public INavigationService NavigationService
		{
			get { return ServiceLocator.Current.GetInstance<INavigationService>(); }
		}

		/// <summary>
		/// Hides the inherited messenger so that registrations and Unregister calls here go to
		/// Messenger.Current.
		/// </summary>
		protected new IMessenger MessengerInstance
		{
			get
			{
				return Messenger.Current;
			}
		}

		#endregion
		
		[AutoNotifier.AutoNotifierIgnore()]
		public IActionService ActionService
		{
			// Resolved on first access and cached, so later reads return the same instance.
			get { return _actionService ?? (_actionService = ServiceLocator.Current.GetInstance<IActionService>()); }
		}

		//Set by connectionService. For current status, use AppService.ConnectionService.IsConnected()
		public bool? IsOnline
		{
			get
			{
				return _isOnline;
			}
			internal set
			{
				if (_isOnline == value)
				{
					return;
				}

				_isOnline = value;
				RaisePropertyChanged("IsOnline");
			}
		}

		private bool _isLoaded;

		public bool IsLoaded
		{
			get
			{
				return _isLoaded;
			}
			set
			{
				if (_isLoaded != value)
				{
					_isLoaded = value;
					RaisePropertyChanged("IsLoaded");
				}
			}
		}

		private bool _isBusy;

		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}
			set
			{
				if (_isBusy != value)
				{
					_isBusy = value;
					RaisePropertyChanged("IsBusy");
				}
			}
		}

		private bool? _isVisible;

		public bool? IsVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				if (_isVisible == value)
				{
					return;
				}
				_isVisible = value;
				RaisePropertyChanged("IsVisible");
			}
		}

		private bool _isInUse;

		public bool IsInUse
		{
			get
			{
				return _isInUse;
			}
			set
			{
				if (_isInUse != value)
				{
					_isInUse = value;
					RaisePropertyChanged("IsInUse");
				}
			}
		}
		
		#endregion
		#region Constructors

		protected SFViewModelBase(IAppService appService)
		{
			AppService = appService;
			InitViewModel();
		}

		#endregion
		#region Statics

		/// <summary>
		/// Returns true on success. Any exception, including a cancellation, goes to
		/// HandleActionResult and becomes false instead of being rethrown.
		/// </summary>
		public static async Task<bool> SafeActionExecute(Func<Task> actionToExecute, BreadcrumbBase breadcrumbBase)
		{
			try
			{

				await actionToExecute().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				return true;
			}
			catch (Exception e)
			{
				HandleActionResult(e, breadcrumbBase);
				return false;
			}
		}

		/// <summary>
		/// The response carries any failure in its Exception property. It is returned unchanged
		/// after handling, so callers can still inspect it.
		/// </summary>
		public async Task<ActionResult<T>> ExecuteActionAsync<T>(Task<ActionResult<T>> action, BreadcrumbBase breadcrumbBase, bool suppressException = false)
		{
			var reponse = await action.ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			HandleActionResult(reponse.Exception, breadcrumbBase, suppressException);
			return reponse;
		}

		public async Task<ActionResult> ExecuteActionAsync(Task<ActionResult> action, BreadcrumbBase breadcrumbBase, bool suppressException = false)
		{
			var reponse = await action.ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			HandleActionResult(reponse.Exception, breadcrumbBase, suppressException);
			return reponse;
		}

		public async Task<ActionResult<T>> ExecuteActionAsync<T>(SafeAction<T> action, BreadcrumbBase breadcrumbBase, bool suppressException = false)
		{
			var response = await action;
			HandleActionResult(response.Exception, breadcrumbBase, suppressException);
			return response;
		}

		public async Task<ActionResult> ExecuteActionAsync(SafeAction action, BreadcrumbBase breadcrumbBase, bool suppressException = false)
		{
			var response = await action;
			HandleActionResult(response.Exception, breadcrumbBase, suppressException);
			return response;
		}

		/// <summary>
		/// Does nothing when there is no exception or when suppressed. Otherwise non-ignorable
		/// exceptions go to the reporting service and ignorable ones only to the logger. Then,
		/// unless the exception is a task cancellation, an ErrorMessage notifies the user.
		/// </summary>
		protected static void HandleActionResult(Exception actionException, BreadcrumbBase breadcrumbBase, bool suppressException = false)
		{
			if (actionException == null || suppressException)
				return;
			
			if (!actionException.IsIgnorableException())
			{
				ServiceLocator.Current.GetInstance<IReportingService>().HandledException(actionException);
			}
			else
			{
				ServiceLocator.Current.GetInstance<ILogger>().Error(actionException);
			}

			// For Cancelled Tasks, we should stay silent.
			if (actionException is TaskCanceledException)
				return;


			// Replaced by a displayable message when the HTTP failure's HResult matches one of the
			// certificate codes below. Other HResults fall through.
			Exception brandNewException = null;

			var httpException = actionException as HttpRequestException;
			if (httpException != null)
			{
				switch (httpException.HResult)
				{
					case -2147012859://SEC_E_CERT_EXPIRED
						brandNewException = new UserDisplayableException(ViewModelResources.Current.CertificateExpired);
						break;
					case -2147012858://SEC_E_WRONG_PRINCIPAL
						brandNewException = new UserDisplayableException(ViewModelResources.Current.CertificateBadHost);
						break;
					case -2147012851://SEC_E_UNTRUSTED_ROOT
						brandNewException = new UserDisplayableException(ViewModelResources.Current.CertificateSelfSigned);
						break;
				}
			}

			// Without a breadcrumb the original exception is sent as is. With one, the breadcrumb
			// wraps it and its text travels with the message, or an empty string when there is
			// none.
			if (brandNewException == null)
				brandNewException = (breadcrumbBase == null ? actionException : breadcrumbBase.ToException(actionException));

			var breadcrumb = breadcrumbBase == null ? String.Empty : breadcrumbBase.Breadcrumb;

			Messenger.Current.Send(new ErrorMessage(brandNewException, breadcrumb));
		}
		#endregion
		#region Methods

		#region Lifecycle

		private void InitViewModel()
		{
			this.PropertyChanged += SFViewModelBase_PropertyChanged;

			// Seeds IsOnline before any connection handler is attached, since subscribing happens
			// only once IsVisible becomes true.
			IsOnline = AppService.ConnectionService.IsConnected();//check connection
		}		

		private void SFViewModelBase_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsVisible")
			{

				if (IsVisible == true)//register for connection events
				{
					// Removing before adding keeps a single subscription even if this branch runs
					// again while already subscribed.
					AppService.ConnectionService.ConnectionChanged -= ConnectionChanged;
					AppService.ConnectionService.ConnectionChanged += ConnectionChanged;
				}
				else//unregister for connection events
				{
					AppService.ConnectionService.ConnectionChanged -= ConnectionChanged;
				}
				// Refreshes the state, because events raised while unsubscribed never reached
				// IsOnline.
				IsOnline = AppService.ConnectionService.IsConnected();
			}
		}

		protected virtual void ConnectionChanged(object sender, ConnectionChangedEventArgs connectionChangedEventArgs)
		{
			IsOnline = connectionChangedEventArgs.IsConnected;
			ConnectionedChanged(sender, connectionChangedEventArgs);
		}

		[Obsolete("Use ConnectionChanged instead")]
		protected virtual void ConnectionedChanged(object sender, ConnectionChangedEventArgs connectionChangedEventArgs)
		{
		}
		#endregion
		#endregion

		/// <summary>
		/// Returns the flags to their initial values. Setting IsVisible back to null leads to the
		/// connection handler being removed. Clearing IsLoaded runs UnregisterMessages only if it
		/// was true, so the final Unregister also covers the case where it was already false.
		/// </summary>
		public virtual void Reset()
		{
			IsLoaded = false;
			IsBusy = false;
			IsVisible = null;
			IsInUse = false;

			MessengerInstance.Unregister(this);
		}		

		/// <summary>
		/// Invoked from RaisePropertyChanged for IsLoaded, so true registers messages and false
		/// unregisters them.
		/// </summary>
		protected void OnIsLoadedChanged()
		{
			if (IsLoaded)
			{
				RegisterMessages();
			}
			else
			{
				UnregisterMessages();
			}
		}

		protected virtual void RegisterMessages()
		{
		}

		/// <summary>
		/// The default removes every registration of this instance from Messenger.Current.
		/// </summary>
		protected virtual void UnregisterMessages()
		{
			MessengerInstance.Unregister(this);
		}

		IUIDispatcherService dispatcherOverride;

		public void OverrideDispatcher(IUIDispatcherService dispatcher)
		{
			dispatcherOverride = dispatcher;
		}

		/// <summary>
		/// A dispatcher set through OverrideDispatcher takes precedence over the app service's
		/// dispatcher.
		/// </summary>
		public IUIDispatcherService GetDispatcher()
		{
			if (dispatcherOverride != null)
				return dispatcherOverride;

			return AppService.DispatcherService;
		}

		/// <summary>
		/// OnIsLoadedChanged runs synchronously on the calling thread in both branches. So message
		/// registration can happen before a dispatched notification is delivered.
		/// </summary>
		public override void RaisePropertyChanged([CallerMemberName]string propertyName = null)
		{
			bool raiseLoaded = (propertyName == "IsLoaded");

			var dispatcher = GetDispatcher();

			if (dispatcher.IsInitialized())
			{
				dispatcher.CheckBeginInvokeOnUI(() =>
				{
					RaisePropertyChangedOnCurrentThread(propertyName);
				});
			}
			else//for tests
			{
				RaisePropertyChangedOnCurrentThread(propertyName);
			}


			if (raiseLoaded)
			{
				OnIsLoadedChanged();
			}
		}


		protected void RaisePropertyChangedOnCurrentThread(string propertyName)
		{
			base.RaisePropertyChanged(propertyName);
		}

		public void OnPropertyChanged([CallerMemberName]string name = null)
		{
			RaisePropertyChanged(name);
		}

		/// <summary>
		/// Gets the name from an expression, so () =&gt; IsBusy yields "IsBusy", and raises it
		/// through the dispatching override.
		/// </summary>
		public void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
		{
			RaisePropertyChanged(GetPropertyName(propertyExpression));
		}
	}
}
