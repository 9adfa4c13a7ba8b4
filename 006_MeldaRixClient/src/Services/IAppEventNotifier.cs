/*
 * Exposes application lifecycle events (launching, activation, deactivation, closing) and an event
 * that carries unhandled exceptions as ExceptionEventArgs.
 */
using System;

namespace MeldaRix.Client.Services
{
	public interface IAppEventNotifier
	{
		event EventHandler ApplicationLaunching;
		event EventHandler ApplicationActivated;
		event EventHandler ApplicationDeactivated;
		event EventHandler ApplicationClosing;
		event EventHandler<ExceptionEventArgs> ApplicationUnhandledException;
	}
}
