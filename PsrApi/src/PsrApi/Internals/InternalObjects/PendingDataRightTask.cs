/*
 * Data holders for a pending data-right task. The subclass constructor sets Type to
 * EncryptRightKey, and __type carries the class name as text, so both fields name the task kind
 * alongside the encrypted right keys and ids.
 */
using System;

namespace PsrApi.Internals.InternalObjects
{
    internal class PendingDataRightTask
    {
        public PendingDataRightTaskType Type { get; set; }
    }

    internal class PendingDataRightTaskEncryptRightKey : PendingDataRightTask
    {
        public PendingDataRightTaskEncryptRightKey()
        {
            Type = PendingDataRightTaskType.EncryptRightKey;
        }

        public string __type { get; set; } = nameof(PendingDataRightTaskEncryptRightKey);
        

        public byte[] EncryptedRightKeyForCurrentUser { get; set; }
        public byte[] LegitimatePublicKey { get; set; }
        public Guid LegitimateId { get; set; }
        public byte[] EncryptedRightKeyForLegitimate { get; set; }
        public Guid DataId { get; set; }

    }
}
