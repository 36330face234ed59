/*
 * Declares six empty key classes that have no members and are unrelated by inheritance.
 */
namespace PsrApi.Data.DataKeys
{
    public class PsrKey { }
    public class CredentialCheckKey { }
    public class DataBindingKey { }
    public class DataRightKey { }
    public class DataTagKey { }
    public class ObjectWithIdKey { }
}
