/*
 * A client facade that holds the credentials, the host name and the current session id. Each
 * public call becomes command XML, an HTTP POST through the injected IXmlSender, and parsed
 * results. Paged queries and partitions go through SendWithRetry, which logs in and resends once
 * when the host reports an authentication failure. Requests use three fixed plain-HTTP endpoints
 * on port 80. The session id is mutable shared state: Login and FakeLogin replace it, and the
 * command lambdas read it when they are invoked.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using AccessControl.S2.Dto;
using AccessControl.S2.Events;
using AccessControl.S2.XmlSender;

namespace AccessControl.S2
{
    public class NetBoxXmlSender : INetBoxXmlSender
    {
        /// <summary>
        /// The public entry point, which uses the HTTP-based sender; the internal constructor
        /// accepts any IXmlSender.
        /// </summary>
        public NetBoxXmlSender(string username, string password, string hostname) : 
            this(username, password, hostname, new XmlSender.XmlSender())
        { }

        internal string SessionId => _sessionId;

        /// <summary>
        /// Sets the session id directly, without contacting the host.
        /// </summary>
        internal void FakeLogin(string sessionId)
        {
            _sessionId = sessionId;
        }

        private readonly string _username;
        private readonly string _password;
        private readonly string _hostname;
        private readonly IXmlSender _xmlSender;
        /// <summary>
        /// Empty means not logged in; NetBoxCommands then omits the sessionid attribute.
        /// </summary>
        private string _sessionId = string.Empty;
        private readonly NetBoxCommands _commands;
        private readonly NetBoxResponses _responses;

        internal NetBoxXmlSender(
            string username,
            string password,
            string hostname, IXmlSender xmlSender)
        {
            _username = username;
            _password = password;
            _hostname = hostname;
            _xmlSender = xmlSender;

            _commands = new NetBoxCommands();
            _responses = new NetBoxResponses();
        }

        /// <summary>
        /// Endpoint for login, readers, portals and partitions.
        /// </summary>
        private Uri GoFormsUri()
        {
            var uriBuilder = new UriBuilder("http", _hostname, 80, "goforms/nbapi");
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Endpoint for the custom-event list.
        /// </summary>
        private Uri AppdUri()
        {
            var uriBuilder = new UriBuilder("http", _hostname, 80, "appd/nbapi");
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Endpoint for the long-lived event stream.
        /// </summary>
        private Uri EventsUri()
        {
            var uriBuilder = new UriBuilder("http", _hostname, 80, "appdevent/nbapi/event");
            return uriBuilder.Uri;
        }

        public void Login()
        {
            // reset the sessionId
            _sessionId = string.Empty;

            var loginCommand = _commands.Login(_username, _password);

            var loginResult = _xmlSender.SendXml(GoFormsUri(), loginCommand);

            var loginXDoc = ParseXml.Parse(loginResult);

            // On failure the session stays empty, because it was reset before sending.
            if (!_responses.IsSuccessfulResponse(loginXDoc))
            {
                throw new NetBoxException("Login unsuccessful: " + _responses.ParseApiErrorAsErrorDescription(loginXDoc),
                    loginXDoc.ToString());
            }

            // ParseLogin throws if the root element is not NETBOX.
            _sessionId = _responses.ParseLogin(loginXDoc);
        }

        public IEnumerable<Reader> GetReaders()
        {
            return GetNextKeyResponseItems(_commands.GetReaders, _responses.ParseReaders);
        }

        public IEnumerable<Portal> GetPortals()
        {
            return GetNextKeyResponseItems(_commands.GetPortals, _responses.ParsePortals);
        }

        private IEnumerable<T> GetNextKeyResponseItems<T>(Func<string, int, string> commandFunction,
            Func<XDocument, NextKeyResponse<T>> parseFunction)
        {
            List<T> items = new List<T>();
            var moreResult = false;
            int nextKey = 0;
            do
            {
                // The lambda reads _sessionId and nextKey when it is invoked, so a retry after
                // re-login inside SendWithRetry rebuilds the command with the new session and the
                // current key.
                Func<string> func = () => commandFunction(_sessionId, nextKey);

                var xDocResult = SendWithRetry(GoFormsUri(), func);

                var result = parseFunction(xDocResult);

                // AddRange enumerates the deferred items now, so parse errors surface within this
                // call.
                items.AddRange(result.Items);

                // For example, the first page requested with key 0 returns NEXTKEY 50, so the next
                // request starts from 50; a NEXTKEY of 0 ends the loop.
                nextKey = result.NextKey;

                moreResult = _responses.MoreElements(nextKey);

            } while (moreResult);
            return items;
        }

        public IEnumerable<Partition> GetPartitions()
        {
            Func<string> func = () => _commands.GetPartitions(_sessionId);

            XDocument xDocResult = SendWithRetry(GoFormsUri(), func);

            return _responses.ParsePartitions(xDocResult);
        }

        private XDocument SendWithRetry(Uri uri, Func<string> commandFunction)
        {
            // The command is built through a function so that it can be rebuilt after Login
            // changes the session id.
            var commandXml = commandFunction();

            var xmlResult = _xmlSender.SendXml(uri, commandXml);

            var xDocResult = ParseXml.Parse(xmlResult);

            if (_responses.IsApiError(xDocResult))
            {
                var apiError = _responses.ParseApiError(xDocResult);
                // Only AuthenticationFailure triggers a re-login; every other API error throws at
                // once.
                if (apiError != NetBoxResponses.ApiError.AuthenticationFailure)
                {
                    throw new NetBoxException(_responses.ApiErrorDescription(apiError), xDocResult.ToString());
                }

                // The user has been logged out, try logging in and retrying the request
                Login();
                commandXml = commandFunction();

                // The resend is made only once; if its reply is still not SUCCESS, the check below
                // throws.
                xmlResult = _xmlSender.SendXml(uri, commandXml);
                xDocResult = ParseXml.Parse(xmlResult);
            }

            // This check also catches replies that have no APIERROR but a CODE other than SUCCESS.
            if (!_responses.IsSuccessfulResponse(xDocResult))
            {
                throw new NetBoxException("Response unsuccessful: " + _responses.ParseApiErrorAsErrorDescription(xDocResult),
                    xDocResult.ToString());
            }
            return xDocResult;
        }

        public bool StreamEvents(StreamEvents streamEvents)
        {
            var commandXml = _commands.StreamEvents();

            // Blocks until the stream ends or streamEvents.Cancel is called. The session goes as a
            // cookie, not through SendWithRetry, so no re-login happens here.
            var success = streamEvents.ReadEvents(EventsUri(), commandXml, _sessionId);
            return success;
        }

       
        public IEnumerable<CustomEvent> GetCustomEvents()
        {
            var commandXml = _commands.GetCustomEvents();

            var nameValue = $".sessionId={_sessionId}";
            // Passed as a single Name: value header string that XmlSender adds as given; this call
            // neither retries nor checks CODE.
            var sessionIdHeader = $"Cookie: {nameValue}";

            var xmlResult = _xmlSender.SendXml(AppdUri(), commandXml, sessionIdHeader);

            var xDocResult = ParseXml.Parse(xmlResult);

            return _responses.ParseCustomEvents(xDocResult);
        }

        /// <summary>
        /// Requests readers, then portals, then custom events one after another and returns them in
        /// that order; an exception in any request stops the rest.
        /// </summary>
        public List<IDevice> GetDevices()
        {
            List<IDevice> devices = new List<IDevice>();
            devices.AddRange(GetReaders());
            devices.AddRange(GetPortals());
            devices.AddRange(GetCustomEvents());

            return devices;
        }
    }
}
