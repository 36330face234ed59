using System;
using Newtonsoft.Json;
using PsrApi.Internals;

namespace PsrApi
{
    public interface IAuthenticationToken
    {
        /// <summary>
        /// The token as base64 encoded Json, sent in a request header and in the realtime Register command.
        /// </summary>
        string Serialize();
    }

    public class AuthenticationToken : IAuthenticationToken
    {
        public string ClientType { get; set; }

        public string ClientVersion { get; set; }

        public string Serialize()
        {
            return Convert.ToBase64String(JsonConvert.SerializeObject(this).GetBytes());
        }
    }
}
