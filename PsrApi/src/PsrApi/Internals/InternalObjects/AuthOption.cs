/*
 * Holds the state of one multi-factor authentication option. Its identity, type and flags are
 * public fields that other code sets directly. Result values keyed by PsrMultiFactorField are read
 * and written under a private lock, and ToSerializationString packs the id, the session id and
 * those values into a single Base64 string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using PsrApi.Data.Enums;

namespace PsrApi.Internals.InternalObjects
{
    internal class AuthOption
    {
        private const char GuidsSeperatorChar = ';';
        private const char PropertiesSeperatorChar = ',';
        /// <summary>
        /// Not readonly, so that the deserialization hook can replace it.
        /// </summary>
        private object _lockToken = new object();
        public Guid _guId;

        public string _displayName;

        public bool _isMandatory;

        public PsrMultiFactorAuthType _authType;

        public List<Guid> _previousGuIds;

        public string _tokenSessionId;

        public DateTime _objectCreationUtcTime;

        public bool _authenticatorNeedsToBeInitialized;

        /// <summary>
        /// SetFieldValue adds only NewPinRequired and NextOneTimeToken, so any other key must
        /// already be present in this dictionary before it can be set.
        /// </summary>
        public Dictionary<PsrMultiFactorField, string> _resultValues = new Dictionary<PsrMultiFactorField, string>();

        public byte[] _dataToSign;

        public PsrMultiFactorAuthType AuthType => _authType;

        public bool IsMandatory => _isMandatory;

        public string DisplayName => _displayName;

        public DateTime ObjectCreationUtcTime => _objectCreationUtcTime;

        public bool AuthenticatorNeedsToBeInitialized => _authenticatorNeedsToBeInitialized;

        public Guid GuId => _guId;

        public IReadOnlyCollection<Guid> PreviousGuIds => _previousGuIds;

        public string TokenSessionId => _tokenSessionId;

        public byte[] DataToSign => _dataToSign;

        public string this[PsrMultiFactorField key]
        {
            get
            {
                lock (_lockToken)
                {
                    // Throws KeyNotFoundException for a field that has never been added.
                    return _resultValues[key];
                }
            }
            set { SetFieldValue(key, value); }
        }

        /// <summary>
        /// Formatter deserialization skips field initializers, so without this hook _lockToken
        /// would be null and every lock on it would throw.
        /// </summary>
        [OnDeserializing]
        private void OnDeserialisation(StreamingContext ctx)
        {
            _lockToken = new object();
        }

        public void SetFieldValue(PsrMultiFactorField field, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            lock (_lockToken)
            {
                if (!_resultValues.ContainsKey(field))
                {
                    // Any other field that is not already present is rejected with an
                    // ArgumentException.
                    if (field == PsrMultiFactorField.NewPinRequired || field == PsrMultiFactorField.NextOneTimeToken)
                    {
                        _resultValues.Add(field, value);
                    }
                    else
                    {
                        throw new ArgumentException("Feld existiert nicht oder ist ungültig: " + field, nameof(field));
                    }
                }
                // Overwrites the value when the key already exists.
                _resultValues[field] = value;
            }
        }

        public IEnumerator<PsrMultiFactorField> GetEnumerator()
        {
            lock (_lockToken)
            {
                // Enumerates a copy of the keys taken under the lock, so later changes to the
                // dictionary don't break an enumeration already in progress.
                return _resultValues.Keys.ToList().GetEnumerator();
            }
        }

        /// <summary>
        /// Builds "|" + Base64(Guid bytes) + ";" + Base64(session id), or nothing when the session
        /// id is blank, + ";" + key/value pairs sorted by their int value. One field with int value
        /// 3 adds "3,&lt;Base64 of value&gt;", and further pairs follow after a comma. The whole
        /// string is then UTF-8 encoded and Base64-encoded again.
        /// </summary>
        public string ToSerializationString()
        {
            StringBuilder strb = new StringBuilder();
            strb.Append("|");
            strb.Append(Convert.ToBase64String(GuId.ToByteArray()));
            strb.Append(GuidsSeperatorChar);
            strb.Append(string.IsNullOrWhiteSpace(_tokenSessionId) ? "" : Convert.ToBase64String(_tokenSessionId.GetBytes()));
            strb.Append(GuidsSeperatorChar);
            lock (_lockToken)
            {
                string propertySeperator = "";
                foreach (PsrMultiFactorField key in _resultValues.Keys.OrderBy(f => (int)f))
                {
                    // A key with the enum's default value (0) is never written.
                    if (key == default(PsrMultiFactorField)) continue;
                    strb.Append(propertySeperator + ((int)key));
                    strb.Append(PropertiesSeperatorChar);
                    strb.Append(Convert.ToBase64String(_resultValues[key].GetBytes()));
                    propertySeperator = PropertiesSeperatorChar.ToString();
                }
            }

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(strb.ToString()));
        }
    }
}
