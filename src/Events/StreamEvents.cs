/*
 * Posts a streaming command to the host and reads the still-open response as a series of
 * boundary-delimited parts, passing each part's text to the data callback until the stream ends or
 * Cancel is called. ReadEvents sends the request with the session in a cookie and hands the reader
 * to ReadData. Cancel can be called from another thread; it trips the shared token source, which
 * closes the reader so a pending read is unblocked. Unexpected lines are reported through the
 * optional log callback and skipped.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace AccessControl.S2.Events
{
    public class StreamEvents
    {
        private readonly Action<string> _dataAction;
        private readonly Action<string> _logAction;
        /// <summary>
        /// Shared by ReadData and Cancel and never replaced, so once an instance is cancelled it
        /// stays cancelled.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        public StreamEvents(Action<string> dataAction, Action<string> logAction)
        {
            _dataAction = dataAction;

            _logAction = logAction;
        }

        private void Log(string data)
        {
            _logAction?.Invoke(data);
        }

        public bool ReadEvents(Uri uri, string xml, string sessionId)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);

            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/xml";
            httpWebRequest.Accept = "application/xml";
            httpWebRequest.Headers.Add("Cookie", ".sessionId=" + sessionId);
            // Sixty seconds in milliseconds; HttpWebRequest applies it to getting the request
            // stream and the response, not to each later read of the body.
            httpWebRequest.Timeout = 60000;

            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                using (StreamWriter streamWriter = new StreamWriter(requestStream))
                {
                    streamWriter.Write(xml);
                    streamWriter.Close();

                }

            }

            using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader responseReader = new StreamReader(responseStream))
            {
                ReadData(responseReader);
            }
            // True means reading stopped because Cancel was called; false means the host ended the
            // stream.
            return IsCancellationRequested;
        }

        internal void ReadData(StreamReader responseReader)
        {
            // Closing the reader from the cancel callback makes a blocked ReadLine or ReadBlock
            // fail so the loop can exit; that exception is then dropped in the catch below.
            var registration = _cts.Token.Register(() => responseReader.Close());

            try
            {
                while (!_cts.IsCancellationRequested && !responseReader.EndOfStream)
                {
                    string line = responseReader.ReadLine();
                    // A part must start with the exact line --Boundary; any other line is logged
                    // and skipped, so the loop moves on until it finds the next boundary.
                    if (line != "--Boundary")
                    {
                        Log($"Unexpected data: {line}");
                        continue;
                    }

                    // The line after the boundary is skipped; the one after it must carry the
                    // length.
                    responseReader.ReadLine();
                    line = responseReader.ReadLine();
                    int contentLength = ParseContentLength(line);
                    if (contentLength <= 0)
                    {
                        Log($"Unable to parse content length: {line}");
                        continue;
                    }

                    // Skips the separator line, then reads exactly contentLength characters; for
                    // example, a length line of 'Content-Length: 42' yields a 42-character
                    // payload.
                    responseReader.ReadLine();
                    char[] buffer = new char[contentLength];
                    responseReader.ReadBlock(buffer, 0, contentLength);
                    _dataAction?.Invoke(new string(buffer));
                }
            }
            catch (Exception)
            {
                // Errors that occur after cancellation come from the closed reader and are
                // dropped; any other error propagates to the caller of ReadEvents.
                if (!_cts.IsCancellationRequested)
                {
                    throw;
                }
            }
            finally
            {
                registration.Dispose();
            }

        }

        private int ParseContentLength(string line)
        {
            var contentLength = 0;
            // Requires exactly two space-separated tokens and returns 0 otherwise or when the
            // second token is not numeric, which the caller treats as unparseable.
            var tokens = line.Split(' ');
            if (tokens.Length != 2)
            {
                return 0;
            }
             int.TryParse(tokens[1], out contentLength);
            return contentLength;
        }

        public void Cancel()
        {
            _cts.Cancel();
        }

        public bool IsCancellationRequested => _cts.IsCancellationRequested;
    }
}
