/*
 * Reads server-wide settings through parameterless GETs and resolves a user GUID by posting the
 * username, all through the base class helpers on the standard-timeout client. The database-name
 * lookup first replaces the shared token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PsrApi.Internals.ServiceClients
{
    internal class PsrWebMaintenanceServiceClient : PsrWebServiceClientBase
    {
        internal PsrWebMaintenanceServiceClient(string baseUrl, System.Net.Http.HttpMessageHandler httpMessageHandler) :
            base($"{baseUrl}/WebMaintenanceService/", httpMessageHandler)
        {
        }

        internal Task<int> GetEncryptionVersion()
        {
            return Get<int>();
        }
        
        internal Task<string> GetOrganisationUnitUserSalt()
        {
            return Get<string>();
        }
        
        internal Task<string> GetOrganisationUnitServerPublicKey()
        {
            return Get<string>();
        }
        
        internal Task<System.Guid> GetOrganisationUnitUserGuid(string username)
        {
            // The username is sent inside a UsernameWrapper envelope, which the base class
            // serializes to JSON before posting.
            var usernameToSend = new UsernameWrapper<string>(username);
            return PostAndReturn<System.Guid>(usernameToSend);
        }


        internal Task<List<string>> GetActiveDatabaseNames(string clientType, System.Version clientVersion)
        {
            // Replaces any existing token on both HTTP clients with one carrying only client type
            // and version; for example, Version 8.1 becomes the string 8.1. The token stays on
            // this instance until Token is set again.
            Token = new AuthenticationToken
            {
                ClientType = clientType,
                ClientVersion = clientVersion.ToString()
            };
            return Get<List<string>>();
        }
    }   
}
