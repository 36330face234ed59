/*
 * Declares the authentication types as empty classes, grouped by namespace into lock,
 * configuration, credential, field, requirement, result and request types. The only relations the
 * code sets up are by inheritance: two credential kinds derive from AuthCredential, and five
 * result kinds derive from AuthenticationResult. Code can therefore accept the base type and test
 * for the subclass. None of the classes declares any member.
 */
namespace PsrApi.Data.Authentication.AdditionalObjects
{
    public class LoginLock { }
}

namespace PsrApi.Data.Authentication.AuthConfiguration
{
    public class AuthenticationConfiguration { }
}

namespace PsrApi.Data.Authentication.AuthData
{
    /// <summary>
    /// Base of the two credential classes below. With no members, a credential is told apart only
    /// by its runtime type.
    /// </summary>
    public class AuthCredential { }
    public class AuthenticationUserKeySignatureCredential : AuthCredential { }
    public class AuthenticationApiKeyCredential : AuthCredential { }
}

namespace PsrApi.Data.Authentication.AuthFields
{
    public class AuthenticationFieldCollection { }
    public class AuthenticationField { }
}

namespace PsrApi.Data.Authentication.AuthRequirement.AuthConfigRequirement
{
    /// <summary>
    /// One class per configuration requirement kind. They share no base class with each other or
    /// with the credential requirements.
    /// </summary>
    public class AppAuthConfigurationRequirement { }
    public class GoogleAuthConfigurationRequirement { }
    public class PasswordHashAuthConfigurationRequirement { }
    public class PkiConfigurationRequirement { }
    public class RsaSecurIdTokenConfigurationRequirement { }
    public class SafeNetOneTimePasswordConfigurationRequirement { }
    public class YubicoOneTimePasswordConfigurationRequirement { }
    public class SmartCardConfigurationRequirement { }
    public class DeleteFactorConfigurationRequirement { }
}

namespace PsrApi.Data.Authentication.AuthRequirement.AuthCredentialRequirement
{
    /// <summary>
    /// One class per credential requirement kind, likewise with no common base.
    /// </summary>
    public class AdPasswordCredentialRequirement { }
    public class AppAuthCredentialRequirement { }
    public class GoogleAuthCredentialRequirement { }
    public class PasswordHashCredentialRequirement { }
    public class PkiCredentialRequirement { }
    public class RsaSecurIdTokenCredentialRequirement { }
    public class SafeNetOneTimePasswordCredentialRequirement { }
    public class SmartCardCredentialRequirement { }
    public class WindowsAuthCredentialRequirement { }
    public class YubicoOneTimePasswordCredentialRequirement { }
    public class RadiusTokenCredentialRequirement { }
    public class OidcCredentialRequirement { }
    public class EmailConfirmationCredentialRequirement { }
}

namespace PsrApi.Data.Authentication.AuthResult
{
    /// <summary>
    /// Base of the five result classes below. With no members, the kind of outcome is known only
    /// from the subclass.
    /// </summary>
    public class AuthenticationResult { }
    public class AuthenticationResultCompleted : AuthenticationResult { }
    public class AuthenticationUserKeySignatureRequirement : AuthenticationResult { }
    public class AuthenticationResultLoginFailed : AuthenticationResult { }
    public class PossibleAuthConfigurationRequirements : AuthenticationResult { }
    public class PossibleAuthCredentialRequirements : AuthenticationResult { }
}

namespace PsrApi.Data.Authentication.Request
{
    public class FirstAuthenticatorRequest { }
    public class InitializeFirstFactorResetRequest { }
}
