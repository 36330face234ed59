/*
 * Plain data holders: a key identified by a string, with a public key and an encrypted private
 * key; and inheritance options with an optional template group and right templates, extended with
 * a key list.
 */
using System;
using System.Collections.Generic;

namespace PsrApi.Internals.InternalObjects
{
    class AsymmetricRightKey
    {

        public string Identifier { get; set; }

        public byte[] PublicKey { get; set; }

        public byte[] EncryptedPrivateKey { get; set; }


    }
    class RightInheritanceOptions
    {
        public Guid? TemplateGroupId { get; set; }

        public IList<Data.PsrDataRightTemplate> RightTemplates { get; set; }
    }

    class EncryptedRightInheritanceOptions : RightInheritanceOptions
    {
        public List<AsymmetricRightKey> Keys { get; set; }
    }
}
