/*
 * Holds helpers shared by the DlmsAPI tests: hex conversion, AES-GCM used to compute expected
 * ciphering bytes, and a transport and a port that answer from scripts. It also has a
 * CosemProtocol subclass that exposes its Ciphering. The transport works on whole APDUs and
 * bypasses HDLC framing. The port works on raw bytes under TransportProtocolHdlc, so framing
 * itself gets tested there.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI;
using DlmsAPI.Frames;
using DlmsAPI.TransportProtocol;
using ElneLio.Communication;

namespace DlmsAPI.Tests
{
    internal static class Hex
    {
        /// <summary>
        /// Spaces are removed first, so expected values may be written in groups; any other non-hex
        /// character makes Convert.FromHexString throw.
        /// </summary>
        public static byte[] Bytes(string hex) => Convert.FromHexString(hex.Replace(" ", ""));
        /// <summary>
        /// Uppercase with no separators, the form the expected strings in the tests use.
        /// </summary>
        public static string Of(byte[] bytes) => Convert.ToHexString(bytes);
        public static string Of(ByteBuffer buffer) => Convert.ToHexString(buffer.ToArray());

        public static byte[] Concat(params byte[][] parts)
        {
            var all = new List<byte>();
            foreach (var part in parts) all.AddRange(part);
            return all.ToArray();
        }
    }

    /// <summary>AES-GCM with a 12-byte tag, worked out here apart from the code under test.</summary>
    internal static class Gcm
    {
        public static byte[] Seal(byte[] key, byte[] title, uint counter, byte[] aad, byte[] plain)
        {
            var cipher = new byte[plain.Length];
            var tag = new byte[12];
            // The second argument fixes the tag at 12 bytes; an 8-byte title plus 4 counter bytes
            // gives the 12-byte nonce AesGcm needs.
            using var aes = new AesGcm(key, 12);
            aes.Encrypt(Nonce(title, counter), plain, cipher, tag, aad);
            return Hex.Concat(cipher, tag);
        }

        public static byte[] Open(byte[] key, byte[] title, uint counter, byte[] aad, byte[] sealedData)
        {
            // The last 12 bytes are taken as the tag; a mismatch makes AesGcm.Decrypt throw
            // instead of returning data.
            var plain = new byte[sealedData.Length - 12];
            using var aes = new AesGcm(key, 12);
            aes.Decrypt(Nonce(title, counter), sealedData.AsSpan(0, plain.Length), sealedData.AsSpan(plain.Length), plain, aad);
            return plain;
        }

        /// <summary>
        /// Appends the counter big-endian after the title: a title T and counter 100 give T
        /// followed by 00 00 00 64.
        /// </summary>
        public static byte[] Nonce(byte[] title, uint counter) =>
            Hex.Concat(title, new[] { (byte)(counter >> 24), (byte)(counter >> 16), (byte)(counter >> 8), (byte)counter });
    }

    /// <summary>Transport that hands each APDU to the next scripted answer and keeps what was sent.</summary>
    internal sealed class ScriptedTransport : ITransportProtocol
    {
        /// <summary>
        /// Answers are functions of the sent bytes, so a reply can depend on the request, as the
        /// HLS test uses to capture the client challenge.
        /// </summary>
        private readonly Queue<Func<byte[], byte[]>> _answers;
        private bool _open;
        public readonly List<byte[]> Sent = new List<byte[]>();

        public ScriptedTransport(params Func<byte[], byte[]>[] answers)
        {
            _answers = new Queue<Func<byte[], byte[]>>(answers);
        }

        public static Func<byte[], byte[]> Reply(string hex) => _ => Hex.Bytes(hex);

        public void Connect(COSEM_CLIENT client) => _open = true;
        public void Disconnect(bool withTransactionDisconnect) => _open = false;
        public bool IsPortOpen() => _open;
        public TransportMode Mode => TransportMode.HDLC;
        public ICommunicationPort Port => null;
        public List<IFrame> GetFrames() => new List<IFrame>();

        /// <summary>
        /// Each call records the request and consumes one answer; a call beyond the script makes
        /// Queue.Dequeue throw InvalidOperationException.
        /// </summary>
        public ByteBuffer DoTransaction(ByteBuffer dataToSend)
        {
            var sent = dataToSend.ToArray();
            Sent.Add(sent);
            return new ByteBuffer(_answers.Dequeue()(sent));
        }
    }

    /// <summary>Port whose far end answers each written frame with the next scripted bytes.</summary>
    internal sealed class ScriptedPort : ICommunicationPort
    {
        private readonly Queue<byte[]> _answers;
        private readonly Queue<byte> _pending = new Queue<byte>();
        private bool _open;
        public readonly List<byte[]> Written = new List<byte[]>();

        public ScriptedPort(IEnumerable<byte[]> answers)
        {
            _answers = new Queue<byte[]>(answers);
        }

        public string Name => "scripted";
        public string GetCommunicationParameter(ParameterId parameterId) => "";
        public void SetCommunicationParameter(ParameterId parameterId, string parameterValue) { }
        public void Open() => _open = true;
        public void Close() => _open = false;
        public bool IsOpened() => _open;
        public void Write(byte[] buffer) => Write(buffer, false);

        public void Write(byte[] buffer, bool waitEstimatedTransmitTime)
        {
            Written.Add(buffer);
            // Every write, including a DISC or RR, consumes one scripted answer and makes its
            // bytes readable; a write past the script throws InvalidOperationException.
            foreach (var b in _answers.Dequeue()) _pending.Enqueue(b);
        }

        public byte[] Read() => Read(_pending.Count);

        /// <summary>
        /// Takes pending bytes up to the count. If fewer were pending it throws TimeoutException,
        /// and the bytes already taken are lost.
        /// </summary>
        public byte[] Read(int numberOfExpectedBytes)
        {
            var bytes = new List<byte>();
            while (bytes.Count < numberOfExpectedBytes && _pending.Count > 0) bytes.Add(_pending.Dequeue());
            if (bytes.Count < numberOfExpectedBytes) throw new TimeoutException();
            return bytes.ToArray();
        }

        public void ClearBuffers() => _pending.Clear();
        public int NumberOfAvailableBytes() => _pending.Count;
    }

    /// <summary>Protocol that lets a test reach the Ciphering object it keeps.</summary>
    internal sealed class ProtocolWithCiphering : CosemProtocol
    {
        /// <summary>
        /// With an empty script any transaction through this protocol throws, so it suits only
        /// tests that encrypt and decrypt directly.
        /// </summary>
        public ProtocolWithCiphering(CosemProtocolParameters parameters) : base(parameters, new ScriptedTransport()) { }
        public Ciphering CurrentCiphering => Ciphering;
    }
}
