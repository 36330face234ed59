/*
 * Exposes the authentication calls of the service. Each method wraps its single argument in a
 * request, config or credential envelope and hands it to the inherited PostAndReturn.
 * PostAndReturn serializes the envelope, posts it on the standard-timeout client and deserializes
 * the reply into an AuthenticationResult. No state is kept here; tokens and the base URL live in
 * the base class.
 */
using System.Threading.Tasks;
using PsrApi.Data.Authentication.AuthConfiguration;
using PsrApi.Data.Authentication.AuthData;
using PsrApi.Data.Authentication.AuthResult;
using PsrApi.Data.Authentication.Request;

namespace PsrApi.Internals.ServiceClients
{
    /// <summary>
    /// PsrWebAuthServiceClient methods for specific api endpoints.
    /// Idea is that all the correct details for the api endpoints are included in this class. 
    /// Below call base methods with the correct details. 
    /// </summary>
    internal class PsrWebAuthServiceClient : PsrWebServiceClientBase
    {
        public PsrWebAuthServiceClient(string baseUrl, System.Net.Http.HttpMessageHandler httpMessageHandler) : base($"{baseUrl}/auth/", 
            httpMessageHandler)
        {
        }
        
        public Task<AuthenticationResult> GetFirstAuthentication(FirstAuthenticatorRequest request)
        {
            // The variable holds the wrapper object, not JSON; serialization happens inside
            // PostAndReturn. PostAndReturn receives this method's name through CallerMemberName,
            // so renaming the method changes the name passed to the HTTP layer.
            var serializedRequest = new RequestWrapper<FirstAuthenticatorRequest>(request);
            return PostAndReturn<AuthenticationResult>(serializedRequest);
        }
        
        public Task<AuthenticationResult> InitializeFirstFactorReset(InitializeFirstFactorResetRequest request)
        {
            var serializedRequest = new RequestWrapper<InitializeFirstFactorResetRequest>(request);
            return PostAndReturn<AuthenticationResult>(serializedRequest);
        }

        public Task<AuthenticationResult> ConfigureAuthentication(AuthenticationConfiguration config)
        {
            // Configuration goes in a ConfigWrapper and the three credential calls below go in a
            // CredentialWrapper, so each call picks its wrapper by the kind of argument it takes.
            var serializedRequest = new ConfigWrapper<AuthenticationConfiguration>(config);
            return PostAndReturn<AuthenticationResult>(serializedRequest);
        }

        public Task<AuthenticationResult> AuthenticateUserKeySignatureCredential(AuthenticationUserKeySignatureCredential credential)
        {
            var serializedRequest = new CredentialWrapper<AuthenticationUserKeySignatureCredential>(credential);
            return PostAndReturn<AuthenticationResult>(serializedRequest);
        }

        public Task<AuthenticationResult> AuthenticateApiKey(AuthenticationApiKeyCredential credential)
        {
            var serializedRequest = new CredentialWrapper<AuthenticationApiKeyCredential>(credential);
            return PostAndReturn<AuthenticationResult>(serializedRequest);
        }
        
        public Task<AuthenticationResult> Authenticate(AuthCredential credential)
        {
            var serializedRequest = new CredentialWrapper<AuthCredential>(credential);
            return PostAndReturn<AuthenticationResult>(serializedRequest);
        }
    }
}
