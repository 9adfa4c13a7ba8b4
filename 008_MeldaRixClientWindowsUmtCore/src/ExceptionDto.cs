/*
 * Copies an exception's message, source, method name, stack trace and message trace into plain
 * serializable strings, URL-encoding the method name and stack trace; a null exception leaves
 * every property null.
 */
namespace MeldaRix.Client.Windows.Umt.Core
{
	using System;
	using System.Web;

	using Lorroro;

	[Serializable]
	public sealed class ExceptionDto
	{
		public ExceptionDto()
		{
		}

		public ExceptionDto(Exception ex)
		{
			if (ex == null)
			{
				return;
			}

			this.Message = ex.Message;
			this.Source = ex.Source;
			// Method becomes an empty string rather than null when TargetSite is null.
			this.Method = ex.TargetSite == null ? string.Empty : HttpUtility.UrlEncode(ex.TargetSite.Name);
			this.StackTrace = HttpUtility.UrlEncode(ex.StackTrace);
			this.MessageTrace = ex.GetMessageTrace();
		}

		public string Message { get; set; }

		public string Source { get; set; }

		public string Method { get; set; }

		public string StackTrace { get; set; }

		public string MessageTrace { get; set; }
	}
}
