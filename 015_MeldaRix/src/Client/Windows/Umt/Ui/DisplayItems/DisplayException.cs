/*
 * Holds an exception's message, source, method, message trace and stack trace as plain strings for
 * display. It is built either from a live Exception or from an ExceptionDto, and ToString lays the
 * fields out as a labelled text block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    #region DisplayException

    public sealed class DisplayException : DisplayItem
    {
        #region ctors
        public DisplayException() { }

        /// <summary>
        /// Any failure while copying, for example a null ex, is swallowed. Properties set before
        /// the failure keep their values and the rest stay null.
        /// </summary>
        public DisplayException(Exception ex)
        {
            try
            {
                // source and method may be null if we're catching a low-level ex
                Message = ex.Message;
                Source = ex.Source;
                Method = (ex.TargetSite == null) ? string.Empty :ex.TargetSite.Name;
                StackTrace = ex.StackTrace;
                MessageTrace = ex.GetMessageTrace();
            }
            catch { }
        }

        /// <summary>
        /// The DTO's method and stack trace are URL-encoded and are decoded here; its message,
        /// source and message trace are used as given.
        /// </summary>
        public DisplayException(Core.ExceptionDto dto)
        {
            Message = dto.Message;
            Source = dto.Source;
            Method = HttpUtility.UrlDecode(dto.Method);
            StackTrace = HttpUtility.UrlDecode(dto.StackTrace);
            MessageTrace = dto.MessageTrace;
        }
        #endregion ctors

        #region DisplayItem
        public override string DisplayText
        {
            get { return Message; }
        }
        #endregion DisplayItem

        #region properties

        public string Message { get; set; }
        
        public string Source { get; set; }

        public string Method { get; set; }

        public string StackTrace { get; set; }

        public string MessageTrace { get; set; }

        #endregion properties

        #region Methods

        /// <summary>
        /// The message trace and stack trace are appended as they are after their headings, with a
        /// blank line between sections.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendLine("Message: " + Message);
            sb.AppendLine("Source: " + Source);
            sb.AppendLine("Method: " + Method);
            sb.AppendLine();
            sb.AppendLine("Message Trace:");
            sb.Append(MessageTrace);
            sb.AppendLine();
            sb.AppendLine("Stack Trace:");
            sb.Append(StackTrace);
            return sb.ToString();
        }

        #endregion Methods

        public override void ClearDisplay()
        {
            // nothing to clear.
        }
    }

    #endregion DisplayException

}
