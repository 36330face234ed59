/*
 * Checks how objects in server replies are read. JSON carrying the server's $type names is
 * deserialized through InheritanceSerializationBinder, which maps those names onto this library's
 * classes and refuses names it does not know. The first test reads an authentication option, edits
 * its fields and checks its serialization string. The second checks the binder's mappings both
 * directly and through deserialization.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using PsrApi.Data;
using PsrApi.Data.Authentication.AuthResult;
using PsrApi.Data.DataKeys;
using PsrApi.Data.Enums;
using PsrApi.Internals.InternalObjects;
using PsrApi.Internals.ServiceClients;
using PsrApi.Synchronization;
using Xunit;

namespace PsrApi.Tests
{
    public class ServerObjectTests
    {
        // as PsrWebServiceClientBase reads a server response
        private static T Read<T>(string json) => JsonConvert.DeserializeObject<T>(json.Replace('\'', '"'), new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Objects,
            SerializationBinder = new InheritanceSerializationBinder(),
        });

        /// <summary>
        /// Base64 of the UTF-8 bytes, the encoding the expected serialization string uses for the
        /// session and the field values.
        /// </summary>
        private static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        [Fact]
        public void AuthOptionFromServerReply()
        {
            Guid id = Guid.NewGuid();
            // Read turns the single quotes into double quotes. The $type names are server
            // assembly-qualified names the binder must resolve, and the result-values dictionary
            // is keyed by the field numbers 0 and 5.
            AuthOption option = (AuthOption)Read<object>("{'$type':'JalrotorAuthOptionsLib.AuthOption, JalrotorAuthOptionsLib','_guId':'" + id +
                "','_displayName':'Token','_isMandatory':true,'_tokenSessionId':'session','_resultValues':{'$type':'System.Collections.Generic.Dictionary`2[[JalrotorAuthOptionsLib.AuthOption+RequiredFieldsFlags, JalrotorAuthOptionsLib],[System.String, mscorlib]], mscorlib','0':'none','5':'old'}}");
            Assert.Equal(id, option.GuId);
            Assert.Equal("Token", option.DisplayName);
            Assert.True(option.IsMandatory);
            // Fields are indexed by PsrMultiFactorField values, cast here from the number 5 the
            // server sent.
            Assert.Equal("old", option[(PsrMultiFactorField)5]);

            // Both the indexer and SetFieldValue change a value. NextOneTimeToken is field 2, so
            // the expected string reads "2,<654321>,5,<123456>", with each value in Base64, after
            // the GUID and the session.
            option[(PsrMultiFactorField)5] = "123456";
            option.SetFieldValue(PsrMultiFactorField.NextOneTimeToken, "654321");
            // Field number 7 is refused with ArgumentException, and a null value with
            // ArgumentNullException.
            Assert.Throws<ArgumentException>(() => option.SetFieldValue((PsrMultiFactorField)7, "x"));
            Assert.Throws<ArgumentNullException>(() => option.SetFieldValue(PsrMultiFactorField.NewPinRequired, null));

            // the zero field is left out, the others follow in the order of their numbers
            Assert.Equal("|" + Convert.ToBase64String(id.ToByteArray()) + ";" + B64("session") + ";2," + B64("654321") + ",5," + B64("123456"),
                Encoding.UTF8.GetString(Convert.FromBase64String(option.ToSerializationString())));
        }

        [Fact]
        public void BinderMapsServerNamesToLocalClassesAndRefusesOthers()
        {
            InheritanceSerializationBinder binder = new InheritanceSerializationBinder();
            // Server class names such as JalrotorContainer or ListFilterObjectTag map to the local
            // Psr class. The DataKey and DataKeys namespaces both give PsrKey.
            Assert.Equal(typeof(PsrContainer), binder.BindToType("PsrDataLayer", "PsrDataLayer.Structure.JalrotorContainer"));
            Assert.Equal(typeof(PsrListFilterObjectTag), binder.BindToType("PsrDataLayer", "PsrDataLayer.FilterObjects.ListFilterObjectTag"));
            Assert.Equal(typeof(PsrKey), binder.BindToType("PsrDataLayer", "PsrDataLayer.DataKey.JalrotorKey"));
            Assert.Equal(typeof(PsrKey), binder.BindToType("PsrDataLayer", "PsrDataLayer.DataKeys.JalrotorKey"));
            Assert.Equal(typeof(PendingDataRightTaskEncryptRightKey), binder.BindToType("PsrBusinessLayer", "PsrBusinessLayer.DataObjects.PendingDataRightTaskEncryptRightKey"));
            // a type of this library is also accepted under its own name
            Assert.Equal(typeof(PsrTag), binder.BindToType("PsrApi", "PsrApi.Data.PsrTag"));

            // Deserialization goes through the binder too. A server result name yields the local
            // AuthenticationResultLoginFailed. A dictionary whose generic argument names the
            // server's TransactionResult gets PsrTransactionResultSuccess values.
            AuthenticationResult result = Read<AuthenticationResult>("{'$type':'PsrAuthenticationObjectLib.Authentication.AuthResult.AuthenticationResultLoginFailed, PsrAuthenticationObjectLib'}");
            Assert.IsType<AuthenticationResultLoginFailed>(result);
            Dictionary<Guid, PsrTransactionResult> results = Read<Dictionary<Guid, PsrTransactionResult>>("{'$type':'System.Collections.Generic.Dictionary`2[[System.Guid, mscorlib],[PsrDataLayer.Synchronization.TransactionResult, PsrDataLayer]], mscorlib','" +
                Guid.Empty + "':{'$type':'PsrDataLayer.Synchronization.TransactionResultSuccess, PsrDataLayer'}}");
            Assert.IsType<PsrTransactionResultSuccess>(results[Guid.Empty]);

            // An unknown class in a known server assembly and a framework type outside the mapping
            // both throw JsonSerializationException.
            Assert.Throws<JsonSerializationException>(() => binder.BindToType("PsrDataLayer", "PsrDataLayer.Structure.JalrotorUnknown"));
            Assert.Throws<JsonSerializationException>(() => binder.BindToType("mscorlib", "System.Collections.ArrayList"));
        }
    }
}
