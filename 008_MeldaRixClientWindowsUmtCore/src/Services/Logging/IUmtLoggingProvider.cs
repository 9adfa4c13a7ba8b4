/*
 * Contract for UMT logging that exposes log folder paths, a console switch and an error-reporting
 * service. It reports entries, plain messages or exceptions.
 */
using System;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Services.ErrorReporting;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using Serilog.Events;

namespace MeldaRix.Client.Windows.Umt.Core.Services.Logging
{
	/// <summary>
	/// Provides the ability to log UMT actions and messages.
	/// </summary>
	public interface IUmtLoggingProvider
	{
		string LogsRootFolderPath { get; }
		string CurrentLogFolderPath { get; }
		string DailyLogFolderName { get; }
		bool LogToConsole { get; set; }

		IErrorReportingService ErrorReportingService { get; set; }

		void Report([NotNull] ILogEntry entry);

		void Report(
			[NotNull] string message,
			LogEventLevel level = LogEventLevel.Information);

		/// <summary>
		/// Message defaults to null and isfatal to false, so a bare call reports the exception as
		/// non-fatal.
		/// </summary>
		void Report(
			[NotNull] Exception ex,
			string message = null,
			bool isfatal = false);
	}
}
