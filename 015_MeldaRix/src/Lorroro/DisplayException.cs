/*
 * Wraps an exception's details in a display item whose display text is just the message. The
 * details come either from a live exception or from an ExceptionDto, and ToString formats them as
 * a multi-line report. The live-exception constructor sets fields in order inside a try, so if one
 * step throws, the earlier fields keep their values and the rest stay null. A null exception
 * leaves every field null.
 */
using System.Reflection;
using System.Web;

namespace MeldaRix.Lorroro {
    public sealed class DisplayException : DisplayItem {
        public DisplayException() {
        }

        public DisplayException(System.Exception ex) {
            try {
                this.Message = ex.Message;
                this.Source = ex.Source;
                this.Method = ex.TargetSite == default(MethodBase) ? string.Empty : ex.TargetSite.Name;
                this.StackTrace = ex.StackTrace;
                this.MessageTrace = ExceptionExtensions.GetMessageTrace(ex);
            }
            catch {
            }
        }

        public DisplayException(ExceptionDto dto) {
            this.Message = dto.Message;
            this.Source = dto.Source;
            // Only Method and StackTrace arrive URL-encoded in the DTO and are decoded; Message,
            // Source and MessageTrace are copied as they are.
            this.Method = HttpUtility.UrlDecode(dto.Method);
            this.StackTrace = HttpUtility.UrlDecode(dto.StackTrace);
            this.MessageTrace = dto.MessageTrace;
        }

        public override string DisplayText {
            get {
                return this.Message;
            }
        }

        public string Message { get; set; }

        public string Source { get; set; }

        public string Method { get; set; }

        public string StackTrace { get; set; }

        public string MessageTrace { get; set; }

        public override string ToString() {
            // The report has Message, Source and Method lines, then a blank line, then the message
            // trace and the stack trace, each under its own heading.
            var returnString = new System.Text.StringBuilder();
            returnString.AppendLine($"Message: {this.Message}");
            returnString.AppendLine($"Source: {this.Source}");
            returnString.AppendLine($"Method: {this.Method}");
            returnString.AppendLine();
            returnString.AppendLine("Message Trace:");
            returnString.Append(this.MessageTrace);
            returnString.AppendLine();
            returnString.AppendLine("Stack Trace:");
            returnString.Append(this.StackTrace);
            return returnString.ToString();
        }

        public override void ClearDisplay() {
        }
    }
}
