// Stand-in for a DLMS/COSEM meter (device side): one application association. It answers AARQ
// with an AARE (no security, low-level password, HLS-GMAC with pass 3/4; in the plain or the
// ciphered context), GET normal and with list (with selective access), SET, ACTION and RLRQ,
// using the project's own APDU classes to read requests and to write most replies. In the
// ciphered context requests come as glo- APDUs under the client's system title and replies go
// back as glo- APDUs under the meter's own (or both as general-glo-ciphering), AES-128-GCM done
// here with BouncyCastle's GCM (the title may be 9 bytes, as a client derives it from an LDN).
// Pre-established clients talk ciphered with no AARQ.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI;
using DlmsAPI.DlmsAPDU;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Meter
{
    public sealed class CosemSession : IAccessContext
    {
        private enum Level { None, Public, LowLevel, HighLevelPending, HighLevel }

        private const byte PublicClient = 0x10;
        /// <summary>Clients whose association is pre-established (COSEM_CLIENT PRE_ESTABLISHED, PREPAID_1_PRE_ESTABLISHED).</summary>
        private static readonly byte[] PreEstablishedClients = { 0x66, 0x29 };
        private const ushort ServerMaxReceivePduSize = 0x0400;
        /// <summary>
        /// No block-transfer bit is granted, so this stub never splits a reply into data blocks,
        /// whatever its size. A get-request-next gets an exception-response rather than the next
        /// block.
        /// </summary>
        private const CONFORMANCE_BLOCK ServerConformance = CONFORMANCE_BLOCK.Get | CONFORMANCE_BLOCK.Set
            | CONFORMANCE_BLOCK.Action | CONFORMANCE_BLOCK.SelectiveAccess | CONFORMANCE_BLOCK.MultipleReferences;

        private readonly MeterModel _model;
        private readonly Action<string> _log;
        private Level _level;
        /// <summary>The association is in the ciphered context: services come and go as glo- APDUs.</summary>
        private bool _ciphered;
        private byte[] _clientTitle;
        private byte[] _clientChallenge;
        private byte[] _serverChallenge;

        public CosemSession(MeterModel model, Action<string> log)
        {
            _model = model;
            _log = log;
        }

        public bool Authenticated => _level == Level.LowLevel || _level == Level.HighLevel;

        public byte AssociationStatus => _level == Level.None ? (byte)0 : _level == Level.HighLevelPending ? (byte)1 : (byte)2;

        /// <summary>The link is gone: the association ends with it.</summary>
        public void Drop()
        {
            _level = Level.None;
        }

        /// <summary>Answers one request APDU; null when the meter stays silent.</summary>
        public byte[] Handle(byte[] apdu, byte clientAddress)
        {
            if (apdu.Length == 0) return null;
            try
            {
                switch ((PDU)apdu[0])
                {
                    case PDU.aarq: return Associate(apdu, clientAddress);
                    case PDU.rlrq:
                        new ReleaseRequest().Parse(new ByteBuffer(apdu));
                        _level = Level.None;
                        _log("RLRQ -> RLRE");
                        return new ReleaseResponse { Reason = ReleaseResponseReason.Normal }.ConvertToByteRepresentation();
                    case PDU.getRequest:
                    case PDU.setRequest:
                    case PDU.actionRequest:
                    case PDU.glo_getRequest:
                    case PDU.glo_setRequest:
                    case PDU.glo_actionRequest:
                    case PDU.general_glo_ciphering:
                        if (_level == Level.None && PreEstablishedClients.Contains(clientAddress))
                        {
                            // No AARQ: the association is there from the start, ciphered under the
                            // meter's own system title, which such a client takes as its own too.
                            _level = Level.HighLevel;
                            _ciphered = true;
                            _clientTitle = _model.Options.SystemTitle;
                        }
                        if (_level == Level.None || _ciphered != (apdu[0] >= (byte)PDU.glo_getRequest))
                        {
                            _log(((PDU)apdu[0]) + (_level == Level.None ? " without association" : " out of the association's context") + " -> exception-response");
                            return Exception(ExceptionStateError.ServiceNotAllowed, ExceptionServiceError.OperationNotPossible);
                        }
                        lock (_model.Sync)
                        {
                            return _ciphered ? ServeCiphered(apdu) : Serve(apdu);
                        }
                    default:
                        _log("APDU 0x" + apdu[0].ToString("X2") + " not served -> exception-response");
                        return Exception(ExceptionStateError.ServiceUnknown, ExceptionServiceError.ServiceNotSupported);
                }
            }
            catch (Exception ex)
            {
                _log("APDU not understood (" + ex.Message + ") -> exception-response");
                return Exception(ExceptionStateError.ServiceNotAllowed, ExceptionServiceError.OtherReason);
            }
        }

        private static byte[] Exception(ExceptionStateError state, ExceptionServiceError service)
        {
            return new ExceptionResponse { StateError = state, ServiceError = service }.ConvertToByteRepresentation();
        }

        private byte[] Serve(byte[] apdu)
        {
            return apdu[0] == (byte)PDU.getRequest ? Get(apdu) : apdu[0] == (byte)PDU.setRequest ? Set(apdu) : Act(apdu);
        }

        /// <summary>
        /// A glo- or general-glo-ciphering request deciphered and served; the reply goes back
        /// ciphered the same way, an exception-response plain.
        /// </summary>
        private byte[] ServeCiphered(byte[] apdu)
        {
            bool general = apdu[0] == (byte)PDU.general_glo_ciphering;
            byte[] content;
            if (general)
            {
                // The client's system title is the association's; the envelope may leave it empty.
                var envelope = new GeneralGloCiphering();
                envelope.Parse(new ByteBuffer(apdu));
                content = envelope.CipheredService;
            }
            else
            {
                int pos = 1;
                int length = Axdr.ReadLength(apdu, ref pos);
                content = apdu.Skip(pos).Take(length).ToArray();
            }
            byte[] plain = Decipher(content, out ExceptionServiceError error);
            if (plain == null || plain.Length == 0 || (general ? plain[0] < (byte)PDU.getRequest || plain[0] > (byte)PDU.actionRequest || plain[0] == (byte)PDU.eventNotificationRequest : plain[0] != apdu[0] - 8))
            {
                _log((PDU)apdu[0] + " not deciphered -> exception-response " + error);
                return Exception(ExceptionStateError.ServiceNotAllowed, error);
            }
            _log((PDU)apdu[0] + " deciphered");
            byte[] reply = Serve(plain);
            return reply[0] == (byte)PDU.exceptionResponse ? reply : Encipher(reply, general ? apdu[0] : (byte)(reply[0] + 8));
        }

        #region Association

        private byte[] Associate(byte[] apdu, byte clientAddress)
        {
            var aarq = new AssociationRequest();
            aarq.Parse(new ByteBuffer(apdu));
            _level = Level.None;
            byte context = (byte)(aarq.ApplicationContextName ?? 0);
            InitiateRequest initiate = aarq.InitiateRequest;
            _ciphered = aarq.ApplicationContextName == COSEM_CONTEXT.LN_CIPHERING;

            if (aarq.ApplicationContextName != COSEM_CONTEXT.LN && !_ciphered)
            {
                return Refuse(context, 2, "application context not supported");
            }
            if (_ciphered)
            {
                // The initiate-request comes ciphered under the calling AP title (the client's system title).
                byte[] glo = GloInitiateRequest(apdu);
                if (aarq.CallingAPTitle == null || aarq.CallingAPTitle.Length != 8 || glo == null)
                {
                    return Refuse(context, 1, "ciphered context without calling title or glo-initiate-request");
                }
                _clientTitle = aarq.CallingAPTitle;
                byte[] plain;
                lock (_model.Sync)
                {
                    plain = Decipher(glo, out ExceptionServiceError error);
                }
                if (plain == null)
                {
                    // confirmed-service-error: initiate-error, other.
                    _log("AARQ glo-initiate-request not deciphered -> AARE refused");
                    return Aare(context, 1, 1, null, new byte[] { 0x0E, 0x01, 0x06, 0x00 });
                }
                initiate = new InitiateRequest();
                initiate.Parse(new ByteBuffer(plain));
            }
            if (initiate == null || initiate.ProposedDlmsVersionNumber < 6)
            {
                // confirmed-service-error: initiate-error, dlms-version-too-low.
                _log("AARQ without a usable initiate-request -> AARE refused");
                return Aare(context, 1, 1, null, new byte[] { 0x0E, 0x01, 0x06, 0x01 });
            }

            byte diagnostic = 0;
            switch (aarq.MechanismName)
            {
                case null:
                    if (clientAddress != PublicClient) return Refuse(context, 12, "client " + clientAddress + " without authentication");
                    _level = Level.Public;
                    break;
                case PASSWORD_TYPE.LOW_LEVEL_SECURITY:
                    if (aarq.CallingAuthenticationValue == null || !aarq.CallingAuthenticationValue.SequenceEqual(_model.Association.Secret))
                    {
                        return Refuse(context, 13, "wrong password");
                    }
                    _level = Level.LowLevel;
                    break;
                case PASSWORD_TYPE.HIGH_LEVEL_SECURITY_GMAC:
                    if (aarq.CallingAPTitle == null || aarq.CallingAPTitle.Length != 8 || aarq.CallingAuthenticationValue == null
                        || aarq.CallingAuthenticationValue.Length < 8 || aarq.CallingAuthenticationValue.Length > 64)
                    {
                        return Refuse(context, 13, "HLS without calling title or challenge");
                    }
                    _clientTitle = aarq.CallingAPTitle;
                    _clientChallenge = aarq.CallingAuthenticationValue;
                    // StoC is always 16 random bytes here, one fixed length within the 8 to 64
                    // bytes that HLS allows for a challenge.
                    _serverChallenge = RandomNumberGenerator.GetBytes(16);
                    _level = Level.HighLevelPending;
                    diagnostic = 14;
                    break;
                default:
                    return Refuse(context, 11, "mechanism " + aarq.MechanismName + " not recognised");
            }

            CONFORMANCE_BLOCK conformance = (initiate.ProposedConformance ?? CONFORMANCE_BLOCK.None) & ServerConformance;
            uint c = (uint)conformance;
            // Only the conformance bits come from the request. The rest is fixed: no quality of
            // service, DLMS version 6, server max receive PDU size 0x0400 and VAA name 0x0007. The
            // client's proposed max receive PDU size is not read.
            byte[] initiateResponse = { 0x08, 0x00, 0x06, 0x5F, 0x1F, 0x04, 0x00, (byte)(c >> 16), (byte)(c >> 8), (byte)c,
                ServerMaxReceivePduSize >> 8, ServerMaxReceivePduSize & 0xFF, 0x00, 0x07 };
            _log("AARQ " + (aarq.MechanismName?.ToString() ?? "no security") + (_ciphered ? " ciphered" : "") + " client " + clientAddress + " -> AARE accepted" + (diagnostic == 14 ? ", authentication required" : ""));
            if (_ciphered)
            {
                lock (_model.Sync)
                {
                    initiateResponse = Encipher(initiateResponse, (byte)PDU.glo_initiateResponse);
                }
            }
            return Aare(context, 0, diagnostic, diagnostic == 14 ? _serverChallenge : null, initiateResponse);
        }

        private byte[] Refuse(byte context, byte diagnostic, string why)
        {
            _log("AARQ " + why + " -> AARE refused (diagnostic " + diagnostic + ")");
            return Aare(context, 1, diagnostic, null, null);
        }

        /// <summary>Writes the AARE; AssociationResponse of the project only reads it.</summary>
        private byte[] Aare(byte context, byte result, byte diagnostic, byte[] challenge, byte[] userInformation)
        {
            var body = new List<byte> { 0xA1, 0x09, 0x06, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x01, context };
            body.AddRange(new byte[] { 0xA2, 0x03, 0x02, 0x01, result });
            body.AddRange(new byte[] { 0xA3, 0x05, 0xA1, 0x03, 0x02, 0x01, diagnostic });
            if (challenge != null || _ciphered)
            {
                body.AddRange(new byte[] { 0xA4, (byte)(_model.Options.SystemTitle.Length + 2), 0x04, (byte)_model.Options.SystemTitle.Length });
                body.AddRange(_model.Options.SystemTitle);
            }
            if (challenge != null)
            {
                body.AddRange(new byte[] { 0x88, 0x02, 0x07, 0x80 });
                body.AddRange(new byte[] { 0x89, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x02, 0x05 });
                body.AddRange(new byte[] { 0xAA, (byte)(challenge.Length + 2), 0x80, (byte)challenge.Length });
                body.AddRange(challenge);
            }
            if (userInformation != null)
            {
                body.AddRange(new byte[] { 0xBE, (byte)(userInformation.Length + 2), 0x04, (byte)userInformation.Length });
                body.AddRange(userInformation);
            }
            var aare = new List<byte> { (byte)PDU.aare };
            Axdr.Length(aare, body.Count);
            aare.AddRange(body);
            return aare.ToArray();
        }

        /// <summary>HLS pass 3 checked, pass 4 returned; null when f(StoC) does not match.</summary>
        private byte[] ReplyToHlsAuthentication(byte[] parameters)
        {
            AxdrValue v = parameters == null ? null : Axdr.Read(parameters);
            if (_level != Level.HighLevelPending || v == null || v.Tag != Axdr.OctetString || v.Bytes.Length != 17) return null;
            byte securityControl = v.Bytes[0];
            byte[] counter = v.Bytes.Skip(1).Take(4).ToArray();
            byte[] expected = Gmac(_clientTitle.Concat(counter).ToArray(), securityControl, _serverChallenge);
            if (!CryptographicOperations.FixedTimeEquals(expected, v.Bytes.Skip(5).ToArray()))
            {
                // f(StoC) is wrong: the client does not hold the keys, the association ends.
                _level = Level.None;
                return null;
            }

            _level = Level.HighLevel;
            uint ic = ++_model.InvocationCounter;
            byte[] ourCounter = { (byte)(ic >> 24), (byte)(ic >> 16), (byte)(ic >> 8), (byte)ic };
            byte[] tag = Gmac(_model.Options.SystemTitle.Concat(ourCounter).ToArray(), 0x10, _clientChallenge);
            return Axdr.Octets(new[] { (byte)0x10 }.Concat(ourCounter).Concat(tag).ToArray());
        }

        /// <summary>The ciphered content of the AARQ's user information when it is a glo-initiate-request (BE 04 .. 21 ..), else null.</summary>
        private static byte[] GloInitiateRequest(byte[] aarq)
        {
            int pos = 1;
            int end = Axdr.ReadLength(aarq, ref pos);
            end += pos;
            while (pos < end)
            {
                byte tag = aarq[pos++];
                int length = Axdr.ReadLength(aarq, ref pos);
                int inner = pos + 1;
                if (tag == 0xBE && aarq[pos] == 0x04 && Axdr.ReadLength(aarq, ref inner) > 0 && aarq[inner] == (byte)PDU.glo_initiateRequest)
                {
                    inner++;
                    int n = Axdr.ReadLength(aarq, ref inner);
                    return aarq.Skip(inner).Take(n).ToArray();
                }
                pos += length;
            }
            return null;
        }

        /// <summary>
        /// Ciphered content from the client (SC 0x30 | IC | ciphertext | 12-byte tag) read under its
        /// system title; null when the counter is not above the last one taken from that title
        /// (invocation-counter-error) or the tag does not match (deciphering-error).
        /// </summary>
        private byte[] Decipher(byte[] content, out ExceptionServiceError error)
        {
            error = ExceptionServiceError.DecipheringError;
            // Only security control 0x30 (authenticated and encrypted, suite 0) is accepted.
            // Content sent authenticated-only (0x10) or encrypted-only (0x20), which DLMS also
            // defines, is refused here as a deciphering error.
            if (content.Length < 17 || content[0] != 0x30) return null;
            uint ic = (uint)(content[1] << 24 | content[2] << 16 | content[3] << 8 | content[4]);
            string client = Convert.ToHexString(_clientTitle);
            if (_model.InvocationCountersReceived.TryGetValue(client, out uint last) && ic <= last)
            {
                _log("invocation counter " + ic + " from " + client + " not above " + last + " -> refused");
                error = ExceptionServiceError.InvocationCounterError;
                return null;
            }
            byte[] plain = Gcm(false, _clientTitle.Concat(content.Skip(1).Take(4)).ToArray(), content.Skip(5).ToArray(),
                new byte[] { 0x30 }.Concat(_model.Options.AuthenticationKey).ToArray());
            if (plain == null)
            {
                _log("glo- content from " + client + " counter " + ic + " fails its tag -> refused");
                return null;
            }
            _model.InvocationCountersReceived[client] = ic;
            return plain;
        }

        /// <summary>A reply ciphered under the meter's system title and its next counter: tag | length | SC 0x30 | IC | ciphertext | 12-byte tag.</summary>
        private byte[] Encipher(byte[] plain, byte tag)
        {
            uint ic = ++_model.InvocationCounter;
            byte[] counter = { (byte)(ic >> 24), (byte)(ic >> 16), (byte)(ic >> 8), (byte)ic };
            byte[] ciphered = Gcm(true, _model.Options.SystemTitle.Concat(counter).ToArray(), plain, new byte[] { 0x30 }.Concat(_model.Options.AuthenticationKey).ToArray());
            var apdu = new List<byte> { tag };
            if (tag == (byte)PDU.general_glo_ciphering)
            {
                apdu.Add((byte)_model.Options.SystemTitle.Length);
                apdu.AddRange(_model.Options.SystemTitle);
            }
            Axdr.Length(apdu, 5 + ciphered.Length);
            apdu.Add(0x30);
            apdu.AddRange(counter);
            apdu.AddRange(ciphered);
            return apdu.ToArray();
        }

        /// <summary>AES-GCM over no plaintext: tag (12 bytes) of SC || AK || data under the unicast key.</summary>
        private byte[] Gmac(byte[] iv, byte securityControl, byte[] data)
        {
            byte[] aad = new[] { securityControl }.Concat(_model.Options.AuthenticationKey).Concat(data).ToArray();
            return Gcm(true, iv, Array.Empty<byte>(), aad);
        }

        /// <summary>
        /// AES-128-GCM under the unicast key with a 12-byte tag and an IV of any length (a title of
        /// 8 or 9 bytes and the counter): ciphertext || tag, or the plaintext of ciphertext || tag;
        /// null when the tag does not match.
        /// </summary>
        private byte[] Gcm(bool encrypt, byte[] iv, byte[] input, byte[] aad)
        {
            var gcm = new GcmBlockCipher(new AesEngine());
            gcm.Init(encrypt, new AeadParameters(new KeyParameter(_model.Options.UnicastKey), 96, iv, aad));
            byte[] output = new byte[gcm.GetOutputSize(input.Length)];
            try
            {
                gcm.DoFinal(output, gcm.ProcessBytes(input, 0, input.Length, output, 0));
            }
            catch (InvalidCipherTextException)
            {
                return null;
            }
            return output;
        }

        #endregion

        #region Services

        private byte[] Get(byte[] apdu)
        {
            var request = new GetRequest();
            request.Parse(new ByteBuffer(apdu));
            if (request.GetRequestNormal != null)
            {
                GetRequestNormal normal = request.GetRequestNormal;
                DataAccessResult result = Read(normal.AttributeDescriptor, normal.SelectiveAccessDescriptor, out byte[] data);
                return new GetResponseNormal
                {
                    InvokeIdAndPriority = normal.InvokeIdAndPriority,
                    Result = new GetDataResult { DataAccessResult = result, Data = data }
                }.ConvertToByteRepresentation();
            }
            if (request.GetRequestWithList != null)
            {
                // get-response-with-list: invoke id, count, then per attribute 00 data or 01 result.
                var reply = new List<byte> { (byte)PDU.getResponse, 0x03, request.GetRequestWithList.InvokeIdAndPriority };
                Axdr.Length(reply, request.GetRequestWithList.AttributeDescriptorList.Count);
                foreach (AttributeDescriptorWithSelection item in request.GetRequestWithList.AttributeDescriptorList)
                {
                    DataAccessResult result = Read(item.AttributeDescriptor, item.AccessSelection, out byte[] data);
                    if (result == DataAccessResult.Success)
                    {
                        reply.Add(0x00);
                        reply.AddRange(data);
                    }
                    else
                    {
                        reply.Add(0x01);
                        reply.Add((byte)result);
                    }
                }
                return reply.ToArray();
            }
            return Exception(ExceptionStateError.ServiceNotAllowed, ExceptionServiceError.ServiceNotSupported);
        }

        private DataAccessResult Read(AttributeDescriptor descriptor, SelectiveAccessDescriptor selective, out byte[] data)
        {
            data = null;
            MeterObject target = _model.Find(descriptor.InstanceId);
            DataAccessResult result;
            if (_level == Level.HighLevelPending) result = DataAccessResult.ReadWriteDenied;
            else if (target == null) result = DataAccessResult.ObjectUndefined;
            else if (target.ClassId != descriptor.ClassId) result = DataAccessResult.ObjectClassInconsistent;
            else
            {
                AccessSelection selection = null;
                if (selective != null)
                {
                    try
                    {
                        selection = new AccessSelection { Selector = selective.AccessSelector, Parameters = Axdr.Read(selective.AccessParameters) };
                    }
                    catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
                    {
                        selection = null;
                        data = null;
                        _log("GET " + target.Name + " with unreadable access parameters -> type-unmatched");
                        return DataAccessResult.TypeUnmatched;
                    }
                }
                result = target.Get(descriptor.AttributeId, selection, this, out data);
            }
            _log("GET " + Describe(descriptor.ClassId, descriptor.InstanceId, descriptor.AttributeId) + (selective != null ? " selector " + selective.AccessSelector : "") + " -> " + result);
            if (result != DataAccessResult.Success) data = null;
            return result;
        }

        private byte[] Set(byte[] apdu)
        {
            var request = new SetRequest();
            request.Parse(new ByteBuffer(apdu));
            // Only set-request-normal is served. The set-request-with-list and block-transfer
            // forms that DLMS also defines have no path in this stub.
            SetRequestNormal normal = request.SetRequestNormal;
            AttributeDescriptor d = normal.AttributeDescriptor;
            MeterObject target = _model.Find(d.InstanceId);
            DataAccessResult result;
            if (target == null) result = DataAccessResult.ObjectUndefined;
            else if (target.ClassId != d.ClassId) result = DataAccessResult.ObjectClassInconsistent;
            else if (!Authenticated) result = DataAccessResult.ReadWriteDenied;
            else
            {
                try
                {
                    result = target.Set(d.AttributeId, normal.Value, this);
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
                {
                    result = DataAccessResult.TypeUnmatched;
                }
            }
            _log("SET " + Describe(d.ClassId, d.InstanceId, d.AttributeId) + " -> " + result);
            return new SetResponseNormal { InvokeIdAndPriority = normal.InvokeIdAndPriority, DataAccessResult = result }.ConvertToByteRepresentation();
        }

        private byte[] Act(byte[] apdu)
        {
            var request = new ActionRequest();
            request.Parse(new ByteBuffer(apdu));
            // Only action-request-normal is served. The action-request-with-list and block forms
            // that DLMS defines have no path in this stub.
            ActionRequestNormal normal = request.ActionRequestNormal;
            MethodDescriptor d = normal.MethodDescriptor;
            MeterObject target = _model.Find(d.InstanceId);
            ActionResult result;
            byte[] returned = null;
            if (target == null) result = ActionResult.ObjectUndefined;
            else if (target.ClassId != d.ClassId) result = ActionResult.ObjectClassInconsistent;
            else if (target == _model.Association && d.MethodId == 1)
            {
                returned = ReplyToHlsAuthentication(normal.MethodInvocationParameters);
                result = returned == null ? ActionResult.ReadWriteDenied : ActionResult.Success;
            }
            else if (!Authenticated) result = ActionResult.ReadWriteDenied;
            else
            {
                try
                {
                    result = target.Invoke(d.MethodId, normal.MethodInvocationParameters, this, out returned);
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
                {
                    result = ActionResult.TypeUnmatched;
                }
            }
            _log("ACTION " + Describe(d.ClassId, d.InstanceId, d.MethodId) + " -> " + result);
            return new ActionResponseNormal
            {
                InvokeIdAndPriority = normal.InvokeIdAndPriority,
                Result = result,
                ReturnParameters = returned == null ? null : new GetDataResult { Data = returned }
            }.ConvertToByteRepresentation();
        }

        private static string Describe(ushort classId, byte[] obis, byte id)
        {
            return "IC" + classId + " " + string.Join(".", obis ?? new byte[0]) + " #" + id;
        }

        #endregion
    }
}
