/*
 * Buffers event lines in memory and appends them to a text file when a transaction ends.
 * BeginTransaction records a timestamp and starts a fresh stopwatch, and AddEvent adds indented
 * lines. EndTransaction stops the timer, writes the buffered lines followed by the elapsed
 * milliseconds, then clears the buffer. Every public method that changes the buffer takes
 * _eventsLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace MeldaRix.Lorroro
{
    public class TextProfiler : IDiagnosticProfiler
    {
        private string _logFilePath;

        protected Stopwatch _sw;

        private readonly List<string> _events = new List<string>();
        private readonly object _eventsLock = new object();
        

        public string LogFilePath
        {
            get
            {
                return _logFilePath;
            }
            set
            {
                // An empty path, or any failure while creating its directory, is swallowed and
                // leaves the path empty, which makes LogEvents skip writing.
                try
                {
                    _logFilePath = value;

                    if (string.IsNullOrWhiteSpace(_logFilePath))
                    {
                        throw new Exception("Null/Empty Log File Path.");
                    }

                    string dir = Path.GetDirectoryName(_logFilePath);

                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                }
                catch (Exception)
                {
                    _logFilePath = string.Empty;
                }
            }
        }

        public TextProfiler(string logFilePath)
        {
            this.LogFilePath = logFilePath;
        }

        public void AddEvent(string format, params object[] args)
        {
            lock (_eventsLock)
            {
                // The two-space prefix indents events below the BEGIN and END lines.
                _events.Add("  " + string.Format(format, args));
            }
        }


        public void AddEvent(Exception ex)
        {
            AddEvent("** ERROR:  {0}", ex.Message);
        }

        /// <summary>
        /// Called only from EndTransaction, while _eventsLock is held.
        /// </summary>
        private void LogEvents()
        {
            if (string.IsNullOrEmpty(this.LogFilePath))
            {
                return;
            }

            try
            {
                using (var sw = new StreamWriter(this.LogFilePath, true))
                {
                    if (_events.Count > 0)
                    {
                        foreach (var e in _events)
                        {
                            sw.WriteLine(e);
                        }
                    }
                    else
                    {
                        sw.WriteLine("No events recorded");
                    }

                    sw.WriteLine("~ {0:N0} ms", _sw.ElapsedMilliseconds);
                    sw.WriteLine();
                }
            }
            catch (Exception)
            {
                // screw it
            }
            finally
            {
                // The buffer is cleared even when writing fails, so events from a failed write are
                // dropped rather than carried into the next transaction.
                _events.Clear();
            }
        }

        public void BeginTransaction(string format = "", params object[] args)
        {
            lock (_eventsLock)
            {
                _events.Add($"@ {DateTime.Now}");
                _events.Add("BEGIN: " + string.Format(format, args));

                this.StartTimer();
            }
        }

        public void EndTransaction(string format = "", params object[] args)
        {
            lock (_eventsLock)
            {
                this.StopTimer();

                _events.Add("END: " + string.Format(format, args));
                this.LogEvents();
            }
        }

        /// <summary>
        /// Whole seconds, truncated: 2,500 ms gives 2. The value is zero before any transaction has
        /// started.
        /// </summary>
        public long Elapsed => _sw == null ? 0 : (int)(_sw.ElapsedMilliseconds / 1000);
        
        private void StartTimer()
        {
            // A new Stopwatch for each transaction, so the elapsed time covers only the current
            // one.
            _sw = new Stopwatch();
            _sw.Start();
        }

        private void StopTimer()
        {
            if (_sw != null && _sw.IsRunning)
            {
                _sw.Stop();
            }
        }
    }
}
