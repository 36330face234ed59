/*
 * Names the kinds of pending data-right task; encrypting a right key is the only one.
 */
namespace PsrApi.Internals.InternalObjects
{
    internal enum PendingDataRightTaskType
    {
        EncryptRightKey
    }
}
