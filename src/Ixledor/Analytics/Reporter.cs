using System;
using System.Collections.Specialized;
using System.Net;
using GenerateLogs.Properties;

namespace Ixledor.Analytics
{
    /// <summary>
    /// Sends events to the analytics address of the settings as an HTTP POST of form fields.
    /// </summary>
    public class Reporter
    {
        public enum ReportSource
        {
            ThistleApp
        }

        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger
            (typeof(Reporter));
        private static Reporter defaultReporter = new Reporter();

        public static Reporter GetDefaultReporter()
        {
            return defaultReporter;
        }

        /// <summary>
        /// A send that fails is logged, never thrown, since the callers are error paths.
        /// </summary>
        public void ReportEvent(string category, string action, string label, ReportSource source)
        {
            try
            {
                NameValueCollection fields = new NameValueCollection();
                fields.Add("category", category);
                fields.Add("action", action);
                fields.Add("label", label);
                fields.Add("source", source.ToString());

                using (WebClient client = new WebClient())
                {
                    client.UploadValues(Settings.Default.AnalyticsUrl, fields);
                }
            }
            catch (Exception ex)
            {
                log.Error("Unable to report event: " + category + " " + action, ex);
            }
        }
    }
}
