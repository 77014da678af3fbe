using System;
using System.Text;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Exceptions;
using DlmsAPI.Properties;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace DlmsAPI
{
    /// <summary>
    /// Global ciphering of DLMS APDUs with AES-GCM: authenticated encryption under the unicast key,
    /// a 12-byte tag, the sender's system title and invocation counter as IV, and the security
    /// control byte followed by the authentication key as additional authenticated data.
    /// </summary>
    public class Ciphering
    {
        public enum GCM_DIRECTION
        {
            GCM_ENCRYPT,
            GCM_DECRYPT
        }

        /// <summary>
        /// The client's system title, the same one the AARQ sends as calling AP title.
        /// </summary>
        private const string ClientSystemTitle = "444E563031323335";

        protected byte SecurityControl = 0x30; // Authentication and encryption
        protected ByteBuffer ApplicationName; // Client system title
        protected ByteBuffer MeterName; // Server system title
        protected ByteBuffer AuthenticationKey;
        protected ByteBuffer UnicastKey;
        protected ByteBuffer BroadcastKey;
        protected uint InvocationCounterReceived;
        protected uint InvocationCounterOffsetForTest;
        private bool _invocationCounterReceivedSet;

        /// <summary>
        /// Invocation counter for the next frame sent.
        /// </summary>
        public uint InvocationCounterSend { get; set; }

        public Ciphering()
        {
            ApplicationName = new ByteBuffer(ClientSystemTitle);
            InvocationCounterSend = 1;
        }

        /// <summary>
        /// Copy with its own buffers; the counters go on from the same values.
        /// </summary>
        public Ciphering Clone()
        {
            Ciphering cloned = (Ciphering)MemberwiseClone();
            cloned.ApplicationName = ApplicationName?.Clone();
            cloned.MeterName = MeterName?.Clone();
            cloned.AuthenticationKey = AuthenticationKey?.Clone();
            cloned.UnicastKey = UnicastKey?.Clone();
            cloned.BroadcastKey = BroadcastKey?.Clone();
            return (cloned);
        }

        public ByteBuffer GetMeterName()
        {
            return (MeterName);
        }

        public void SetMeterName(ByteBuffer meterName)
        {
            MeterName = meterName;
        }

        public void SetMeterName(string meterName)
        {
            MeterName = new ByteBuffer(Encoding.ASCII.GetBytes(meterName));
        }

        public void SetSystemTitle(byte[] systemTitle)
        {
            ApplicationName = new ByteBuffer(systemTitle);
        }

        public void SetAuthenticationKey(byte[] key)
        {
            AuthenticationKey = key == null ? null : new ByteBuffer(key);
        }

        public void SetUnicastKey(byte[] key)
        {
            UnicastKey = key == null ? null : new ByteBuffer(key);
        }

        public void SetBroadcastKey(byte[] key)
        {
            BroadcastKey = key == null ? null : new ByteBuffer(key);
        }

        /// <summary>
        /// Takes the counter of a received frame; a counter not above the last one received is a
        /// replay and is refused.
        /// </summary>
        public void SetConsecutiveInvocationCounterReceived(uint invocationCounter)
        {
            if (_invocationCounterReceivedSet && invocationCounter <= InvocationCounterReceived)
            {
                throw new CipheringFrameCounterException(string.Format("Invocation counter received {0} is not above the last one {1}", invocationCounter, InvocationCounterReceived));
            }
            SetFirstInvocationCounterReceived(invocationCounter);
        }

        /// <summary>
        /// Takes the counter of a received frame that starts a new sequence, without comparing it.
        /// </summary>
        public void SetFirstInvocationCounterReceived(uint invocationCounter)
        {
            InvocationCounterReceived = invocationCounter;
            _invocationCounterReceivedSet = true;
        }

        /// <summary>
        /// Encrypt a pdu
        /// </summary>
        /// <param name="data">pdu to encrypt</param>
        /// <returns>Security control, invocation counter, ciphered pdu and tag</returns>
        public virtual ByteBuffer Encrypt(ByteBuffer data)
        {
            ByteBuffer cipheredData = GcmWithTitle(data, InvocationCounterSend, ApplicationName, GCM_DIRECTION.GCM_ENCRYPT);

            ByteBuffer returned = new ByteBuffer();
            returned.AddUInt8(SecurityControl);
            returned.AddUInt32(InvocationCounterSend);
            returned.AddRange(cipheredData);
            InvocationCounterSend++;
            InvocationCounterSend += InvocationCounterOffsetForTest; // Only for test
            return (returned);
        }

        /// <summary>
        /// Decrypt a pdu sent by the meter, under its system title and the counter received
        /// </summary>
        /// <param name="data">Ciphered pdu followed by the tag</param>
        /// <returns>Plain pdu</returns>
        public virtual ByteBuffer Decrypt(ByteBuffer data)
        {
            return (GcmWithTitle(data, InvocationCounterReceived, MeterName, GCM_DIRECTION.GCM_DECRYPT));
        }

        /// <summary>
        /// Decrypt a pdu this client sent, under its own system title
        /// </summary>
        public virtual ByteBuffer DecryptSendWithSystemTitle(ByteBuffer data, uint invocationCounter)
        {
            return (GcmWithTitle(data, invocationCounter, ApplicationName, GCM_DIRECTION.GCM_DECRYPT));
        }

        internal virtual ByteBuffer EncryptWithAuthenticationAndEncryption(ByteBuffer data)
        {
            return (Encrypt(data));
        }

        internal virtual ByteBuffer DecryptWithAuthenticationAndEncryption(ByteBuffer cipheredData)
        {
            return (Decrypt(cipheredData));
        }

        /// <summary>
        /// AES-GCM under the unicast key with the nonce title || counter and the security control
        /// and authentication key as additional authenticated data.
        /// </summary>
        private ByteBuffer GcmWithTitle(ByteBuffer data, uint invocationCounter, ByteBuffer title, GCM_DIRECTION direction)
        {
            ByteBuffer iv = new ByteBuffer();
            iv.AddRange(title);
            iv.AddUInt32(invocationCounter);

            ByteBuffer aad = new ByteBuffer();
            aad.AddUInt8(SecurityControl);
            aad.AddRange(AuthenticationKey);

            ByteBuffer output;
            GcmMemory(out output, iv, UnicastKey, aad, data, direction, false, 3);
            return (output);
        }

        /// <summary>
        /// AES-GCM over buffers. Encrypting gives the ciphered input followed by the tag; decrypting
        /// takes the ciphered input followed by the tag and gives the plain input, or throws when
        /// the tag does not match. With withoutTag no tag is written or checked.
        /// </summary>
        /// <param name="output">Result</param>
        /// <param name="iv">Nonce: system title and invocation counter (any length)</param>
        /// <param name="key">Block cipher key</param>
        /// <param name="aad">Data authenticated but not encrypted</param>
        /// <param name="input">Data to encrypt or decrypt</param>
        /// <param name="direction">Encrypt or decrypt</param>
        /// <param name="withoutTag">Encryption only</param>
        /// <param name="tagSizeInWords">Tag length in 32-bit words</param>
        protected void GcmMemory(out ByteBuffer output, ByteBuffer iv, ByteBuffer key, ByteBuffer aad, ByteBuffer input, GCM_DIRECTION direction, bool withoutTag, int tagSizeInWords)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key), string.Format(Messages.CanTBeNull, "key"));
            }
            int tagSize = tagSizeInWords * 4;
            byte[] source = input.ToArray();
            // GCM takes an IV of any length: a title of 9 bytes (from a logical device name)
            // and the counter give 13.
            GcmBlockCipher gcm = new GcmBlockCipher(new AesEngine());
            gcm.Init(direction == GCM_DIRECTION.GCM_ENCRYPT || withoutTag, new AeadParameters(new KeyParameter(key.ToArray()), tagSize * 8, iv.ToArray(), aad?.ToArray()));

            if (direction == GCM_DIRECTION.GCM_ENCRYPT || withoutTag)
            {
                // The counter-mode keystream is the same both ways, so without a tag to check
                // decrypting is encrypting again.
                byte[] result = new byte[gcm.GetOutputSize(source.Length)];
                int length = gcm.ProcessBytes(source, 0, source.Length, result, 0);
                gcm.DoFinal(result, length);
                output = new ByteBuffer(result);
                if (withoutTag)
                {
                    output.RemoveRange(source.Length, tagSize);
                }
                return;
            }

            // Input shorter than the tag fails in DoFinal like a wrong tag.
            byte[] plain = new byte[gcm.GetOutputSize(source.Length)];
            try
            {
                int length = gcm.ProcessBytes(source, 0, source.Length, plain, 0);
                gcm.DoFinal(plain, length);
            }
            catch (InvalidCipherTextException)
            {
                throw new CipheringMessageAuthenticationCodeCheckingException(Messages.msgAuthenticationFailure);
            }
            output = new ByteBuffer(plain);
        }
    }
}
