/*
 * Collects text events for one transaction at a time and appends them to a log file with the
 * elapsed time. BeginTransaction stamps the local time and starts a new stopwatch. AddEvent queues
 * indented lines. EndTransaction stops the timer and flushes the queue while holding the same
 * lock. File-write failures are swallowed, and the queue is emptied either way.
 */
namespace MeldaRix.Client.Windows.Umt.Core
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;

	using Lorroro;

	public class TextProfiler : IDiagnosticProfiler
	{
		private string logFilePath;

		protected Stopwatch sw;

		private readonly object eventsLock = new object();

		private readonly List<string> events = new List<string>();

		public TextProfiler(string logFilePath)
		{
			this.LogFilePath = logFilePath;
		}

		public string LogFilePath
		{
			get
			{
				return this.logFilePath;
			}

			// Any bad path leaves the stored path empty, which makes LogEvents skip writing. This
			// covers a blank path or a directory that cannot be created. For example,
			// "logs\run.txt" creates "logs" if it is missing, while a bare "run.txt" has no
			// directory part and is kept as given.
			set
			{
				try
				{
					this.logFilePath = value;
					if (string.IsNullOrWhiteSpace(this.logFilePath))
					{
						throw new Exception("Null/Empty Log File Path.");
					}

					var dir = Path.GetDirectoryName(this.logFilePath);
					if (string.IsNullOrEmpty(dir) || Directory.Exists(dir))
					{
						return;
					}

					Directory.CreateDirectory(dir);
				}
				catch (Exception)
				{
					this.logFilePath = string.Empty;
				}
			}
		}

		public void AddEvent(string format, params object[] args)
		{
			lock (this.eventsLock)
			{
				// The two-space indent sets event lines apart from the unindented BEGIN/END and
				// timestamp lines.
				this.events.Add("  " + string.Format(format, args));
			}
		}

		public void AddEvent(Exception ex)
		{
			this.AddEvent("** ERROR:  {0}", ex.Message);
		}

		/// <summary>
		/// This has no lock of its own. It relies on EndTransaction, its only caller, holding
		/// eventsLock.
		/// </summary>
		private void LogEvents()
		{
			if (String.IsNullOrEmpty(this.LogFilePath))
			{
				return;
			}

			try
			{
				using (var sr = new StreamWriter(this.LogFilePath, append: true))
				{
					if (this.events.Count > 0)
					{
						foreach (var evt in this.events)
						{
							sr.WriteLine(evt);
						}
					}
					else
					{
						sr.WriteLine("No events recorded");
					}

					// The N0 format adds group separators for the current culture, for example "~
					// 1,234 ms".
					sr.WriteLine("~ {0:N0} ms", this.sw.ElapsedMilliseconds);
					sr.WriteLine();
				}
			}
			catch (Exception)
			{
				// don't do anything - we don't want to break anything just because we couldn't log..
			}
			finally
			{
				// Clearing in finally stops a failed write from carrying events into the next
				// transaction's output.
				this.events.Clear();
			}
		}

		public void BeginTransaction(string format = "", params object[] args)
		{
			lock (this.eventsLock)
			{
				this.events.Add(string.Format("@ {0}", DateTime.Now));
				this.events.Add("BEGIN: " + string.Format(format, args));
				this.StartTimer();
			}
		}

		public void EndTransaction(string format = "", params object[] args)
		{
			lock (this.eventsLock)
			{
				this.StopTimer();
				this.events.Add("END: " + string.Format(format, args));
				this.LogEvents();
			}
		}

		public long Elapsed
		{
			get
			{
				if (this.sw == null)
				{
					return 0;
				}

				var ms = this.sw.ElapsedMilliseconds;

				// This reports whole seconds, truncated, not milliseconds. For example, 2,999 ms
				// gives 2.
				return (int)(ms / 1000);
			}
		}

		private void StartTimer()
		{
			// A new stopwatch for each transaction means Elapsed, read after EndTransaction,
			// reports the most recent transaction's duration.
			this.sw = new Stopwatch();
			this.sw.Start();
		}

		private void StopTimer()
		{
			if (this.sw == null || !this.sw.IsRunning)
			{
				return;
			}

			this.sw.Stop();
		}
	}
}
