using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using VelviRio.Shared;

namespace AppService
{
    /// <summary>
    /// One GET of a prepared query to the web service. The reply must be XML whose root element has
    /// the name given to the constructor; every failure comes back as an Error with its ErrorMode.
    /// </summary>
    public class WsConnect
    {
        static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// How long a request may take; a long request (the searches over a whole event) gets four
        /// times as long.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly string _rootName;
        private readonly bool _longRequest;

        public WsConnect(string rootName, bool longRequest = false)
        {
            _rootName = rootName;
            _longRequest = longRequest;
        }

        public async Task<WsResponse> MakeAsyncRequest(string query)
        {
            var result = new WsResponse();
            string body;

            using (var cancel = new CancellationTokenSource(_longRequest ? TimeSpan.FromTicks(Timeout.Ticks * 4) : Timeout))
            {
                try
                {
                    using (var reply = await Client.GetAsync(query, cancel.Token))
                    {
                        if (!reply.IsSuccessStatusCode)
                        {
                            result.Error = new Error(string.Format("The service answered {0}", (int)reply.StatusCode), ErrorMode.ReceiveFailure);
                            return result;
                        }
                        body = await reply.Content.ReadAsStringAsync(cancel.Token);
                    }
                }
                catch (OperationCanceledException ex)
                {
                    result.Error = new Error(ex.Message, ErrorMode.Timeout);
                    return result;
                }
                catch (HttpRequestException ex) when (ex.HttpRequestError == HttpRequestError.ConnectionError || ex.HttpRequestError == HttpRequestError.NameResolutionError)
                {
                    result.Error = new Error(ex.Message, ErrorMode.CouldNotConnect);
                    return result;
                }
                catch (Exception ex)
                {
                    result.Error = new Error(ex.Message, ErrorMode.ReceiveFailure);
                    return result;
                }
            }

            try
            {
                result.ResponseXml = XDocument.Parse(body);
            }
            catch (XmlException ex)
            {
                result.Error = new Error(ex.Message, ErrorMode.ParserFailure);
                return result;
            }

            // A reply of another kind, such as an error document, carries none of the data asked
            // for.
            if (result.ResponseXml.Root.Name.LocalName != _rootName)
            {
                result.Error = new Error(string.Format("Expected {0}, got {1}", _rootName, result.ResponseXml.Root.Name.LocalName), ErrorMode.NoResults);
                return result;
            }

            result.IsSuccess = true;
            return result;
        }
    }

    /// <summary>
    /// The transport result with the parsed reply.
    /// </summary>
    public class WsResponse : Response
    {
        public XDocument ResponseXml { get; set; }
    }
}
