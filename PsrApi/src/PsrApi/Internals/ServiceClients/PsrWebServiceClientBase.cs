/*
 * Shared HTTP plumbing for the service clients, holding two PsrHttp instances for the same base
 * URL: one with the default timeout and one with a ten-minute timeout. Token changes are pushed
 * into these clients. PostAndReturn, Post and the Get overloads serialize the request with
 * Json.NET and send it under the calling method's name. They then turn the status code into a
 * result or an exception. A 200 reply raises OnRecalculateSessionExpiration before the body is
 * deserialized; other statuses map to PsrApiException or are read as a service fault, with a
 * generic Exception as the last resort.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace PsrApi.Internals.ServiceClients
{
    internal class PsrWebServiceClientBase
    {
        /// <summary>
        /// Raised with null event args after every 200 response in the four request helpers. It
        /// fires before the body is parsed, so it is raised even if deserialization then throws.
        /// </summary>
        internal EventHandler OnRecalculateSessionExpiration;

        private IAuthenticationToken _token;
        /// <summary>
        /// Setting the token updates both HTTP clients, so short and long calls share it.
        /// </summary>
        internal IAuthenticationToken Token
        {
            get => _token;
            set
            {
                _token = value;
                _httpClient.AuthenticationToken = value;
                _httpClientLongTimeout.AuthenticationToken = value;
            }
        }
        private string _apiKeyToken;
        /// <summary>
        /// Only the standard client receives the API key token; the long-timeout client is not
        /// updated here.
        /// </summary>
        internal string ApiKeyToken
        {
            get => _apiKeyToken;
            set
            {
                _apiKeyToken = value;
                _httpClient.ApiKeyToken = value;
            }
        }

        /// <summary>
        /// Write-only: the value is not kept in this class, only pushed into both clients.
        /// </summary>
        internal string CsrfToken
        {
            set
            {
                _httpClient.CsrfToken = value;
                _httpClientLongTimeout.CsrfToken = value;
            }
        }

        private PsrHttp _httpClient { get; set; }

        private PsrHttp _httpClientLongTimeout { get; set; }

        private string _baseUrl { get; set; }

        protected PsrWebServiceClientBase(string baseUrl, HttpMessageHandler httpMessageHandler)
        {
            _baseUrl = baseUrl + "/";
            if (!baseUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                _baseUrl = "https://" + baseUrl;
            }
            
            _httpClient = new PsrHttp(_baseUrl, httpMessageHandler);
            _httpClientLongTimeout = new PsrHttp(_baseUrl, httpMessageHandler, TimeSpan.FromMinutes(10));
        }

        /// <summary>
        /// longTimeout selects the ten-minute client, while Post and the Get overloads always use
        /// the standard one. The compiler fills caller with the invoking method's name, which is
        /// passed to PsrHttp.Post.
        /// </summary>
        protected async Task<T> PostAndReturn<T>(object request, bool longTimeout = false,
            [CallerMemberName] string caller = null)
        {
            var httpClient = longTimeout ? _httpClientLongTimeout : _httpClient;
            var serializedRequest = SerializeObject(request);
            var response = await httpClient.Post(caller, serializedRequest).ConfigureAwait(false);
            // The body is read before the status is checked so that it is available for fault
            // parsing on failure.
            var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    OnRecalculateSessionExpiration?.Invoke(this, null);
                    return DeserializeObject<T>(responseString);
                case HttpStatusCode.Unauthorized:
                    throw new PsrApiException(PsrApiExceptionCode.Unauthorized);
                case HttpStatusCode.Forbidden:
                    throw new PsrApiException(PsrApiExceptionCode.Forbidden);
            }
            // Throws PsrServiceException when the body carries a Message; otherwise control falls
            // through to the generic exception below.
            ParseResponseForServiceException(responseString);
            
            throw new Exception("Error while parsing the response from Ellavan Password Secure Server");
        }

        protected async Task Post(object request, [CallerMemberName] string caller = null)
        {
            // Unlike PostAndReturn, this method does not map Forbidden, so a 403 goes through
            // fault parsing like any other non-OK status.
            var response = await _httpClient.Post(caller, SerializeObject(request)).ConfigureAwait(false);
            var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                OnRecalculateSessionExpiration?.Invoke(this, null);
                return;
            }
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new PsrApiException(PsrApiExceptionCode.Unauthorized);
            }
            ParseResponseForServiceException(responseString);

            throw new Exception("Error while parsing the response from Ellavan Password Secure Server");
        }

        protected async Task<T> Get<T>(Dictionary<string, string> getParams = null,
            [CallerMemberName] string caller = null)
        {
            // getParams is passed to PsrHttp.Get unchanged and defaults to null.
            var response = await _httpClient.Get(caller, getParams).ConfigureAwait(false);
            var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                OnRecalculateSessionExpiration?.Invoke(this, null);
                return DeserializeObject<T>(responseString);
            }
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new PsrApiException(PsrApiExceptionCode.Unauthorized);
            }
            ParseResponseForServiceException(responseString);
            
            throw new Exception("Error while parsing the response from Ellavan Password Secure Server");
        }

        protected async Task Get([CallerMemberName] string caller = null)
        {
            var response = await _httpClient.Get(caller).ConfigureAwait(false);
            var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                OnRecalculateSessionExpiration?.Invoke(this, null);
                return;
            }
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new PsrApiException(PsrApiExceptionCode.Unauthorized);
            }
            ParseResponseForServiceException(responseString);

            throw new Exception("Error while parsing the response from Ellavan Password Secure Server");
        }

        private string SerializeObject(object o, bool addType = false)
        {
            // Ignoring reference loops lets a self-referencing object serialize with the loop
            // omitted instead of throwing.
            var jsonSettings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            };

            if (addType)
            {
                jsonSettings.TypeNameHandling = TypeNameHandling.None;
            }

            // The replacement is a plain text substitution over the whole JSON string, so every
            // occurrence of __type becomes $type, including any inside string values.
            return JsonConvert.SerializeObject(o, jsonSettings).Replace("__type", "$type");
        }

        private T DeserializeObject<T>(string serializedString)
        {
            // An empty or whitespace body yields default(T): null for reference types, 0 for int,
            // Guid.Empty for Guid.
            if (string.IsNullOrWhiteSpace(serializedString))
            {
                return default;
            }
            try
            {
                // With TypeNameHandling.Objects, a $type property in the reply chooses the
                // concrete type, which is resolved through InheritanceSerializationBinder.
                return JsonConvert.DeserializeObject<T>(serializedString,
                    new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Objects,
                        SerializationBinder = new InheritanceSerializationBinder(),
                    });
            }
            catch (JsonReaderException e)
            {
                // Only malformed JSON is wrapped as ConnectionToServerDown; other Json.NET errors,
                // such as a type mismatch, propagate unchanged.
                throw new PsrApiException(PsrApiExceptionCode.ConnectionToServerDown,
                    $"The server response could not be parsed. The server may be unreachable.", e);
            }
        }

        private void ParseResponseForServiceException(string responseString)
        {
            // An empty body gives a null result and no Message.
            dynamic result = DeserializeObject<dynamic>(responseString);
            // A non-JSON error body, such as an HTML page, fails in DeserializeObject and surfaces
            // as ConnectionToServerDown instead of reaching this check.
            if (!string.IsNullOrWhiteSpace((string)result?.Message))
            {
                // Message, AdditionalData, FaultCode and FaultNameSpace are cast to string, so any
                // of these fields missing from the body becomes null.
                throw new PsrServiceException((string)result.Message)
                {
                    ExceptionCode = result.ExceptionCode,
                    AdditionalData = (string)result.AdditionalData,
                    FaultCode = (string)result.FaultCode,
                    FaultNameSpace = (string)result.FaultNameSpace,
                };
            }

        }
    }
}
