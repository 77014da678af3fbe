using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;

namespace DlmsAPI
{
    /// <summary>
    /// Authentication-only security: the payload goes out in clear and only a 12-byte GCM tag is
    /// appended.
    /// </summary>
    public class OnlyAuthenticatedCiphering : Ciphering
    {
        public OnlyAuthenticatedCiphering() : base()
        {
            // 0x10 marks authentication only; the encryption bit stays clear.
            SecurityControl = 0x10; // Bit for authentication (not change this)
        }

        /// <summary>
        /// Encript a LLC-data field
        /// </summary>
        /// <param name="data">pdu to encrypt</param>
        /// <returns>Encrypted pdu</returns>
        public override ByteBuffer Encrypt(ByteBuffer data)
        {
            ByteBuffer aad = new ByteBuffer();
            aad.AddRange(ApplicationName);
            aad.AddUInt32(InvocationCounterSend);

            ByteBuffer plainData = new ByteBuffer();
            plainData.AddUInt8(SecurityControl); // Not included in AAD
            plainData.AddRange(AuthenticationKey);
            plainData.AddRange(data);

            ByteBuffer authenticationTag;
            ByteBuffer empty = new ByteBuffer();
            // The payload is fed as GCM additional data with empty plaintext, so the only output
            // is the tag over control byte, authentication key and data.
            GcmMemory(out authenticationTag, aad, UnicastKey, plainData, empty, GCM_DIRECTION.GCM_ENCRYPT, false, 3);

            ByteBuffer returned = new ByteBuffer();
            returned.AddUInt8(SecurityControl); // Not included in AAD
            returned.AddUInt32(InvocationCounterSend);
            returned.AddRange(data);
            returned.AddRange(authenticationTag);
            // The counter advances after use so each frame gets a fresh nonce; reusing a value
            // with the same key breaks GCM.
            InvocationCounterSend++;
            InvocationCounterSend += InvocationCounterOffsetForTest; // Only for test
            return (returned);
        }

        /// <summary>
        /// Compute the cipher of a data without encrypting it
        /// </summary>
        /// <param name="systemTitle">System Title identifier</param>
        /// <param name="frameCounterSend">Invocation counter</param>
        /// <param name="data">PDU to compute the cipher</param>
        /// <returns>the cipher</returns>
        public ByteBuffer AuthenticateOnly(ByteBuffer systemTitle, uint frameCounterSend, ByteBuffer data)
        {
            ByteBuffer aad = new ByteBuffer();
            aad.AddRange(systemTitle);
            aad.AddUInt32(frameCounterSend);

            // With no unicast key the broadcast key is used and 0x40 is set in the control byte
            // for this call only.
            var securityControl = SecurityControl;
            ByteBuffer key = UnicastKey;
            if (key == null)
            {
                securityControl |= 0x40;
                key = BroadcastKey;
            }
            ByteBuffer plainData = new ByteBuffer();
            plainData.AddUInt8(securityControl); // Not included in AAD
            plainData.AddRange(AuthenticationKey);
            plainData.AddRange(data);

            ByteBuffer empty = new ByteBuffer();
            ByteBuffer authenticationTag;
            GcmMemory(out authenticationTag, aad, key, plainData, empty, GCM_DIRECTION.GCM_ENCRYPT, false, 3);

            ByteBuffer returned = new ByteBuffer();
            returned.AddUInt8(securityControl); // Not included in AAD
            returned.AddUInt32(frameCounterSend);
            // Only control byte, counter and tag are returned; the caller sends the data
            // separately.
            returned.AddRange(authenticationTag);

            return (returned);
        }

        /// <summary>
        /// Decrypt a data (the opposite operation that Encrypt)
        /// </summary>
        /// <param name="data">Encrypted data</param>
        /// <returns></returns>
        public override ByteBuffer Decrypt(ByteBuffer data)
        {
            return (DecryptWithTitle(data, InvocationCounterReceived, MeterName));
        }

        private ByteBuffer DecryptWithTitle(ByteBuffer data, uint invocationCounter, ByteBuffer title)
        {
            ByteBuffer aad = new ByteBuffer();
            aad.AddRange(title);
            aad.AddUInt32(invocationCounter);
            ByteBuffer plainData = new ByteBuffer();
            plainData.AddUInt8(SecurityControl); // Not included in AAD
            plainData.AddRange(AuthenticationKey);
            // The last 12 bytes are the tag; shorter input gives a negative range here.
            ByteBuffer dataOnly = data.GetRangeBuffer(0, data.Count - 12);
            plainData.AddRange(dataOnly);

            ByteBuffer authenticationTag = data.GetRangeBuffer(data.Count - 12, 12);

            ByteBuffer empty = new ByteBuffer();
            ByteBuffer calculatedTag;
            // Verification recomputes the tag in encrypt direction and compares, since nothing is
            // encrypted to undo.
            GcmMemory(out calculatedTag, aad, UnicastKey, plainData, empty, GCM_DIRECTION.GCM_ENCRYPT, false, 3);
            if (!calculatedTag.IsEqual(authenticationTag))
            {
                throw (new System.Exception("Invalid Auth"));
            }

            return (dataOnly);
        }

        public override ByteBuffer DecryptSendWithSystemTitle(ByteBuffer data, uint invocationCounter)
        {
            return (DecryptWithTitle(data, invocationCounter, ApplicationName));
        }

        internal override ByteBuffer EncryptWithAuthenticationAndEncryption(ByteBuffer data)
        {
            // These entry points use the base cipher, so full encryption remains available on this
            // object.
            return base.Encrypt(data);
        }

        internal override ByteBuffer DecryptWithAuthenticationAndEncryption(ByteBuffer cipheredData)
        {
            return base.Decrypt(cipheredData);
        }
    }
}
