/*
 * Runs an asynchronous operation in a retry loop that logs each failure and rethrows on
 * non-transient errors or once the counter reaches a limit read from the Support tables. Otherwise
 * it calls RefreshOTar or waits before trying again. CreateDraftMessageAsync forwards to
 * ImportMessageAsync with two extra arguments read from the same tables.
 */
using Aspose.Email;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using System;
using System.Threading.Tasks;

namespace MacMBoxExport
{
    public partial class MailExporter
    {
        /// <summary>
        /// Wraps ImportMessageAsync, passing a boolean and a string read from the Support tables rather
        /// than taking them from the caller.
        /// </summary>
        private async Task<Message> CreateDraftMessageAsync(MailMessage message, bool flag, string destinationUserId)
        {
            return await ImportMessageAsync(message, flag, destinationUserId, Support.IntConstants.GetInt(9168) != 0, Support.StringTable.GetString(41392));
        }

        private async Task<T> ExecuteWithRetryAsync<T>(Func<Task<T>> operation, string label)
        {
            // The counter's start, step, offset and limit all come from Support.IntConstants, so
            // those table values set how many attempts are made.
            int retryCount = Support.IntConstants.GetInt(9192);
            while (true)
            {
                try
                {
                    return await operation();
                }
                catch (Exception ex)
                {
                    // This formatted exception text is logged and is also what the transient and
                    // resource-string checks below inspect.
                    string str = string.Format(ConstantsDll.One, ex);
                    string[] obj = new string[]
                    {
                        Support.StringTable.GetString(2729),
                        str,
                        Support.StringTable.GetString(30383),
                        label,
                        Support.StringTable.GetString(41405),
                        (retryCount + Support.IntConstants.GetInt(9244)).ToString(),
                        Support.StringTable.GetString(25666)
                    };
                    LogDll.WriteErrorLog(string.Concat(obj));
                    // The limit is checked first, so even transient errors stop retrying once it
                    // is reached; the bare throw keeps the original stack trace.
                    if (retryCount + Support.IntConstants.GetInt(9252) >= Support.IntConstants.GetInt(9256) || !IsTransientError(ex, str))
                    {
                        throw;
                    }
                    ApiException apiException = ex as ApiException;
                    // A ShortResourceStrings match or this status code takes the refresh path,
                    // which retries at once with no delay.
                    if (ContainsAny(str, ShortResourceStrings) || (apiException != null && apiException.ResponseStatusCode == Support.IntConstants.GetInt(9260)))
                    {
                        if (!RefreshOTar())
                        {
                            LogDll.WriteErrorLog(Support.StringTable.GetString(41426) + label);
                            throw;
                        }
                    }
                    else
                    {
                        // GetRetryDelay gets the current count, so the wait can differ from one
                        // attempt to the next.
                        await Task.Delay(GetRetryDelay(ex, retryCount));
                    }
                }
                // This is reached only after a failed attempt that was not rethrown.
                retryCount += Support.IntConstants.GetInt(9272);
            }
        }
    }
}
