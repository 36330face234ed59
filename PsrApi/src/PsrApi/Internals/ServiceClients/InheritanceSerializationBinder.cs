/*
 * When set as the binder of a Newtonsoft.Json serializer, this class turns the type names carried
 * in service payloads into the local API types to create. BindToType looks the incoming type name
 * up in one large switch of server-side names and returns the matching local class. The names
 * cover data structures, filter objects, synchronization results, key types, behaviours and
 * authentication objects. Lookup is by exact string and ignores the assembly name, so server types
 * with other names or namespaces still land on their local classes. Any other name goes to the
 * default binder, whose result is accepted only if the type is declared in this same assembly;
 * otherwise deserialization ends with a JsonSerializationException. The class declares no fields,
 * so calls do not depend on one another.
 */
using PsrApi.Data;
using PsrApi.Data.Authentication.AdditionalObjects;
using PsrApi.Data.Authentication.AuthData;
using PsrApi.Data.Authentication.AuthFields;
using PsrApi.Data.Authentication.AuthRequirement.AuthConfigRequirement;
using PsrApi.Data.Authentication.AuthRequirement.AuthCredentialRequirement;
using PsrApi.Data.Authentication.AuthResult;
using PsrApi.Internals.InternalObjects;
using PsrApi.Synchronization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using PsrApi.Data.Behaviours;

namespace PsrApi.Internals.ServiceClients
{
    /// <summary>
    /// This class is used to deserialize service response objects into 
    /// the correct implementation of polymorphic later classes
    /// </summary>
    internal class InheritanceSerializationBinder : DefaultSerializationBinder
    {
        /// <summary>
        /// Receives the assembly name and type name taken from a JSON type marker, and returns the
        /// local type to instantiate. Only typeName selects an entry in the table. assemblyName is
        /// read only on the default path, where it is handed to the base binder. So
        /// "PsrDataLayer.Structure.JalrotorTag" yields PsrTag whatever assembly the payload names
        /// beside it. Exceptions from the base call or from the rejection below reach the
        /// deserializer unchanged, since nothing here catches them.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // A C# string switch compares ordinally and case-sensitively, so a name differing only
            // in letter case or by a stray space misses every label and goes to default. Case
            // labels must be distinct constants, so a second entry for an already-listed name
            // fails to compile rather than shadowing the first. The order of the labels has no
            // effect on the result. A null typeName matches no label and also reaches default.
            switch (typeName)
            {
                // The local class name is not derived from the wire name by any rule; each pairing
                // is spelled out. So every server type that must bind to a differently named local
                // class needs its own label here.
                case "PsrDataLayer.Structure.JalrotorContainer":
                    return typeof(PsrContainer);
                case "PsrDataLayer.Structure.JalrotorContainerItem":
                    return typeof(PsrContainerItem);
                case "PsrDataLayer.Structure.JalrotorTag":
                    return typeof(PsrTag);
                case "PsrDataLayer.Structure.JalrotorPolicy":
                    return typeof(PsrPolicy);
                case "PsrDataLayer.Structure.JalrotorSeal":
                    return typeof(PsrSeal);
                case "PsrDataLayer.Structure.JalrotorSealKey":
                    return typeof(PsrSealKey);
                case "PsrDataLayer.Structure.JalrotorSealKeyRelease":
                    return typeof(PsrSealKeyRelease);
                case "PsrDataLayer.Structure.JalrotorDataRight":
                    return typeof(PsrDataRight);
                case "PsrDataLayer.Structure.JalrotorDataBinding":
                    return typeof(PsrDataBinding);
                case "PsrDataLayer.Structure.JalrotorLogbook":
                    return typeof(PsrLogbook);
                // Each option variant has its own entry, so a payload listing options gets the
                // concrete class per element; for example, a JalrotorOptionBoolean element becomes
                // PsrOptionBoolean. A variant name without a label here is not mapped to
                // PsrOption. It falls through to default and is refused unless the base binder
                // finds that exact name in this assembly.
                case "PsrDataLayer.Structure.JalrotorOption":
                    return typeof(PsrOption);
                case "PsrDataLayer.Structure.JalrotorOptionString":
                    return typeof(PsrOptionString);
                case "PsrDataLayer.Structure.JalrotorOptionPassword":
                    return typeof(PsrOptionPassword);
                case "PsrDataLayer.Structure.JalrotorOptionInteger":
                    return typeof(PsrOptionInteger);
                case "PsrDataLayer.Structure.JalrotorOptionDouble":
                    return typeof(PsrOptionDouble);
                case "PsrDataLayer.Structure.JalrotorOptionDateTime":
                    return typeof(PsrOptionDateTime);
                case "PsrDataLayer.Structure.JalrotorOptionBoolean":
                    return typeof(PsrOptionBoolean);
                case "PsrDataLayer.Structure.JalrotorOptionList":
                    return typeof(PsrOptionList);
                case "PsrDataLayer.Structure.JalrotorOptionFile":
                    return typeof(PsrOptionFile);
                case "PsrDataLayer.Structure.JalrotorOptionFolder":
                    return typeof(PsrOptionFolder);
                case "PsrDataLayer.Structure.JalrotorOptionTime":
                    return typeof(PsrOptionTime);
                case "PsrDataLayer.Structure.JalrotorOptionIntegerExt":
                    return typeof(PsrOptionIntegerExt);
                case "PsrDataLayer.Structure.JalrotorOptionDoubleExt":
                    return typeof(PsrOptionDoubleExt);
                case "PsrDataLayer.Structure.JalrotorOptionGlobalEncrypted":
                    return typeof(PsrOptionGlobalEncrypted);
                case "PsrDataLayer.Structure.JalrotorOptionSigned":
                    return typeof(PsrOptionSigned);
                case "PsrDataLayer.Structure.JalrotorActiveDirectoryProfile":
                    return typeof(PsrActiveDirectoryProfile);
                case "PsrDataLayer.Structure.JalrotorApplication":
                    return typeof(PsrApplication);
                case "PsrDataLayer.Structure.JalrotorOrganisationUnit":
                    return typeof(PsrOrganisationUnit);
                case "PsrDataLayer.Structure.JalrotorOrganisationUnitUser":
                    return typeof(PsrOrganisationUnitUser);
                case "PsrDataLayer.Structure.JalrotorOrganisationUnitGroup":
                    return typeof(PsrOrganisationUnitGroup);
                case "PsrDataLayer.Structure.JalrotorServerKey":
                    return typeof(PsrServerKey);
                // Two names from PsrBusinessLayer.DataObjects sit among the structure names. The
                // namespace prefix is part of the key, so the same class name under another
                // namespace would not match.
                case "PsrBusinessLayer.DataObjects.OrganisationUnitStructure":
                    return typeof(PsrOrganisationUnitStructure);
                case "PsrBusinessLayer.DataObjects.BatchRightItem":
                    return typeof(PsrBatchRightItem);
                case "PsrDataLayer.Structure.JalrotorRole":
                    return typeof(PsrRole);
                case "PsrDataLayer.Structure.JalrotorTemplateGroup":
                    return typeof(PsrTemplateGroup);
                case "PsrDataLayer.Structure.JalrotorDataRightTemplate":
                    return typeof(PsrDataRightTemplate);
                case "PsrDataLayer.Structure.JalrotorDataTagTemplate":
                    return typeof(PsrDataTagTemplate);
                // TagGlobalUsageInfo and NotifyTriggerConfigFilterObject carry no Jalrotor prefix
                // on the wire, yet still map to Psr-prefixed local classes. So a local name is not
                // always the wire name with one prefix swapped.
                case "PsrDataLayer.Structure.TagGlobalUsageInfo":
                    return typeof(PsrTagGlobalUsageInfo);
                case "PsrDataLayer.Structure.JalrotorDataTag":
                    return typeof(PsrDataTag);
                case "PsrDataLayer.Structure.JalrotorContainerInfo":
                    return typeof(PsrContainerInfo);
                case "PsrDataLayer.Structure.JalrotorContainerInfoField":
                    return typeof(PsrContainerInfoField);
                case "PsrDataLayer.Structure.JalrotorDocumentData":
                    return typeof(PsrDocumentData);
                // The wire name ContainerItemHistoryBinding maps to PsrContainerItemHistory,
                // dropping the Binding suffix. Searching the local code for the wire name will not
                // find this type.
                case "PsrBusinessLayer.DataObjects.ContainerItemHistoryBinding":
                    return typeof(PsrContainerItemHistory);
                case "PsrBusinessLayer.DataObjects.ContainerHistory":
                    return typeof(PsrContainerHistory);
                case "PsrDataLayer.Structure.JalrotorSealTemplate":
                    return typeof(PsrSealTemplate);
                case "PsrDataLayer.Structure.JalrotorSealTemplateLegitimate":
                    return typeof(PsrSealTemplateLegitimate);
                case "PsrDataLayer.Structure.JalrotorNotifyTriggerAlert":
                    return typeof(PsrNotifyTriggerAlert);
                case "PsrDataLayer.Structure.JalrotorNotifyTriggerAlertAdditionalData":
                    return typeof(PsrNotifyTriggerAlertAdditionalData);
                case "PsrDataLayer.Structure.JalrotorNotifyTriggerConfig":
                    return typeof(PsrNotifyTriggerConfig);
                case "PsrDataLayer.Structure.NotifyTriggerConfigFilterObject":
                    return typeof(PsrNotifyTriggerConfigFilterObject);
                case "PsrDataLayer.Structure.JalrotorNotifyTrigger":
                    return typeof(PsrNotifyTrigger);
                case "PsrDataLayer.Structure.JalrotorForwardingRule":
                    return typeof(PsrForwardingRule);
                case "PsrDataLayer.Structure.JalrotorCredentialCheck":
                    return typeof(PsrCredentialCheck);
                case "PsrDataLayer.Structure.JalrotorDataImage":
                    return typeof(PsrDataImage);

                // ListFilter and ContainerListFilter are separate keys, so each keeps its own
                // local class rather than one binding to the other.
                case "PsrDataLayer.FilterObjects.ContainerListFilter":
                    return typeof(PsrContainerListFilter);
                case "PsrDataLayer.FilterObjects.ListFilter":
                    return typeof(PsrListFilter);

                case "PsrDataLayer.Synchronization.JalrotorIdMap":
                    return typeof(PsrIdMap);
                case "PsrDataLayer.Synchronization.JalrotorSyncProtocol":
                    return typeof(PsrSyncProtocol);
                case "PsrDataLayer.Synchronization.SyncServerChanges":
                    return typeof(PsrSyncServerChanges);
                case "PsrDataLayer.Synchronization.SyncToServerArgs":
                    return typeof(PsrSyncToServerArgs);
                case "PsrDataLayer.Synchronization.SyncToServerResult":
                    return typeof(PsrSyncToServerResult);
                case "PsrDataLayer.Synchronization.TransactionResultError":
                    return typeof(PsrTransactionResultError);
                // Transaction results come in several variants, each keyed separately, so a result
                // read from the wire keeps its concrete variant. For instance,
                // TransactionResultSuccessRequireResync becomes
                // PsrTransactionResultSuccessRequireResync rather than the plain
                // PsrTransactionResult.
                case "PsrDataLayer.Synchronization.TransactionResult":
                    return typeof(PsrTransactionResult);
                case "PsrDataLayer.Synchronization.TransactionResultDependencyError":
                    return typeof(PsrTransactionResultDependencyError);
                case "PsrDataLayer.Synchronization.TransactionResultException":
                    return typeof(PsrTransactionResultException);
                case "PsrDataLayer.Synchronization.TransactionResultSuccess":
                    return typeof(PsrTransactionResultSuccess);
                case "PsrDataLayer.Synchronization.TransactionResultSuccessRequireResync":
                    return typeof(PsrTransactionResultSuccessRequireResync);

                // Generic dictionaries arrive under their full runtime name: the arity after the
                // backtick, then each type argument in double brackets with its assembly. Only
                // this exact spelling matches, including the mscorlib names inside. The same
                // dictionary named with another core library assembly would reach default. The
                // result swaps the server's JalrotorEntityClass key for the local PsrEntityClass
                // enum and keeps the inner Guid-to-Guid dictionary.
                case "System.Collections.Generic.Dictionary`2[[PsrDataLayer.DataKeys.JalrotorEntityClass, PsrDataLayer],[System.Collections.Generic.Dictionary`2[[System.Guid, mscorlib],[System.Guid, mscorlib]], mscorlib]]":
                    return typeof(Dictionary<Data.Enums.PsrEntityClass, Dictionary<Guid, Guid>>);
                // The same exact-spelling rule applies to this Guid-to-transaction-result
                // dictionary. Values that carry their own type marker are bound again through this
                // method, so they can still resolve to a result variant listed above.
                case "System.Collections.Generic.Dictionary`2[[System.Guid, mscorlib],[PsrDataLayer.Synchronization.TransactionResult, PsrDataLayer]]":
                    return typeof(Dictionary<Guid, PsrTransactionResult>);

                // Migration names come from two namespaces: PsrDataLayer.Synchronization for the
                // arguments, and PsrBusinessLayer.EccMigration for the results and instructions.
                // Each full name is a separate key.
                case "PsrDataLayer.Synchronization.GetMigratedKeysArgs":
                    return typeof(PsrGetMigratedKeysArgs);
                case "PsrBusinessLayer.EccMigration.MigratedKeys.GetMigratedKeysResult":
                    return typeof(PsrGetMigratedKeysResult);
                case "PsrBusinessLayer.EccMigration.MigratedKeys.GetMigratedDataKeyInstruction":
                    return typeof(PsrGetMigratedDataKeyInstruction);
                case "PsrBusinessLayer.EccMigration.KeyRotationTaskData.DecryptionInstruction":
                    return typeof(PsrDecryptionInstruction);

                // PsrDataLayer.DataKeys
                case "PsrDataLayer.DataKey.JalrotorKey":
                case "PsrDataLayer.DataKeys.JalrotorKey":
                    // Matched under the namespace of the neighbouring key cases and under the
                    // singular DataKey as well.
                    return typeof(Data.DataKeys.PsrKey);
                // The key types keep the wire class name and differ only in namespace. They are
                // written with the Data.DataKeys qualifier because that namespace is not among the
                // usings at the top.
                case "PsrDataLayer.DataKeys.CredentialCheckKey":
                    return typeof(Data.DataKeys.CredentialCheckKey);
                case "PsrDataLayer.DataKeys.DataBindingKey":
                    return typeof(Data.DataKeys.DataBindingKey);
                case "PsrDataLayer.DataKeys.DataRightKey":
                    return typeof(Data.DataKeys.DataRightKey);
                case "PsrDataLayer.DataKeys.DataTagKey":
                    return typeof(Data.DataKeys.DataTagKey);
                case "PsrDataLayer.DataKeys.ObjectWithIdKey":
                    return typeof(Data.DataKeys.ObjectWithIdKey);
                // The enum is mapped here on its own as well as inside the dictionary name above.
                // A full generic name is matched as one string and is never split into its type
                // arguments here.
                case "PsrDataLayer.DataKeys.JalrotorEntityClass":
                    return typeof(Data.Enums.PsrEntityClass);

                // PsrDataLayer.Behaviours
                case "PsrDataLayer.Behaviours.PsrBehaviours":
                    // Behaviour names on the wire already use the Psr prefix, so only the
                    // namespace differs from the local types imported from PsrApi.Data.Behaviours.
                    return typeof(PsrBehaviours);
                case "PsrDataLayer.Behaviours.PsrBehaviour":
                    return typeof(PsrBehaviour);
                case "PsrDataLayer.Behaviours.PsrIncludeBehaviour":
                    return typeof(PsrIncludeBehaviour);

                // PsrDataLayer.FilterObjects
                case "PsrDataLayer.FilterObjects.ListFilterGroupDataObject":
                    // Each filter criterion has its own group name; for example,
                    // ListFilterGroupTag becomes PsrListFilterGroupTag. A group name not listed
                    // here reaches default.
                    return typeof(PsrListFilterGroupDataObject);
                case "PsrDataLayer.FilterObjects.ListFilterGroupOrganisationUnit":
                    return typeof(PsrListFilterGroupOrganisationUnit);
                case "PsrDataLayer.FilterObjects.ListFilterGroupOrganisationUnitType":
                    return typeof(PsrListFilterGroupOrganisationUnitType);
                case "PsrDataLayer.FilterObjects.ListFilterGroupForm":
                    return typeof(PsrListFilterGroupForm);
                case "PsrDataLayer.FilterObjects.ListFilterGroupRight":
                    return typeof(PsrListFilterGroupRight);
                case "PsrDataLayer.FilterObjects.ListFilterGroupRightTemplate":
                    return typeof(PsrListFilterGroupRightTemplate);
                case "PsrDataLayer.FilterObjects.ListFilterGroupContent":
                    return typeof(PsrListFilterGroupContent);
                case "PsrDataLayer.FilterObjects.ListFilterGroupDocumentExtension":
                    return typeof(PsrListFilterGroupDocumentExtension);
                case "PsrDataLayer.FilterObjects.ListFilterGroupTag":
                    return typeof(PsrListFilterGroupTag);
                case "PsrDataLayer.FilterObjects.ListFilterGroupFavourite":
                    return typeof(PsrListFilterGroupFavourite);
                case "PsrDataLayer.FilterObjects.ListFilterGroupLogbook":
                    return typeof(PsrListFilterGroupLogbook);
                case "PsrDataLayer.FilterObjects.ListFilterGroupTrigger":
                    return typeof(PsrListFilterGroupTrigger);
                case "PsrDataLayer.FilterObjects.ListFilterGroupTriggerType":
                    return typeof(PsrListFilterGroupTriggerType);
                case "PsrDataLayer.FilterObjects.ListFilterGroupTriggerRead":
                    return typeof(PsrListFilterGroupTriggerRead);
                case "PsrDataLayer.FilterObjects.ListFilterGroupLogbookEvent":
                    return typeof(PsrListFilterGroupLogbookEvent);
                case "PsrDataLayer.FilterObjects.ListFilterGroupApplicationType":
                    return typeof(PsrListFilterGroupApplicationType);
                case "PsrDataLayer.FilterObjects.ListFilterGroupDataBinding":
                    return typeof(PsrListFilterGroupDataBinding);
                case "PsrDataLayer.FilterObjects.ListFilterGroupSeal":
                    return typeof(PsrListFilterGroupSeal);
                case "PsrDataLayer.FilterObjects.ListFilterGroupDeactivated":
                    return typeof(PsrListFilterGroupDeactivated);
                case "PsrDataLayer.FilterObjects.ListFilterGroupHasTag":
                    return typeof(PsrListFilterGroupHasTag);
                case "PsrDataLayer.FilterObjects.ListFilterGroupHasLock":
                    return typeof(PsrListFilterGroupHasLock);
                case "PsrDataLayer.FilterObjects.ListFilterGroupCredentialCheckResult":
                    return typeof(PsrListFilterGroupCredentialCheckResult);

                // Filter object names form a set of keys apart from the group names. A group entry
                // does not cover the object for the same criterion, since each full name is its
                // own key.
                case "PsrDataLayer.FilterObjects.ListFilterObjectDataObject":
                    return typeof(PsrListFilterObjectDataObject);
                case "PsrDataLayer.FilterObjects.ListFilterObjectOrganisationUnit":
                    return typeof(PsrListFilterObjectOrganisationUnit);
                case "PsrDataLayer.FilterObjects.ListFilterObjectOrganisationUnitType":
                    return typeof(PsrListFilterObjectOrganisationUnitType);
                case "PsrDataLayer.FilterObjects.ListFilterObjectForm":
                    return typeof(PsrListFilterObjectForm);
                case "PsrDataLayer.FilterObjects.ListFilterObjectRight":
                    return typeof(PsrListFilterObjectRight);
                case "PsrDataLayer.FilterObjects.ListFilterObjectContent":
                    return typeof(PsrListFilterObjectContent);
                case "PsrDataLayer.FilterObjects.ListFilterObjectDocumentExtension":
                    return typeof(PsrListFilterObjectDocumentExtension);
                case "PsrDataLayer.FilterObjects.ListFilterObjectTag":
                    return typeof(PsrListFilterObjectTag);
                case "PsrDataLayer.FilterObjects.ListFilterObjectFavourite":
                    return typeof(PsrListFilterObjectFavourite);
                case "PsrDataLayer.FilterObjects.ListFilterObjectLogbook":
                    return typeof(PsrListFilterObjectLogbook);
                case "PsrDataLayer.FilterObjects.ListFilterObjectTrigger":
                    return typeof(PsrListFilterObjectTrigger);
                case "PsrDataLayer.FilterObjects.ListFilterObjectTriggerType":
                    return typeof(PsrListFilterObjectTriggerType);
                case "PsrDataLayer.FilterObjects.ListFilterObjectLogbookEvent":
                    return typeof(PsrListFilterObjectLogbookEvent);
                case "PsrDataLayer.FilterObjects.ListFilterObjectTriggerRead":
                    return typeof(PsrListFilterObjectTriggerRead);
                case "PsrDataLayer.FilterObjects.ListFilterObjectApplicationType":
                    return typeof(PsrListFilterObjectApplicationType);
                case "PsrDataLayer.FilterObjects.ListFilterObjectDataBinding":
                    return typeof(PsrListFilterObjectDataBinding);
                case "PsrDataLayer.FilterObjects.ListFilterObjectSeal":
                    return typeof(PsrListFilterObjectSeal);
                case "PsrDataLayer.FilterObjects.ListFilterObjectDeactivated":
                    return typeof(PsrListFilterObjectDeactivated);
                case "PsrDataLayer.FilterObjects.ListFilterObjectHasTag":
                    return typeof(PsrListFilterObjectHasTag);
                case "PsrDataLayer.FilterObjects.ListFilterObjectHasLock":
                    return typeof(PsrListFilterObjectHasLock);
                case "PsrDataLayer.FilterObjects.ListFilterObjectCredentialCheckResult":
                    return typeof(PsrListFilterObjectCredentialCheckResult);

                // PsrBusinessLayer.DataObjects
                case "PsrBusinessLayer.DataObjects.PendingDataRightTaskEncryptRightKey":
                    // This business-layer task type keeps its wire class name locally, without the
                    // Psr prefix, so a search for Psr-prefixed names will not find it.
                    return typeof(PendingDataRightTaskEncryptRightKey);

                // JalrotorAuthOptionsLib
                case "JalrotorAuthOptionsLib.AuthOption":
                    // Names from JalrotorAuthOptionsLib are matched by their full
                    // library-qualified type name, not by the class name alone.
                    return typeof(AuthOption);
                // The plus sign marks RequiredFieldsFlags as a type nested in AuthOption. A
                // dictionary keyed by it binds to one keyed by the local PsrMultiFactorField enum,
                // with the string values unchanged. As with the other generic names, the whole
                // string, including the mscorlib suffixes, must match exactly.
                case "System.Collections.Generic.Dictionary`2[[JalrotorAuthOptionsLib.AuthOption+RequiredFieldsFlags, JalrotorAuthOptionsLib],[System.String, mscorlib]]":
                    return typeof(Dictionary<Data.Enums.PsrMultiFactorField, string>);

                // PsrAuthenticationObjectLib
                case "PsrAuthenticationObjectLib.Authentication.AuthResult.AuthenticationResultCompleted":
                    // Authentication results keep their class names and differ from the local
                    // types only in namespace. So the wire namespace under
                    // PsrAuthenticationObjectLib is what makes each key unique.
                    return typeof(AuthenticationResultCompleted);
                case "PsrAuthenticationObjectLib.Authentication.AuthResult.AuthenticationUserKeySignatureRequirement":
                    return typeof(AuthenticationUserKeySignatureRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthResult.AuthenticationResultLoginFailed":
                    return typeof(AuthenticationResultLoginFailed);
                case "PsrAuthenticationObjectLib.Authentication.AuthResult.PossibleAuthConfigurationRequirements":
                    return typeof(PossibleAuthConfigurationRequirements);
                case "PsrAuthenticationObjectLib.Authentication.AuthResult.PossibleAuthCredentialRequirements":
                    return typeof(PossibleAuthCredentialRequirements);
                // Each credential requirement kind is a separate key, so every requirement read
                // from the wire keeps its concrete class; for instance, an
                // OidcCredentialRequirement name yields OidcCredentialRequirement. A kind without
                // a label here is sent to default.
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.AdPasswordCredentialRequirement":
                    return typeof(AdPasswordCredentialRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.AppAuthCredentialRequirement":
                    return typeof(AppAuthCredentialRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.GoogleAuthCredentialRequirement":
                    return typeof(GoogleAuthCredentialRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.PasswordHashCredentialRequirement":
                    return typeof(PasswordHashCredentialRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.PkiCredentialRequirement":
                    return typeof(PkiCredentialRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.RsaSecurIdTokenCredentialRequirement":
                    return typeof(RsaSecurIdTokenCredentialRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.SafeNetOneTimePasswordCredentialRequirement":
                    return typeof(SafeNetOneTimePasswordCredentialRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.SmartCardCredentialRequirement":
                    return typeof(SmartCardCredentialRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.WindowsAuthCredentialRequirement":
                    return typeof(WindowsAuthCredentialRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.YubicoOneTimePasswordCredentialRequirement":
                    return typeof(YubicoOneTimePasswordCredentialRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.RadiusTokenCredentialRequirement":
                    return typeof(RadiusTokenCredentialRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.OidcCredentialRequirement":
                    return typeof(OidcCredentialRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthCredentialRequirement.EmailConfirmationCredentialRequirement":
                    return typeof(EmailConfirmationCredentialRequirement);
                // Configuration requirements form their own set of keys under
                // AuthConfigRequirement. A kind listed among the credential requirements need not
                // appear here, and DeleteFactorConfigurationRequirement exists only in this set.
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthConfigRequirement.AppAuthConfigurationRequirement":
                    return typeof(AppAuthConfigurationRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthConfigRequirement.GoogleAuthConfigurationRequirement":
                    return typeof(GoogleAuthConfigurationRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthConfigRequirement.PasswordHashAuthConfigurationRequirement":
                    return typeof(PasswordHashAuthConfigurationRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthConfigRequirement.PkiConfigurationRequirement":
                    return typeof(PkiConfigurationRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthConfigRequirement.RsaSecurIdTokenConfigurationRequirement":
                    return typeof(RsaSecurIdTokenConfigurationRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthConfigRequirement.SafeNetOneTimePasswordConfigurationRequirement":
                    return typeof(SafeNetOneTimePasswordConfigurationRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthConfigRequirement.YubicoOneTimePasswordConfigurationRequirement":
                    return typeof(YubicoOneTimePasswordConfigurationRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthConfigRequirement.SmartCardConfigurationRequirement":
                    return typeof(SmartCardConfigurationRequirement);
                case "PsrAuthenticationObjectLib.Authentication.AuthRequirement.AuthConfigRequirement.DeleteFactorConfigurationRequirement":
                    return typeof(DeleteFactorConfigurationRequirement);
                // AuthenticationFieldCollection and AuthenticationField are bound individually as
                // well as inside the dictionary name below, since that name is compared as one
                // string.
                case "PsrAuthenticationObjectLib.Authentication.AuthFields.AuthenticationFieldCollection":
                    return typeof(AuthenticationFieldCollection);
                case "PsrAuthenticationObjectLib.Authentication.AuthFields.AuthenticationField":
                    return typeof(AuthenticationField);
                // For this string-keyed dictionary of fields, values that carry a type marker come
                // back through this method and bind via the AuthenticationField entry above.
                case "System.Collections.Generic.Dictionary`2[[System.String, mscorlib],[PsrAuthenticationObjectLib.Authentication.AuthFields.AuthenticationField, PsrAuthenticationObjectLib]]":
                    return typeof(Dictionary<string, AuthenticationField>);
                case "PsrAuthenticationObjectLib.Authentication.AdditionalObjects.LoginLock":
                    return typeof(LoginLock);
                case "PsrAuthenticationObjectLib.Authentication.AuthData.AuthenticationApiKeyCredential":
                    return typeof(AuthenticationApiKeyCredential);

                // Names not listed fall back to the base Newtonsoft binder, which resolves the
                // type from the given assembly and type names. The outcome is kept only when it is
                // declared in the same assembly as this binder. So a local class whose full name
                // matches the wire name still binds, while a type from the framework or another
                // library is refused.
                default:
                    // The base call may itself throw for an assembly or type it cannot resolve.
                    // That exception is not caught and reaches the caller as is.
                    Type type = base.BindToType(assemblyName, typeName);
                    // Both conditions are checked: null covers a base binder that returns nothing,
                    // and the assembly comparison limits fallback binding to this library. For
                    // example, a name resolving to System.IO.FileInfo is refused here even though
                    // the base binder found it.
                    if (type == null || type.Assembly != typeof(InheritanceSerializationBinder).Assembly)
                    {
                        // The message carries only the requested type name, not the assembly name,
                        // so two payloads naming the same type from different assemblies report
                        // identically.
                        throw new JsonSerializationException($"Type '{typeName}' is not supported.");
                    }
                    // The base binder's result is returned as found, without any remapping to a
                    // Psr-prefixed class.
                    return type;
            }
        }
    }
}
