/*
 * Sends JSON POSTs and query-string GETs to paths relative to one base address, through a handler
 * the caller supplies. Post and Get each build a request and pass it to Send, which adds the
 * authentication, API-key and CSRF headers from whichever token properties are set at that moment.
 * Send then hands the request to the HttpClient. The task is returned without being awaited, so
 * checking the status and reading the body are left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace PsrApi.Internals.ServiceClients
{
    /// <summary>
    /// HTTP access to one service address; every request carries the tokens set here as headers.
    /// </summary>
    internal class PsrHttp
    {
        private readonly HttpClient _client;

        public PsrHttp(string baseUrl, HttpMessageHandler httpMessageHandler, TimeSpan? timeout = null)
        {
            // The handler is shared between clients and owned by the caller, so it is not disposed here.
            _client = new HttpClient(httpMessageHandler, false) { BaseAddress = new Uri(baseUrl) };
            // Without a timeout, the HttpClient keeps its own default timeout.
            if (timeout.HasValue)
            {
                _client.Timeout = timeout.Value;
            }
        }

        public IAuthenticationToken AuthenticationToken { get; set; }

        public string ApiKeyToken { get; set; }

        public string CsrfToken { get; set; }

        public Task<HttpResponseMessage> Post(string method, string json)
        {
            return Send(new HttpRequestMessage(HttpMethod.Post, method)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            });
        }

        public Task<HttpResponseMessage> Get(string method, Dictionary<string, string> getParams = null)
        {
            if (getParams != null && getParams.Count > 0)
            {
                // Keys and values are percent-escaped, and a null value becomes an empty string,
                // so {"a":null,"b":"x y"} turns method "Find" into "Find?a=&b=x%20y".
                method += "?" + string.Join("&", getParams.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            }
            return Send(new HttpRequestMessage(HttpMethod.Get, method));
        }

        private Task<HttpResponseMessage> Send(HttpRequestMessage request)
        {
            // The headers are read when the request is sent, so changing a token property affects
            // only later requests. A null property leaves its header out.
            if (AuthenticationToken != null) request.Headers.Add("AuthenticationToken", AuthenticationToken.Serialize());
            if (ApiKeyToken != null) request.Headers.Add("ApiKey", ApiKeyToken);
            if (CsrfToken != null) request.Headers.Add("X-CSRF-Token", CsrfToken);
            return _client.SendAsync(request);
        }
    }
}
