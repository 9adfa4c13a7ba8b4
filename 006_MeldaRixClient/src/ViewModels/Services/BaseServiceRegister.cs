/*
 * Registers the client's services into a SimpleIoc container in one fixed sequence.
 * RegisterServices calls platform hooks that subclasses must implement, virtual hooks with default
 * registrations and four direct registrations, then wires two static helpers. Later steps depend
 * on earlier ones: the action service and the capability factory resolve IAppService, and the
 * final step resolves IUIDispatcherService. A subclass that changes the order must keep those
 * registrations ahead of the steps that use them.
 */
using GalaSoft.MvvmLight.Ioc;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using System;using MeldaRix.Client.ViewModels.Extensions;
using MeldaRix.Client.ViewModels.Services;using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.ViewModels;
using Stopwatch=MeldaRix.Api.Client.Logging.Stopwatch;

namespace MeldaRix.Client.ViewModels.Services
{
    public abstract class BaseServiceRegister : IServiceRegister
    {
        /// <summary>
        /// Abstract, so each subclass supplies the event and decides when it is raised; nothing in
        /// this class raises it.
        /// </summary>
        public abstract event EventHandler<EventArgs> NavigationServiceRegistered;

        protected abstract string GetVersionNumber();
        protected abstract string GetToolName();
        protected abstract string GetDefaultApiControlPlane();
        protected abstract void RegisterUIDispatcher(SimpleIoc ioc);
        protected abstract void RegisterConnectionService(SimpleIoc ioc);
        protected abstract void RegisterClipboardService(SimpleIoc ioc);
        protected abstract void RegisterLoggingService(SimpleIoc ioc);
        protected abstract void RegisterDownloadService(SimpleIoc ioc);
        protected abstract void RegisterAnalyticsService(SimpleIoc ioc);
        protected abstract void RegisterErrorReportingService(SimpleIoc ioc);
        protected abstract void RegisterReportingService(SimpleIoc ioc);
        protected abstract void RegisterCoreAppService(SimpleIoc ioc);

        /// <summary>
        /// Takes no container because the stopwatch type goes to StopwatchFactory. The alias at the
        /// top makes it the logging Stopwatch rather than System.Diagnostics.Stopwatch.
        /// </summary>
        protected virtual void RegisterStopwatch()
        {
            StopwatchFactory.RegisterStopwatch<Stopwatch>();
        }

        protected virtual void RegisterContactService(SimpleIoc ioc)
        {
            // False registers lazily, so ContactService is built on first request and then
            // resolves IMeldaRixClient through the service locator.
            ioc.TryRegister<IContactService, ContactService>(false);
        }

        protected virtual void RegisterActionService(SimpleIoc ioc)
        {
            // The factory reads IAppService from the same container, which RegisterCoreAppService
            // fills one step earlier in RegisterServices.
            ioc.TryRegister<IActionService>(() => new ActionService(ioc.GetInstance<IAppService>()), true);
        }

        protected virtual Func<Uri, CapabilityService> GetCapabilityFactory()
        {
            // IAppService is looked up through ServiceLocator on each call of the returned
            // function, not when the factory is built.
            return (url) => new CapabilityService(ServiceLocator.Current.GetInstance<IAppService>(), new ODataObject() { url = url });
        }

        public virtual void RegisterServices(SimpleIoc ioc)
        {
            RegisterUIDispatcher(ioc);
            RegisterConnectionService(ioc);
            RegisterClipboardService(ioc);
            RegisterLoggingService(ioc);
            RegisterDownloadService(ioc);
            RegisterStopwatch();
            RegisterAnalyticsService(ioc);
            RegisterErrorReportingService(ioc);
            RegisterReportingService(ioc);
            RegisterContactService(ioc);            
            // These four are registered directly rather than through an overridable hook.
            ioc.TryRegister<IItemService, ItemService>();
            ioc.TryRegister<ITransferQueueService, TransferQueueService>();
            ioc.TryRegister<IUserLogService, UserLogService>();
            ioc.TryRegister<ILocalUserService, LocalUserService>();

            RegisterCoreAppService(ioc);

            RegisterActionService(ioc);

            CapabilityFactory.Register(GetCapabilityFactory());
            // Runs after every registration because it resolves IUIDispatcherService from the
            // container and hands it to PropertyChangedHelper.
            PropertyChangedHelper.SetDispatcherService( ioc.GetInstance<IUIDispatcherService>());
        }
    }
}
