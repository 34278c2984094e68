/*
 * Wakes a web application by sending a request to a URL and reading the whole response.
 * ExecuteTask takes the URL as its second argument and applies a configurable timeout. It sends
 * the request with the service account's default credentials, then logs the response length and,
 * when a separate trace switch allows, the start of the body. Errors get the URL attached and go
 * through the Enterprise Library exception policy, which decides whether to rethrow.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Net;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using TALNENOR.DOT.Common;
using System.IO;
using System.Configuration;

namespace TALNENOR.DOT.TaskService.Task
{
    public class HTTPWakeUpTask : ServiceTaskBase, IServiceTask
    {
        /// <summary>
        /// Holds the message of the last caught exception; a later successful run does not clear
        /// it.
        /// </summary>
        public string ErrorMsg = "";

        public HTTPWakeUpTask()
            : base("HTTPWakeUpTask", "0.1")
        {
        }

        public void ExecuteTask()
        {
            ExecuteTask("TALNENOR.DOT.TaskService", "");
        }

        public void ExecuteTask(string pDBConnectionKey)
        {
            ExecuteTask(pDBConnectionKey, "");
        }

        /// <summary>
        /// Unlike the settings-based tasks, the second argument here is the URL itself; the
        /// connection key is only traced.
        /// </summary>
        public void ExecuteTask(string pDBConnectionKey, string pUrl)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "HTTPWakeUpTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pDBConnectionKey=" + pDBConnectionKey, "HTTPWakeUpTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pUrl=" + pUrl, "HTTPWakeUpTask:ExecuteTask()");

            if (LogSwitch.TraceInfo) Logger.Write("WakeUp Task Executed", "BackgroundTask", 3, 1, TraceEventType.Information, "Background Task Executed");

            // Outside the try, so a missing URL reaches the caller without passing through the
            // exception policy.
            if (string.IsNullOrEmpty(pUrl))
                throw new ApplicationException("URL command string is missing");

            HttpWebResponse response = null;
            try
            {
                // HttpWebRequest.Timeout is in milliseconds, so the default is 100 seconds. A
                // WakeUpTimeout of 30000 gives 30 seconds, and a non-numeric value throws into the
                // catch below.
                int Timeout = 100000;
                if (System.Configuration.ConfigurationManager.AppSettings["WakeUpTimeout"] != null)
                    Timeout = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["WakeUpTimeout"]);

                HttpWebRequest request = WebRequest.Create(pUrl) as HttpWebRequest;
                // Follows at most 4 redirects and, because the header limit is in kilobytes,
                // accepts up to 4 KB of response headers.
                request.MaximumAutomaticRedirections = 4;
                request.MaximumResponseHeadersLength = 4;
                request.Timeout = Timeout;
                // Credentials may be required for your server
                request.Credentials = CredentialCache.DefaultCredentials;
                // Error statuses such as 404 or 500 surface as a WebException from GetResponse,
                // not as a response carrying that status.
                response = request.GetResponse() as HttpWebResponse;

                Debug.WriteLineIf(TheSwitch.TraceInfo, string.Format("Response Status is {0}", response.StatusCode.ToString()), "HTTPWakeUpTask:ExecuteTask()");
                Debug.WriteLineIf(TheSwitch.TraceInfo, string.Format("Content length is {0}", response.ContentLength), "HTTPWakeUpTask:ExecuteTask()");
                Debug.WriteLineIf(TheSwitch.TraceInfo, string.Format("Content type is {0}", response.ContentType), "HTTPWakeUpTask:ExecuteTask()");

                // Get the stream associated with the response.
                Stream receiveStream = response.GetResponseStream();

                // Pipes the stream to a higher level stream reader with the required encoding format.
                StreamReader readStream = new StreamReader(receiveStream, Encoding.UTF8);

                string ResponseBuffer = readStream.ReadToEnd();

                // This switch is separate from TheSwitch, so body logging can be turned on without
                // enabling verbose tracing.
                TraceSwitch ResponseSwitch = new TraceSwitch("TALNENOR.DOT.TaskService.HTTPWakeUpTask.Response.LogSwitch", "Switch to turn on/off logging of response content.");

                // Always logs the switch level and ContentLength, which is -1 when the server
                // sends no length.
                Logger.Write(string.Format("ResponseSwitch = {0}\nLength = {1}", ResponseSwitch.Level, response.ContentLength), "TALNENOR.DOT.Model.TaskService.Task.HTTPWakeUpTask", 1, 1, TraceEventType.Information, "HTTPWakeUpTask Response");
                // Warning level or above logs the body capped at 2000 characters; a 5000-character
                // page logs only its first 2000.
                if (ResponseSwitch.TraceWarning || ResponseSwitch.TraceVerbose)
                    Logger.Write(ResponseBuffer.Substring(0, Math.Min(2000, ResponseBuffer.Length)), "TALNENOR.DOT.Model.TaskService.Task.HTTPWakeUpTask", 1, 1, TraceEventType.Information, "HTTPWakeUpTask Response");

                // If anything above throws, the finally below closes the response.
                response.Close();
                readStream.Close();

                Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "HTTPWakeUpTask:ExecuteTask()");

            }
            catch (System.Exception ex)
            {
                ErrorMsg = ex.Message;

                Debug.WriteLineIf(TheSwitch.TraceVerbose, "An Error was encountered Executing WakeUp Task" + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "HTTPWakeUpTask:ExecuteTask()");

                // The exit trace at the end of the try was skipped, so it is written here instead.
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "HTTPWakeUpTask:ExecuteTask()");

                // Exception.Data.Add throws on a duplicate key. If an inner layer already stored
                // URL, the value goes under a fresh GUID key instead.
                if (ex.Data.Contains("URL"))
                    ex.Data.Add(Guid.NewGuid().ToString(), pUrl);
                else
                    ex.Data.Add("URL", pUrl);

                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow)
                {
                    throw;
                }
            }
            finally
            {
                // The null check covers failures in request creation or GetResponse, which leave
                // no response to close.
                if (response != null) response.Close();
            }

        }

    }
}
