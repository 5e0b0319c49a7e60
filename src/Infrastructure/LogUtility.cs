/*
 * Formats exceptions and plain messages as "Label : value" lines for logging.
 */
namespace AmpMonitor.Infrastructure
{
    using System;
    using System.Text;

    public class LogUtility
    {
        public static string BuildExceptionMessage(Exception x)
        {
            Exception logException = x;
            // Only one level is unwrapped. When an inner exception exists, the outer one's details
            // are left out, and deeper inner exceptions are not followed.
            if (x.InnerException != null)
            {
                logException = x.InnerException;
            }

            var builder = new StringBuilder();

            builder.AppendFormat("{0} : {1}", "Message", logException.Message).AppendLine();
            builder.AppendFormat("{0} : {1}", "Source", logException.Source).AppendLine();
            builder.AppendFormat("{0} : {1}", "Stack Trace", logException.StackTrace).AppendLine();
            // A null TargetSite or Source is written as an empty value after the label.
            builder.AppendFormat("{0} : {1}", "TargetSite", logException.TargetSite).AppendLine();

            return builder.ToString();
        }

        public static string BuildMessage(string message)
        {
            var builder = new StringBuilder();
            builder.AppendFormat("{0} : {1}", "Message", message).AppendLine();
            return builder.ToString();
        }
    }
}
