/*
 * Sends XML by HTTP POST and returns the whole response body as a string. Each extra header is
 * given as a Name: value string and added in order before the body is written.
 */
using System;
using System.IO;
using System.Net;

namespace AccessControl.S2.XmlSender
{
    class XmlSender : IXmlSender
    {
        public string SendXml(Uri uri, string xml, params string[] headers)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);

            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/xml";
            httpWebRequest.Accept = "application/xml";
            foreach (var header in headers)
            {
                // WebHeaderCollection.Add(string) splits the entry at its colon into a header name
                // and value.
                httpWebRequest.Headers.Add(header);
            }

            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                using (StreamWriter streamWriter = new StreamWriter(requestStream))
                {
                    streamWriter.Write(xml);
                    streamWriter.Close();

                }
            }
            var result = string.Empty;
            // GetResponse throws a WebException for error statuses such as 4xx or 5xx, so only
            // replies with other statuses reach the read below.
            using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader streamReader = new StreamReader(responseStream))
                {
                    result = streamReader.ReadToEnd();
                    responseStream.Close();
                }
            }
            return result;
        }
    }
}
