/*
 * Pairs a LegitimateId with a list of byte arrays forming its decryption chain.
 */
using System;
using System.Collections.Generic;

namespace PsrApi.Internals.InternalObjects
{
    public class PsrDecryptionInstruction
    {
        public Guid LegitimateId { get; set; }

        public List<byte[]> LegitimateDecryptionChain { get; set; }
            
    }
}
