/*
 * Four generic envelopes, each with one property, which Newtonsoft.Json writes as an object with a
 * single lowercase key (request, config, credential or username) around the given value. For
 * example, new UsernameWrapper<string>("alice") becomes {"username":"alice"}.
 */
using Newtonsoft.Json;

namespace PsrApi.Internals.ServiceClients
{
    /// <summary>
    /// Json envelopes of the service calls: the body names the argument the server operation takes.
    /// </summary>
    internal class RequestWrapper<T>
    {
        public RequestWrapper(T request)
        {
            Request = request;
        }

        /// <summary>
        /// The constructor sets the getter-only property once, and serialization still writes it
        /// under the attribute's name.
        /// </summary>
        [JsonProperty("request")]
        public T Request { get; }
    }

    internal class ConfigWrapper<T>
    {
        public ConfigWrapper(T config)
        {
            Config = config;
        }

        [JsonProperty("config")]
        public T Config { get; }
    }

    internal class CredentialWrapper<T>
    {
        public CredentialWrapper(T credential)
        {
            Credential = credential;
        }

        [JsonProperty("credential")]
        public T Credential { get; }
    }

    internal class UsernameWrapper<T>
    {
        public UsernameWrapper(T username)
        {
            Username = username;
        }

        [JsonProperty("username")]
        public T Username { get; }
    }
}
