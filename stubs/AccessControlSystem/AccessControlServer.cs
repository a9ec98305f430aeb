// Stand-in for the access-control system (a server that commands door hardware), which can't be had
// here. It answers the library's XML API from a data file, written from what the library sends and
// parses, and commands no hardware.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace AccessControlSystem
{
    public class AccessControlServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly XElement _data;
        private readonly int _pageSize;
        private readonly HashSet<string> _sessions = new HashSet<string>();

        public AccessControlServer(string address, string dataFile)
        {
            _listener.Prefixes.Add($"http://{address}:80/");
            _data = XElement.Load(dataFile);
            _pageSize = int.Parse(_data.Element("PAGESIZE").Value);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                try
                {
                    Handle(context);
                }
                catch (Exception)
                {
                    // a request it cannot answer, or a client that went away (as when it cancels a stream of events)
                    context.Response.Abort();
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            XElement request;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                request = XElement.Parse(reader.ReadToEnd());
            }
            var command = request.Element("COMMAND");
            var commandName = command.Attribute("name").Value;
            var path = context.Request.Url.AbsolutePath;
            var sessionId = path == "/goforms/nbapi"
                ? (string)request.Attribute("sessionid")
                : context.Request.Headers["Cookie"]?.Replace(".sessionId=", string.Empty).Trim();

            var route = $"{path} {commandName}";

            if (route == "/goforms/nbapi Login")
            {
                Write(context, Login(command));
                return;
            }
            if (!_sessions.Contains(sessionId))
            {
                Write(context, Error(commandName, 5));
                return;
            }

            switch (route)
            {
                case "/appdevent/nbapi/event StreamEvents":
                    StreamEvents(context, command);
                    break;
                case "/appd/nbapi ListEvents":
                    Write(context, Response(commandName, new XElement("EVENTS", _data.Element("EVENTS").Elements())));
                    break;
                case "/goforms/nbapi GetReaders":
                    Write(context, Page(command, "READERS", "READERKEY"));
                    break;
                case "/goforms/nbapi GetPortals":
                    Write(context, Page(command, "PORTALS", "PORTALKEY"));
                    break;
                case "/goforms/nbapi GetPartitions":
                    Write(context, Response(commandName, new XElement("CODE", "SUCCESS"),
                        new XElement("DETAILS", _data.Element("PARTITIONS"))));
                    break;
                default:
                    Write(context, Error(commandName, 6));
                    break;
            }
        }

        private XElement Login(XElement command)
        {
            var parameters = command.Element("PARAMS");
            if ((string)parameters.Element("USERNAME") != _data.Element("USERNAME").Value ||
                (string)parameters.Element("PASSWORD") != _data.Element("PASSWORD").Value)
            {
                return Error("Login", 5);
            }

            var sessionId = Guid.NewGuid().ToString("N");
            _sessions.Add(sessionId);
            var response = Response("Login", new XElement("CODE", "SUCCESS"));
            response.Add(new XAttribute("sessionid", sessionId));
            return response;
        }

        /// <summary>
        /// The items whose key is above STARTFROMKEY, in key order, at most a page of them; NEXTKEY is
        /// the last key sent when more remain, else -1.
        /// </summary>
        private XElement Page(XElement command, string listName, string keyName)
        {
            var startFromKey = int.Parse(command.Element("PARAMS").Element("STARTFROMKEY").Value);
            var remaining = _data.Element(listName).Elements()
                .Where(x => (int)x.Element(keyName) > startFromKey)
                .OrderBy(x => (int)x.Element(keyName))
                .ToList();
            var page = remaining.Take(_pageSize).ToList();
            var nextKey = remaining.Count > page.Count ? (int)page.Last().Element(keyName) : -1;

            return Response(command.Attribute("name").Value, new XElement("CODE", "SUCCESS"),
                new XElement("DETAILS", new XElement(listName, page), new XElement("NEXTKEY", nextKey)));
        }

        /// <summary>
        /// Writes each activity event as one part of a multipart stream, holding only the tags that
        /// the request's TAGNAMES asked for, and ends the response after the last one.
        /// </summary>
        private void StreamEvents(HttpListenerContext context, XElement command)
        {
            var tagNames = command.Element("PARAMS").Element("TAGNAMES").Elements()
                .Select(x => x.Name.LocalName).ToList();
            var output = context.Response.OutputStream;
            context.Response.SendChunked = true;

            foreach (var activityEvent in _data.Element("ACTIVITY").Elements("EVENT"))
            {
                var body = Response("StreamEvents",
                    new XElement("EVENT", activityEvent.Elements().Where(x => tagNames.Contains(x.Name.LocalName))))
                    .ToString(SaveOptions.DisableFormatting);
                var part = "--Boundary\r\nContent-Type: application/xml\r\n" +
                           $"Content-Length: {body.Length}\r\n\r\n{body}";
                var bytes = Encoding.UTF8.GetBytes(part);
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
            context.Response.Close();
        }

        private static XElement Response(string commandName, params object[] content)
        {
            return new XElement("NETBOX", new XElement("RESPONSE", new XAttribute("command", commandName), content));
        }

        private static XElement Error(string commandName, int apiError)
        {
            return Response(commandName, new XElement("CODE", "FAIL"), new XElement("APIERROR", apiError));
        }

        private static void Write(HttpListenerContext context, XElement document)
        {
            var bytes = Encoding.UTF8.GetBytes(document.ToString());
            context.Response.ContentType = "application/xml";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
