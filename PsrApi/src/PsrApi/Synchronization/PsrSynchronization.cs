/*
 * Declares the synchronization types as empty public classes. Every transaction-result kind
 * derives from PsrTransactionResult, so a dictionary typed with the base class can hold any kind,
 * as the binder test deserializes.
 */
namespace PsrApi.Synchronization
{
    public class PsrIdMap { }
    public class PsrSyncProtocol { }
    public class PsrSyncServerChanges { }
    public class PsrSyncToServerArgs { }
    public class PsrSyncToServerResult { }
    public class PsrGetMigratedKeysArgs { }
    public class PsrTransactionResult { }

    public class PsrTransactionResultError : PsrTransactionResult { }
    public class PsrTransactionResultDependencyError : PsrTransactionResult { }
    public class PsrTransactionResultException : PsrTransactionResult { }
    public class PsrTransactionResultSuccess : PsrTransactionResult { }
    public class PsrTransactionResultSuccessRequireResync : PsrTransactionResult { }
}
