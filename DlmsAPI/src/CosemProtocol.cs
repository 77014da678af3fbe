/*
 * Runs a DLMS/COSEM client session over an ITransportProtocol. It holds the security settings and
 * a Ciphering object, opens an association with an AARQ (plus a follow-up action call when the
 * server asks for authentication), and then issues get, set and action requests. Each public
 * request builds typed APDUs, DoTransaction serialises them, and DoTransactionInner encrypts,
 * sends, decrypts and parses every frame, looping on next-block requests until a reply ends the
 * exchange. Connect must run before requests, because the AARE fills ServerMaxReceivePduSize and
 * Conformance, which size the outgoing APDUs. Block-transfer progress goes to an optional
 * reporter, using state kept across the blocks of one transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ElneLio;
using ElneLio.Communication.Logging;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.DlmsAPDU;
using DlmsAPI.Exceptions;
using DlmsAPI.Frames;
using DlmsAPI.Properties;
using DlmsAPI.Structures;
using DlmsAPI.TransportProtocol;

namespace DlmsAPI
{
    /// <summary>
    /// State lives in instance fields that each transaction reads and changes, including the
    /// Ciphering object and the progress buffers carried between blocks, so one instance stands for
    /// one session.
    /// </summary>
    public class CosemProtocol
    {
        public bool IsFrameworkMode;
        /// <summary>
        /// Upper bound on send/receive rounds for one queued frame; each round sends either that
        /// frame or a request for its next block, so this also caps how many blocks one request can
        /// fetch.
        /// </summary>
        private const int MaxRetry = 20000;
        /// <summary>
        /// Written into every request built here, and compared with the first sent byte when
        /// DoTransactionInner chooses how to count progress.
        /// </summary>
        private const byte InvokeIdAndPriority = 193;
        protected ITransportProtocol _transportProtocol;
        /// <summary>
        /// Advertised to the server in the AARQ; the default 65535 is the ushort maximum.
        /// </summary>
        public ushort ClientMaxReceivePduSize { get; set; } = 65535;
        /// <summary>
        /// Zero on a fresh instance until DoTransactionAARQ parses an initiate response that
        /// carries a size.
        /// </summary>
        protected int ServerMaxReceivePduSize { get; private set; }

        /// <summary>
        /// Room left for an outgoing APDU after reserving 42 bytes when ciphering is active and 21
        /// otherwise; e.g. a server size of 1024 gives 982 ciphered or 1003 plain. Used to split
        /// set and action requests and to warn about oversized get-lists.
        /// </summary>
        protected int NegoMaxApduSizeSendCorrected => ServerMaxReceivePduSize - (Ciphering != null ? 42 : 21);

        // personal data
        public string UserName { get; set; }
        public COSEM_CLIENT Client { get; set; }
        /// <summary>
        /// Selects the application context in the AARQ and decides in Connect whether a Ciphering
        /// object is kept or dropped.
        /// </summary>
        public COSEM_CONTEXT Context { get; set; }
        // security data
        public PASSWORD_TYPE PasswordType { get; set; }
        public byte[] Password { get; set; }
        /// <summary>
        /// The key properties mirror what was last handed to Ciphering; DoTransactionAARQ reads
        /// them again to seed its separate authentication helper.
        /// </summary>
        public byte[] AuthenticationKey { get; protected set; }
        public byte[] UnicastKey { get; protected set; }
        public byte[] BroadcastKey { get; set; }
        /// <summary>
        /// Leaves every setting at its default and no transport assigned, for derived classes that
        /// fill the fields themselves.
        /// </summary>
        protected CosemProtocol()
        {

        }

        /// <summary>
        /// Set from the negotiated conformance of an initiate response, either in
        /// DoTransactionInner for a plain AARE or in DoTransactionAARQ after deciphering;
        /// SupportMultiplReferences tests it.
        /// </summary>
        public CONFORMANCE_BLOCK Conformance { get; protected set; }
        /// <summary>
        /// Null means frames are sent and received without ciphering; DoTransactionInner checks it
        /// on every send and every reply.
        /// </summary>
        protected Ciphering Ciphering;

        /// <summary>
        /// Exposes the transport given at construction; clones made here share the same transport
        /// object.
        /// </summary>
        public ITransportProtocol TransportProtocol => _transportProtocol;

        /// <summary>
        /// Kept from the last AARQ so DoTransactionRLRQ can build a release request that matches
        /// it.
        /// </summary>
        private InitiateRequest _currentInitiateRequest;

        /// <summary>
        /// _progressBuffer holds bytes of a partly received item left over from the previous data
        /// block, and _transferProgress counts items; both live only across the blocks of one
        /// transfer.
        /// </summary>
        private ByteBuffer _progressBuffer;
        private TransferProgress _transferProgress;

        public CosemObisCode InvocationCounterObis { get; set; }

        /// <summary>
        /// Optional; when null, DoTransactionInner skips all progress bookkeeping, including
        /// GetReporterInfo.
        /// </summary>
        public ITransferProgressReporter ProgressReporter { get; set; }

        /// <summary>
        /// When set, Encrypt wraps ciphered requests in a GeneralGloCiphering APDU instead of using
        /// the service-specific glo- request tag.
        /// </summary>
        public bool OnlyGeneralGloCipheringMode { get; set; }

        /// <summary>
        /// Stores settings only; no keys are applied, so Ciphering stays null until Connect, a key
        /// setter or SetConnectionParameters creates it.
        /// </summary>
        public CosemProtocol(string userName, COSEM_CLIENT client, PASSWORD_TYPE passwordType, byte[] password, COSEM_CONTEXT context, ITransportProtocol transportProtocol, ushort clientMaxReceivePduSize = 65535)
        {
            UserName = userName;
            Client = client;
            PasswordType = passwordType;
            Password = password;
            Context = context;
            ClientMaxReceivePduSize = clientMaxReceivePduSize;
            _transportProtocol = transportProtocol;
        }

        /// <summary>
        /// Unlike the other constructor, this one copies InvocationCounterObis and leaves
        /// ClientMaxReceivePduSize at its 65535 default.
        /// </summary>
        public CosemProtocol(CosemProtocolParameters parameters, ITransportProtocol transportProtocol)
        {
            UserName = parameters.UserName;
            Client = parameters.Client;
            PasswordType = parameters.PasswordType;
            Password = parameters.Password;
            Context = parameters.ContexType;
            InvocationCounterObis = parameters.InvocationCounterObis;
            _transportProtocol = transportProtocol;
            byte[] auth = parameters.AuthenticationKey;
            byte[] unicast = parameters.UnicastKey;

            // Only a ciphered context or GMAC high-level security creates a Ciphering here; for
            // any other combination it stays null and the key properties stay unset.
            if (Context == COSEM_CONTEXT.LN_CIPHERING || PasswordType == PASSWORD_TYPE.HIGH_LEVEL_SECURITY_GMAC)
            {
                SetCipheringKeys(unicast, auth);
            }
        }

        /// <summary>
        /// Used in the connect log line; it shows only client and context, not keys or password.
        /// </summary>
        public override string ToString()
        {
            return "CosemProtocol[" + "client=" + Client + ";" + "context=" + Context + "]";
        }
        /// <summary>
        /// Builds a new session on the same transport with the same settings; the Ciphering is
        /// copied through its own Clone, while the key properties themselves are left unset in the
        /// copy.
        /// </summary>
        public CosemProtocol Clone()
        {
            CosemProtocol cloned = new CosemProtocol(UserName, Client, PasswordType, Password, Context, TransportProtocol, this.ClientMaxReceivePduSize);
            if (this.Ciphering != null)
            {
                cloned.Ciphering = Ciphering.Clone();
            }
            cloned.InvocationCounterObis = InvocationCounterObis;
            cloned.ProgressReporter = ProgressReporter;
            return cloned;
        }

        /// <summary>
        /// Returns a fresh public-client session on the same transport, with no password, plain LN
        /// context and no Ciphering.
        /// </summary>
        public CosemProtocol CloneAsPublicClient()
        {
            return new CosemProtocol("", COSEM_CLIENT.PUBLIC, PASSWORD_TYPE.NONE, null, COSEM_CONTEXT.LN, TransportProtocol, ClientMaxReceivePduSize);
        }

        /// <summary>
        /// Opens the transport first; a pre-established client then stops, since no AARQ is
        /// exchanged for it. For other clients a plain context discards any Ciphering so frames go
        /// out unciphered, a ciphered context keeps or creates one, and then the AARQ is sent.
        /// </summary>
        public void Connect(bool sendRlrqFirst)
        {
            Connect();

            if (IsPreEstablishedAssociation())
            {
                Log("COSEM.SEND", "Connecting... " + this, false);
                return;
            }

            if (Context != COSEM_CONTEXT.LN_CIPHERING)
            {
                Ciphering = null;
                // The optional release goes out before the AARQ and unciphered, because Ciphering
                // was cleared just above.
                if (sendRlrqFirst)
                {
                    DoTransactionRLRQ();
                }
            }
            else
            {
                if (Ciphering == null)
                {
                    Ciphering = new Ciphering();
                }
            }

            Log("COSEM.SEND", "Connecting... " + this, false);

            DoTransactionAARQ();

            Log("COSEM.RECEIVED", "Connected", false);

        }

        /// <summary>
        /// These two client kinds skip the AARQ on connect and force a DISC on disconnect.
        /// </summary>
        private bool IsPreEstablishedAssociation()
        {
            return Client == COSEM_CLIENT.PRE_ESTABLISHED || Client == COSEM_CLIENT.PREPAID_1_PRE_ESTABLISHED;
        }

        /// <summary>
        /// Only opens the transport for this client; derived classes may override it, and
        /// Connect(bool) calls it before any association step.
        /// </summary>
        public virtual void Connect()
        {
            _transportProtocol.Connect(Client);
        }
       
        /// <summary>
        /// Reverts to a plain LN session with null keys; the Ciphering object is kept or created by
        /// SetCipheringKeys, not removed, and Connect drops it later for the LN context.
        /// </summary>
        public void ResetSecurityParameters()
        {
            SetConnectionParameters(null, PASSWORD_TYPE.NONE, null, COSEM_CONTEXT.LN, null, null);
        }

        /// <summary>
        /// Applies the user name, the security basics and all three keys, so an omitted broadcast
        /// key becomes null; for a pre-established client with a meter identifier it also derives
        /// the meter and system titles.
        /// </summary>
        public void SetConnectionParameters(string userId, PASSWORD_TYPE passwordType, byte[] password, COSEM_CONTEXT context, byte[] unicast, byte[] authentication, string meterLdn = null, byte[] broadcast = null)
        {
            UserName = userId;
            SetSecurityBasics(passwordType,  password, context);
            SetCipheringKeys(unicast, authentication, broadcast);

            // SetCipheringKeys has just run, so Ciphering is non-null inside this block.
            if (IsPreEstablishedAssociation() && meterLdn != null)
            {
                // An identifier of nine characters or fewer leaves the title empty.
                string systemTitle = "";
                // meters common title (001 metrologic sn)
                if (meterLdn.Length > 9)
                {
                    // For a 13-character identifier such as ABCDEFGHIJKLM the last nine,
                    // EFGHIJKLM, are kept as they are.
                    systemTitle = meterLdn.Substring(meterLdn.Length - 9);
                    // meters special ldn formats
                    if (!(meterLdn.Length == 13 || meterLdn.ToUpperInvariant().Contains("OTUS")))
                    {
                        // For other lengths without OTUS (checked case-insensitively), the seventh
                        // character is joined to the last eight: a 16-character ABCDEFGHIJKLMNOP
                        // gives G plus IJKLMNOP, i.e. GIJKLMNOP.
                        systemTitle = meterLdn.Substring(6, 1) + meterLdn.Substring(meterLdn.Length - 8);
                    }
                }
                Ciphering.SetMeterName(systemTitle);
                // The system title is the same bytes as the meter name, read back from Ciphering
                // after it was set.
                SetSystemTitle(Ciphering.GetMeterName().ToByteArray());
            }
        }

        /// <summary>
        /// Same as SetConnectionParameters without user name or titles; the broadcast key is reset
        /// to null through the default argument.
        /// </summary>
        public void SetSecurity(PASSWORD_TYPE passwordType, byte[] password, COSEM_CONTEXT context, byte[] unicast, byte[] authentication)
        {
            SetSecurityBasics(passwordType,  password, context);
            SetCipheringKeys(unicast, authentication);
        }

        public void SetSecurityBasics(PASSWORD_TYPE passwordType,  byte[] password, COSEM_CONTEXT context)
        {
            PasswordType = passwordType;
            Password = password;
            Context = context;
        }

        /// <summary>
        /// Only replaces the stored password; it takes effect at the next AARQ.
        /// </summary>
        public void SetPassword(byte[] password)
        {
            Password = password;
        }

        /// <summary>
        /// Creates Ciphering on demand, so calling this on a plain session turns ciphering on for
        /// later transactions until Connect clears it for a non-ciphered context.
        /// </summary>
        public void SetAuthenticationKey(byte[] authentication)
        {
            AuthenticationKey = authentication;
            if (Ciphering == null)
            {
                Ciphering = new Ciphering();
            }
            Ciphering.SetAuthenticationKey(authentication);
        }

        /// <summary>
        /// Same on-demand creation as SetAuthenticationKey; the other keys in Ciphering are left as
        /// they were.
        /// </summary>
        public void SetUnicastKey(byte[] unicast)
        {
            UnicastKey = unicast;
            if (Ciphering == null)
            {
                Ciphering = new Ciphering();
            }
            Ciphering.SetUnicastKey(unicast);
        }

        /// <summary>
        /// Replaces all three keys at once, passing nulls through as they are, and keeps the key
        /// properties and the Ciphering object in step.
        /// </summary>
        public void SetCipheringKeys(byte[] unicast, byte[] authentication, byte[] broadcast = null)
        {
            UnicastKey = unicast;
            AuthenticationKey = authentication;
            BroadcastKey = broadcast;
            if (Ciphering == null)
            {
                Ciphering = new Ciphering();
            }
            Ciphering.SetBroadcastKey(broadcast);
            Ciphering.SetUnicastKey(unicast);
            Ciphering.SetAuthenticationKey(authentication);
        }

        /// <summary>
        /// Returns an empty list when both keys are null; otherwise exactly two entries, unicast
        /// first, either of which may still be null.
        /// </summary>
        public List<byte[]> GetCipheringKeys()
        {
            byte[] unicastKey = UnicastKey;
            byte[] authenticationKey = AuthenticationKey;
            if (unicastKey == null && authenticationKey == null)
            {
                return new List<byte[]>();
            }
            return new List<byte[]>() {unicastKey, authenticationKey };
        }

        /// <summary>
        /// Needs an existing Ciphering; unlike the key setters it does not create one.
        /// </summary>
        public void SetMeterTitle(byte[] meterTitle)
        {
            Ciphering.SetMeterName(new ByteBuffer(meterTitle));
        }

        /// <summary>
        /// Also needs an existing Ciphering, created earlier by a key setter or a ciphered connect.
        /// </summary>
        public void SetSystemTitle(byte[] systemTitle)
        {
            Ciphering.SetSystemTitle(systemTitle);
        }

        /// <summary>
        /// One flag drives both the release choice and the DISC choice.
        /// </summary>
        public void Disconnect(bool withTransactionDisconnect)
        {
            Disconnect(withTransactionDisconnect, withTransactionDisconnect);
        }

        /// <summary>
        /// Does nothing when the port is already closed. A pre-established client always asks the
        /// transport for a DISC, and the transport is only called when closePort is set; any
        /// failure is logged and rethrown.
        /// </summary>
        public void Disconnect(bool withRLRQDisconnect, bool withDISCDisconnect, bool closePort = true)
        {
            try
            {
                if (!TransportProtocol.IsPortOpen())
                {
                    return;
                }

                if (IsPreEstablishedAssociation())
                {
                    withDISCDisconnect = true;
                }

                Log("COSEM.SEND", "Disconnecting...", false);

                if (closePort)
                {
                    _transportProtocol.Disconnect(withDISCDisconnect);
                }

            }
            catch (Exception ex)
            {
                string message = ex.GetCompleteExceptionMessage();
                Log("COSEM.RECEIVED", "Disconnect throws " + message, false);
                throw;
            }
        }
        /// <summary>
        /// Sends the AARQ and checks the AARE in order: exception response, confirmed service
        /// error, non-zero association result. It then takes the negotiated values and, when the
        /// server asks for authentication, runs the extra action exchange in which both sides prove
        /// they hold the keys. Every failure is logged unless it comes from the transport, then
        /// rethrown.
        /// </summary>
        private void DoTransactionAARQ()
        {
            try
            {
                AssociationRequest aarq = new AssociationRequest();
                aarq.ApplicationContextName = Context;
                // The initiate request is kept so a later release can match it.
                _currentInitiateRequest = aarq.BuildFrame(Context, PasswordType, Password, Ciphering, UserName, ClientMaxReceivePduSize);
                List<IDlmsApdu> resp = DoTransaction(new List<IDlmsApdu> { aarq });
                if (resp == null || resp.Count == 0)
                {
                    throw new Exception("No AARE apdu!");
                }

                // Only the first reply is examined.
                IDlmsApdu apdu = resp[0];
                if (apdu is ExceptionResponse)
                {
                    ExceptionResponse er = (ExceptionResponse)apdu;
                    ExceptionStateError state = er.StateError;
                    ExceptionServiceError service = er.ServiceError;

                    Log("COSEM.RECEIVED", "DoTransactionAARQ throws " + service.ToString() + ": " + state.ToString(), false);
                    throw new Exception(service.ToString() + ": " + state.ToString());
                }

                AssociationResponse aare = (AssociationResponse)apdu;
                if (aare.ConfirmedServiceError != null)
                {
                    throw new ConfirmedServiceErrorException(aare.ConfirmedServiceError.ErrorDetailsAsString(), aare.ConfirmedServiceError.Service);
                }

                // The diagnostic value both picks the description text and becomes the exception's
                // numeric code.
                if (aare.AssociationResult != 0)
                {
                    string strAssociationError = CosemProtocolAssociationException.GetAssociationExceptionDescription(aare.ResultSourceDiagnostic.ACSEServiceUser.Value);
                    throw new CosemProtocolAssociationException(Messages.msgAssociationError + " " + strAssociationError, (int)aare.ResultSourceDiagnostic.ACSEServiceUser.Value);
                }

                // The ciphered initiate response is read under the meter's system title (A4), which
                // the later glo- replies also use, and gives the negotiated conformance.
                if (aare._gloInitiateResponse != null && Ciphering != null)
                {
                    if (aare.RespondingAPTitle != null)
                    {
                        // Set before setRecv so the initiate response below is deciphered under
                        // this title.
                        Ciphering.SetMeterName(new ByteBuffer(aare.RespondingAPTitle));
                    }
                    FrameCosem initiate = new FrameCosem();
                    initiate.setRecv(new ByteBuffer(aare._gloInitiateResponse), Ciphering);
                    aare.InitiateResponse = new InitiateResponse();
                    aare.InitiateResponse.Parse(initiate.GetReceivedBytes());
                    Conformance = aare.InitiateResponse.NegotiatedConformance.Value;
                }

                // Only overwritten when the server supplied a size; otherwise the previous value,
                // 0 on a fresh instance, remains.
                if (aare.InitiateResponse != null && aare.InitiateResponse.ServerMaxReceivePduSize != null)
                {
                    ServerMaxReceivePduSize = aare.InitiateResponse.ServerMaxReceivePduSize.Value;
                }

                // Authentication uses a separate OnlyAuthenticatedCiphering seeded from the stored
                // key properties, not the session Ciphering.
                if (aare.ResultSourceDiagnostic.ACSEServiceUser == CosemProtocolAssociationException.ACSE_SERVICE_USER.AUTHENTICATION_REQUIRED)
                {
                    OnlyAuthenticatedCiphering oac = new OnlyAuthenticatedCiphering();
                    if (UnicastKey != null)
                    {
                        oac.SetUnicastKey(UnicastKey);
                    }
                    if (BroadcastKey != null)
                    {
                        oac.SetBroadcastKey(BroadcastKey);
                    }
                    oac.SetAuthenticationKey(AuthenticationKey);
                    ByteBuffer stoCReceived = new ByteBuffer(aare.RespondingAuthenticationValue);
                    // The client's calling title from the AARQ is used when computing f(StoC),
                    // with the current send invocation counter (1 when no ciphering is set).
                    ByteBuffer callingTitle = new ByteBuffer(aarq.CallingAPTitle);
                    ByteBuffer stoC = oac.AuthenticateOnly(callingTitle, Ciphering != null ? Ciphering.InvocationCounterSend : 1u, stoCReceived);
                    // f(StoC) is sent as an encoded data value: the octet-string type tag, its
                    // length, then the bytes.
                    ByteBuffer stoCBuffer = new ByteBuffer();
                    stoCBuffer.Add((byte)CosemDataTypes.Types.OCTET_STRING);
                    stoCBuffer.AddLength8182(stoC.Count);
                    stoCBuffer.AddRange(stoC);
                    try
                    {
                        // The encoded value is the parameter of this action call, which itself
                        // runs through DoTransactionInner with the session's ciphering.
                        CosemMember member = CosemMember.Create("0-0:40.0.0.255", 15, 0, 1, CosemMemberType.METHOD);
                        RequestResult rr = DoTransactionActionRequest(member, stoCBuffer);
                        // A failed status throws before the reply is read, and the catch below
                        // turns that into an association error.
                        rr.CheckResponseStatus();
                        ByteBuffer response = rr.ResponseData;
                        byte auth = response.ParseUInt8();
                        if (auth == (byte)CosemDataTypes.Types.OCTET_STRING)
                        {
                            ByteBuffer ctosReceived = response.ParseData(true);

                            // The counter is read from a copy, so ctosReceived stays whole for the
                            // comparison: one leading byte is skipped and the next four bytes give
                            // the invocation counter.
                            ByteBuffer ctosHeader = ctosReceived.Clone();
                            ctosHeader.ParseUInt8();
                            uint invocationCounter = ctosHeader.ParseUInt32();

                            // The expected value uses the meter's responding title and that
                            // counter over the client's challenge from the AARQ; any byte
                            // difference fails the association.
                            ByteBuffer ctosCalculated = oac.AuthenticateOnly(new ByteBuffer(aare.RespondingAPTitle), invocationCounter, new ByteBuffer(aarq.CallingAuthenticationValue));
                            if (!ctosReceived.IsEqual(ctosCalculated))
                            {
                                throw new Exception("Invalid CtoS");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every failure of this exchange, including a mismatch, is reported as one
                        // association error with code 0.
                        throw new CosemProtocolAssociationException(Messages.msgAssociationError + " " + ex.Message, 0);
                    }
                }
            }
            catch (Exception e)
            {
                // Transport exceptions are rethrown without being logged here.
                if (!(e is TransportProtocolException))
                {
                    string message = e.GetCompleteExceptionMessage();
                    Log("COSEM.RECEIVED", "DoTransactionAARQ throws " + message, false);
                }
                throw;
            }
        }

        /// <summary>
        /// Sends a release built from the stored initiate request. When ciphering is active and the
        /// reply carries user information, one leading byte is skipped and the next four bytes are
        /// handed to Ciphering as the received invocation counter.
        /// </summary>
        private void DoTransactionRLRQ()
        {
            ReleaseRequest rlrq = new ReleaseRequest();

            rlrq.BuildFrame(Context, Ciphering, _currentInitiateRequest);
            List<IDlmsApdu> resp = DoTransaction(new List<IDlmsApdu> { rlrq });
            if (resp == null || resp.Count == 0)
            {
                throw new Exception("No RLRQ apdu!");
            }
            ReleaseResponse rlre = (ReleaseResponse)resp[0];
            if (rlre.UserInformation != null && Ciphering != null)
            {
                ByteBuffer initiate = new ByteBuffer(rlre.UserInformation);
                initiate.ParseUInt8();
                uint icReceived = initiate.ParseUInt32();
                Ciphering.SetConsecutiveInvocationCounterReceived(icReceived);
            }
        }

        /// <summary>
        /// Only get, set and action requests are ciphered; a null or empty buffer or any other PDU
        /// is returned unchanged. E.g. a buffer starting with the getRequest tag is encrypted and
        /// then prefixed by the glo_getRequest tag and the encrypted length.
        /// </summary>
        public ByteBuffer Encrypt(Ciphering ciphering, ByteBuffer send)
        {
            if (ciphering == null)
            {
                return send;
            }

            if (send == null || send.Count == 0)
            {
                return send;
            }

            PDU pDU = (PDU)send[0];
            PDU cipheringPdu;
            switch (pDU)
            {
              case PDU.getRequest:
                cipheringPdu = PDU.glo_getRequest;
                break;
            case PDU.setRequest:
                cipheringPdu = PDU.glo_setRequest;
                break;
            case PDU.actionRequest:
                cipheringPdu = PDU.glo_actionRequest;
                break;
            default:
                cipheringPdu = PDU.none;
                break;
            }
            if (cipheringPdu == PDU.none)
            {
                return send;
            }
            ByteBuffer encrypted = ciphering.Encrypt(send);
            ByteBuffer bb = new ByteBuffer();
            // General-glo mode ignores the per-service tag and wraps the ciphertext in a
            // GeneralGloCiphering APDU instead.
            if (OnlyGeneralGloCipheringMode)
            {
                GeneralGloCiphering ciph = new GeneralGloCiphering();
                ciph.CipheredService = encrypted.ToByteArray();
                return new ByteBuffer(ciph.ConvertToByteRepresentation());
            }
            else
            {
                // glo request
                bb.AddUInt8((byte)cipheringPdu);
                bb.AddLength8182(encrypted.Count);
                bb.AddRange(encrypted);
                return bb;
            }
        }

        /// <summary>
        /// Serialises the APDUs, runs them through DoTransactionInner, and parses each reply with
        /// the factory keyed on its first byte; replies reach here already deciphered. Any
        /// ConfirmedServiceError among the replies makes the whole call throw, even if other
        /// replies came back.
        /// </summary>
        private List<IDlmsApdu> DoTransaction(List<IDlmsApdu> apdusToSend)
        {
            List<IDlmsApdu> responsesApdus = new List<IDlmsApdu>();
            List<ByteBuffer> fromList = new List<ByteBuffer>();
            foreach (IDlmsApdu apdu in apdusToSend)
            {
                fromList.Add(new ByteBuffer(apdu.ConvertToByteRepresentation()));
            }

            List<ByteBuffer> replyBuffers = DoTransactionInner(fromList);
            foreach (ByteBuffer buffer in replyBuffers)
            {
                IDlmsApdu replyApdu = ApduFactory.Factory((PDU)buffer[0]);
                replyApdu.Parse(buffer);
                responsesApdus.Add(replyApdu);
            }

            foreach (IDlmsApdu apdu in responsesApdus)
            {
                if (apdu.GetType() == typeof(DlmsAPDU.ConfirmedServiceError))
                {
                    DlmsAPDU.ConfirmedServiceError er = (DlmsAPDU.ConfirmedServiceError)apdu;
                    throw new FrameCosemException(Messages.msgAccessError + " " + er.ErrorDetailsAsString());
                }
            }

            return responsesApdus;
        }

        /// <summary>
        /// Looks only at block replies of at least eight bytes: for a get response of type 2 a
        /// non-zero byte at offset 8 means failure, and for a set response of type 3 a non-zero
        /// byte at offset 3. A confirmed service error is always false; anything else, short
        /// buffers included, is true.
        /// </summary>
        private static bool CheckResponseStatus(ByteBuffer cosemBlock)
        {
            int pos = 0;
            switch ((PDU)cosemBlock[pos++])
            {
            case PDU.getResponse:
                if (cosemBlock.Count >= 8)
                {
                    byte GetResponseType = cosemBlock[pos++];
                    if (GetResponseType == 2)
                    {
                        byte invokeIdAndPriority = cosemBlock[pos++];
                        byte invocationControl = cosemBlock[pos++];
                        pos += 4;
                        if (cosemBlock[pos++] != 0)
                        {
                            return false;
                        }
                    }
                }
                break;
            case PDU.setResponse:
                if (cosemBlock.Count >= 8)
                {
                    byte SetResponseType = cosemBlock[pos++];
                    if (SetResponseType == 3)
                    {
                        byte result = cosemBlock[pos++];
                        if (cosemBlock[pos++] != 0)
                        {
                            return false;
                        }
                        pos += 4;
                    }
                }
                break;
            case PDU.confirmedServiceError:
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs frame type and raw bytes for whichever side is given; any exception goes to the
        /// console so logging does not interrupt a transaction.
        /// </summary>
        private static void DiagnoseFrameIntoLog(ByteBuffer sendData, ByteBuffer receivedData, Ciphering ciphering)
        {
            try
            {
                if (sendData != null)
                {
                    string details = "send_frame_type=" + GetFrameFullType(sendData);
                    if (ciphering != null)
                    {
                        // Logs the send counter minus one in hex, e.g. a counter of 42 appears as
                        // 0x29.
                        CommunicationLogManager.Log("COSEM.SEND", "ciph_frame_counter=0x" + (ciphering.InvocationCounterSend - 1).ToString("X"));
                    }

                    CommunicationLogManager.Log("COSEM.SEND", details);
                    CommunicationLogManager.Log("COSEM.SEND", "send_frame=" + sendData);
                }

                if (receivedData != null)
                {
                    string details2 = "received_frame_type=" + GetFrameFullType(receivedData);
                    CommunicationLogManager.Log("COSEM.RECEIVED", "received_frame=" + receivedData);
                    CommunicationLogManager.Log("COSEM.RECEIVED", details2);
                }
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Logs both directions held by a FrameCosem through the static overload.
        /// </summary>
        private void DiagnoseFrameIntoLog(FrameCosem frame, Ciphering ciphering)
        {
            ByteBuffer receivedData = frame.GetReceivedBytes();
            ByteBuffer sendData = frame.GetSendBytes();
            DiagnoseFrameIntoLog(sendData, receivedData, ciphering);
        }

        /// <summary>
        /// Names a frame from its first byte plus, for get, set and action requests and responses,
        /// the sub-type in the second byte; e.g. a getResponse with second byte 2 becomes
        /// getResponse_WITH_DATA_BLOCK. Fewer than two bytes give an empty string, an unlisted
        /// sub-type just the PDU name, and any exception UNKNOWN.
        /// </summary>
        private static string GetFrameFullType(ByteBuffer frameBytes)
        {
            try
            {
                if (frameBytes.Count < 2)
                {
                    return "";
                }
                PDU pdu = (PDU)frameBytes[0];
                string type = pdu.ToString();
                switch (pdu)
                {
                    case PDU.getRequest:
                        switch (frameBytes[1])
                        {
                            case 1:
                                return type + "_NORMAL";

                            case 2:
                                return type + "_FOR_NEXT_DATA_BLOCK";

                            case 3:
                                return type + "_WITH_LIST";
                        }
                        break;

                    case PDU.getResponse:
                        switch (frameBytes[1])
                        {
                            case 1:
                                return type + "_NORMAL";

                            case 2:
                                return type + "_WITH_DATA_BLOCK";

                            case 3:
                                return type + "_WITH_LIST";
                        }
                        break;

                    case PDU.setRequest:
                        switch (frameBytes[1])
                        {
                            case 1:
                                return type + "_NORMAL";

                            case 2:
                                return type + "_WITH_FIRST_DATA_BLOCK";

                            case 3:
                                return type + "_WITH_DATA_BLOCK";

                            case 4:
                                return type + "_WITH_LIST";

                            case 5:
                                return type + "_WITH_LIST_AND_WITH_FIRST_DATA_BLOCK";
                        }
                        break;

                    case PDU.setResponse:
                        switch (frameBytes[1])
                        {
                            case 1:
                                return type + "_NORMAL";

                            case 2:
                                return type + "_FOR_DATA_BLOCK";

                            case 3:
                                return type + "_FOR_LAST_DATA_BLOCK";

                            case 4:
                                return type + "_FOR_LAST_DATA_BLOCK_WITH_LIST";

                            case 5:
                                return type + "_WITH_LIST";
                        }
                        break;

                    case PDU.actionRequest:
                        switch (frameBytes[1])
                        {
                            case 1:
                                return type + "_NORMAL";

                            case 2:
                                return type + "_FOR_NEXT_P_BLOCK";

                            case 3:
                                return type + "_WITH_LIST";

                            case 4:
                                return type + "_WITH_FIRST_P_BLOCK";

                            case 5:
                                return type + "_WITH_LIST_AND_FIRST_P_BLOCK";

                            case 6:
                                return type + "_WITH_P_BLOCK";
                        }
                        break;

                    case PDU.actionResponse:
                        switch (frameBytes[1])
                        {
                            case 1:
                                return type + "_NORMAL";

                            case 2:
                                return type + "_WITH_P_BLOCK";

                            case 3:
                                return type + "_WITH_LIST";

                            case 4:
                                return type + "_FOR_NEXT_P_BLOCK";
                        }
                        break;
                }

                return type;
            }
            catch (Exception)
            {
                return "UNKNOWN";
            }
        }

        /// <summary>
        /// Sends one GetRequestNormal and returns the first processed result tagged with the
        /// requested attribute. Further blocks are fetched inside DoTransactionInner, so
        /// ProcessResponseApdus receives the replies of all blocks at once.
        /// </summary>
        public RequestResult DoTransactionGetRequest(CosemMember attribute, Selective selective)
        {
            try
            {
                Log("COSEM.SEND", "DoTransactionGetRequest " + attribute, false);
                if (selective != null)
                {
                    // The selective data is logged as one hex string without separators.
                    string strData = BitConverter.ToString(selective.GetByteBuffer().ToArray()).Replace("-", "");
                    Log("COSEM.SEND", "selective_data=" + strData, false);
                }

                SelectiveAccessDescriptor sel = null;
                if (selective != null)
                {
                    // The first byte becomes the access selector and the following encoded data
                    // value becomes the access parameters.
                    ByteBuffer bb = selective.GetByteBuffer();
                    sel = new SelectiveAccessDescriptor()
                    {
                        AccessSelector = bb.ParseUInt8(),
                        AccessParameters = bb.ParseData(false).ToByteArray()
                    };
                }
                GetRequestNormal request = new GetRequestNormal
                {
                    InvokeIdAndPriority = InvokeIdAndPriority,
                    AttributeDescriptor = new AttributeDescriptor
                    {
                        AttributeId = attribute.Id,
                        ClassId = attribute.ClassId,
                        InstanceId = new CosemObisCode(attribute.Obis).GetBytes()
                    },
                    SelectiveAccessDescriptor = sel
                };

                var responses = GetResponse.ProcessResponseApdus(DoTransaction(new List<IDlmsApdu> { request }), false);
                if (responses == null)
                {
                    throw new Exception("No request results in response ");
                }
                responses[0].RequestMember = attribute;
                if (responses[0].ResponseStatus != null)
                {
                    RequestResult.WriteResponseStatusToLog((byte)responses[0].ResponseStatus.Value);
                }
                return responses[0];
            }
            catch (Exception e)
            {
                string message = e.GetCompleteExceptionMessage();
                Log("COSEM.RECEIVED", "DoTransactionGetRequest throws " + message, false);
                throw;
            }
        }

        /// <summary>
        /// Estimates the request size at nine bytes per attribute plus its selective bytes, or one
        /// byte without selection; e.g. 110 plain attributes give 1100, over the 982 allowed for a
        /// ciphered server size of 1024. Exceeding the limit only logs a warning, and the request
        /// still goes out as one get-with-list.
        /// </summary>
        public List<RequestResult> DoTransactionGetRequest(List<MultipleReference> attributesDescriptors)
        {
            Log("COSEM.SEND", "DoTransactionGetRequestWithList", false);
            int apduSize = 0;
            foreach (var item in attributesDescriptors)
            {
                Log("COSEM.SEND", item.Attribute.ToString(), false);
                apduSize += 9; //max attr size;
                if (item.Selective != null)
                {
                    apduSize += item.Selective.GetByteBuffer().Count;
                }
                else
                {
                    apduSize += 1;
                }
            }

            if (apduSize > NegoMaxApduSizeSendCorrected)
            {
                string message = string.Format("Too much {0} attributes requested in get-list and PduSize={1} > ServerMaxReceivePduSize={2}", attributesDescriptors.Count, apduSize, ServerMaxReceivePduSize);
                CommunicationLogManager.Log("COSEM.SEND", "DoTransactionGetRequest warns " + message, false);
                Console.Out.WriteLine(message);
            }

            try
            {
                List<AttributeDescriptorWithSelection> listOfAttributes = new List<AttributeDescriptorWithSelection>();
                foreach (MultipleReference reference in attributesDescriptors)
                {
                    AttributeDescriptorWithSelection singleAttribute = new AttributeDescriptorWithSelection();
                    if (reference.Selective != null)
                    {
                        ByteBuffer bb = reference.Selective.GetByteBuffer();
                        singleAttribute.AccessSelection = new SelectiveAccessDescriptor()
                        {
                            AccessSelector = bb.ParseUInt8(),
                            AccessParameters = bb.ParseData(false).ToByteArray()
                        };
                    }
                    singleAttribute.AttributeDescriptor = new AttributeDescriptor
                    {
                        AttributeId = reference.Attribute.Id,
                        ClassId = reference.Attribute.ClassId,
                        InstanceId = new CosemObisCode(reference.Attribute.Obis, false).GetBytes()
                    };
                    listOfAttributes.Add(singleAttribute);
                }
                GetRequestWithList request = new GetRequestWithList()
                {
                    InvokeIdAndPriority = InvokeIdAndPriority,
                    AttributeDescriptorList = listOfAttributes
                };

                // Results are matched to the requested attributes by position, so the reply order
                // must follow the request order.
                List<RequestResult> responses = GetResponse.ProcessResponseApdus(DoTransaction(new List<IDlmsApdu> { request }), true);
                if (responses == null)
                {
                    throw new Exception("No request results in response ");
                }
                for (int i = 0; i < responses.Count; i++)
                {
                    responses[i].RequestMember = attributesDescriptors[i].Attribute;
                }
                return responses;
            }
            catch (Exception e)
            {
                string message = e.GetCompleteExceptionMessage();
                Log("COSEM.RECEIVED", "DoTransactionGetRequest throws " + message, false);
                throw;
            }
        }

        /// <summary>
        /// Returns quietly unless the frame's received type is a confirmed service error. Otherwise
        /// it reads the error choice, the error-type byte and one detail byte, names the detail for
        /// initiate and read/write errors when the type matches, and throws a FrameCosemException
        /// with the assembled text.
        /// </summary>
        private static void tryParseServiceError(FrameCosem transactionFrame)
        {
            if (transactionFrame.cosemTypeRecv == PDU.confirmedServiceError)
            {
                ByteBuffer responseBB = transactionFrame.GetReceivedBytes();
                // Skips the PDU tag.
                responseBB.ParseUInt8();
                byte confObj = responseBB.ParseUInt8();
                string confObjInitiate = "";
                byte serviceErrorTypeByte = responseBB.ParseUInt8();
                string serviceErrorType = ((ServiceError)serviceErrorTypeByte).ToString();

                switch ((ConfirmedServiceError)confObj)
                {
                    case ConfirmedServiceError.InitiateError:
                        if (serviceErrorTypeByte == (byte)ServiceError.Initiate)
                        {
                            confObjInitiate = ((Initiate)responseBB.ParseUInt8()).ToString();
                        }
                        else
                        {
                            confObjInitiate = responseBB.ParseUInt8().ToString();
                        }
                        break;
                    case ConfirmedServiceError.Read:
                    case ConfirmedServiceError.Write:
                        if (serviceErrorTypeByte == (byte)ServiceError.Service)
                        {
                            confObjInitiate = ((Service)responseBB.ParseUInt8()).ToString();
                        }
                        else
                        {
                            confObjInitiate = responseBB.ParseUInt8().ToString();
                        }
                        break;
                }

                string msg = PDU.confirmedServiceError.ToString() + " : " + ((ConfirmedServiceError)confObj).ToString() + " : " + serviceErrorType + " : " + confObjInitiate;
                throw new FrameCosemException(Messages.msgAccessError + " " + msg);
            }
        }

        // send pdus directly to meter
        public List<RequestResult> DoTransactionRequest(ByteBuffer cosemPdu)
        {
            // Parse failures are ignored so arbitrary PDUs can pass, and every reply is returned
            // with a success status without looking at its content.
            Log("COSEM.SEND", "DoTransactionRequest ", false);
       
            List<ByteBuffer> fromList = new List<ByteBuffer> { cosemPdu };
            List<ByteBuffer> responsePdus = DoTransactionInner(fromList, true);

            List<RequestResult> rr = new List<RequestResult> ();
            foreach (ByteBuffer byteBuffer in responsePdus)
            {
                rr.Add(new RequestResult
                {
                    ResponseData = byteBuffer,
                    ResponseStatus = COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS
                });
            }

            return rr;
        }

        /// <summary>
        /// Splits the value into one or more set APDUs sized by NegoMaxApduSizeSendCorrected, sends
        /// them in order through DoTransaction, and returns the first processed result tagged with
        /// the attribute. dataToWrite must not be null, since its bytes are taken unconditionally.
        /// </summary>
        public RequestResult DoTransactionSetRequest(CosemMember attribute, ByteBuffer dataToWrite)
        {
            try
            {
                string msg = "DoTransactionSetRequest " + attribute;
                if (dataToWrite != null)
                {
                    msg = msg + ";value=" + dataToWrite.ToString();
                }
                Log("COSEM.SEND", msg, false);
                AttributeDescriptorWithSelection attr = new AttributeDescriptorWithSelection();
                attr.AttributeDescriptor = new AttributeDescriptor
                {
                    AttributeId = attribute.Id,
                    ClassId = attribute.ClassId,
                    InstanceId = new CosemObisCode(attribute.Obis).GetBytes()
                };

                List<IDlmsApdu> requestsToSend = SetRequest.GenerateApdusForSetRequest(InvokeIdAndPriority, attr, dataToWrite.ToByteArray(), (ushort)NegoMaxApduSizeSendCorrected);

                List<RequestResult> responses = SetResponse.ProcessResponseApdus(DoTransaction(requestsToSend), false);
                if (responses == null)
                {
                    throw new Exception("No request results in response ");
                }

                responses[0].RequestMember = attribute;
                RequestResult.WriteResponseStatusToLog((byte)responses[0].ResponseStatus.Value);
                return responses[0];
            }
            catch (Exception e)
            {
                string message = e.GetCompleteExceptionMessage();
                Log("COSEM.RECEIVED", "DoTransactionSetRequest throws " + message, false);
                throw;
            }
        }

        /// <summary>
        /// Follows the set path, but null method parameters are passed on as null; the result
        /// status and the return-parameter status are each logged when present.
        /// </summary>
        public RequestResult DoTransactionActionRequest(CosemMember method, ByteBuffer methodParameters)
        {
            try
            {
                string msg = "DoTransactionActionRequest " + method;
                if (methodParameters != null)
                {
                    msg = msg + ";optionalData=" + methodParameters.ToString();
                }
                Log("COSEM.SEND", msg, false);
                MethodDescriptor methodDescriptor = new MethodDescriptor
                {
                    MethodId = method.Id,
                    ClassId = method.ClassId,
                    InstanceId = new CosemObisCode(method.Obis).GetBytes()
                };

                byte[] arrayParams = methodParameters == null ? null : methodParameters.ToByteArray();

                List<IDlmsApdu> requestsToSend = ActionRequest.GenerateApdusForActionRequest(InvokeIdAndPriority, methodDescriptor, arrayParams, (ushort)NegoMaxApduSizeSendCorrected);

                List<RequestResult> responses = ActionResponse.ProcessResponseApdus(DoTransaction(requestsToSend), false);
                if (responses == null)
                {
                    throw new Exception("No request results in response ");
                }

                responses[0].RequestMember = method;
                if (responses[0].ResponseStatus != null)
                {
                    RequestResult.WriteResponseStatusToLog((byte)responses[0].ResponseStatus.Value);
                }
                if (responses[0].ActionResponseReturnParametersStatus != null)
                {
                    RequestResult.WriteResponseStatusToLog((byte)responses[0].ActionResponseReturnParametersStatus.Value);
                }
                return responses[0];
            }
            catch (Exception e)
            {
                string message = e.GetCompleteExceptionMessage();
                Log("COSEM.RECEIVED", "DoTransactionActionRequest throws " + message, false);
                throw;
            }
        }

        /// <summary>
        /// Stores the given value plus one, e.g. 41 becomes 42; has no effect when there is no
        /// Ciphering.
        /// </summary>
        public void SetInvocationCounterSendInitialValue(uint invocationCounterInitialValue)
        {
            if (Ciphering != null)
            {
                Ciphering.InvocationCounterSend = invocationCounterInitialValue + 1;
            }
        }

        /// <summary>
        /// Returns 0 when ciphering is off.
        /// </summary>
        public uint GetInvocationCounterSendActualValue()
        {
            if (Ciphering == null)
            {
                return 0;
            }
            return Ciphering.InvocationCounterSend;
        }

        /// <summary>
        /// Builds the set frames without sending them. The APDU size is the given override or
        /// NegoMaxApduSizeSendCorrected minus 20, e.g. 962 for a ciphered server size of 1024; each
        /// APDU is wrapped in a FrameCosem holding its plain bytes.
        /// </summary>
        public List<FrameCosem> GenerateSetRequest(CosemMember attributeDescriptor, ByteBuffer dataToWrite, ushort? overrideApduSize)
        {
            List<FrameCosem> results = new List<FrameCosem>();
            try
            {
                var sendApduSize = (ushort)(overrideApduSize.HasValue ? overrideApduSize.Value : NegoMaxApduSizeSendCorrected - 20);

                var attr = new AttributeDescriptorWithSelection();
                attr.AttributeDescriptor = new AttributeDescriptor
                {
                    AttributeId = attributeDescriptor.Id,
                    ClassId = attributeDescriptor.ClassId,
                    InstanceId = new CosemObisCode(attributeDescriptor.Obis).GetBytes()
                };

                List<IDlmsApdu> requestsToSend = SetRequest.GenerateApdusForSetRequest(InvokeIdAndPriority, attr, dataToWrite.ToByteArray(), sendApduSize);

                foreach (var item in requestsToSend)
                {
                    var frameSend = item.ConvertToByteRepresentation();
                    var frameCosem = new FrameCosem();
                    frameCosem.setDeprecated(new ByteBuffer(frameSend));
                    results.Add(frameCosem);
                }
            }
            catch (Exception e)
            {
                string message = e.GetCompleteExceptionMessage();
                Log("COSEM.RECEIVED", "GenerateSetRequest throws " + message, false);
                throw;
            }
            return results;
        }

        /// <summary>
        /// Works like GenerateSetRequest for an action call; null or empty parameters are replaced
        /// by a single 0x00 byte.
        /// </summary>
        public List<FrameCosem> GenerateActionRequest(CosemMember attributeDescriptor, ByteBuffer dataToWrite, ushort? overrideApduSize)
        {
            List<FrameCosem> results = new List<FrameCosem>();
            try
            {
                var sendApduSize = (ushort)(overrideApduSize.HasValue ? overrideApduSize.Value : NegoMaxApduSizeSendCorrected - 20);

                MethodDescriptor methodDescriptor = new MethodDescriptor
                {
                    MethodId = attributeDescriptor.Id,
                    ClassId = attributeDescriptor.ClassId,
                    InstanceId = new CosemObisCode(attributeDescriptor.Obis).GetBytes()
                };

                ByteBuffer bb = new ByteBuffer();
                if (dataToWrite == null || dataToWrite.Count == 0)
                {
                    bb.AddUInt8(0x00);
                }
                else
                {
                    bb.AddRange(dataToWrite);
                }

                List<IDlmsApdu> requestsToSend = ActionRequest.GenerateApdusForActionRequest(InvokeIdAndPriority, methodDescriptor, bb.ToByteArray(), sendApduSize);

                foreach (var item in requestsToSend)
                {
                    var frameSend = item.ConvertToByteRepresentation();
                    var frameCosem = new FrameCosem();
                    frameCosem.setDeprecated(new ByteBuffer(frameSend));
                    results.Add(frameCosem);
                }
            }
            catch (Exception e)
            {
                string message = e.GetCompleteExceptionMessage();
                Log("COSEM.RECEIVED", "GenerateSetRequest throws " + message, false);
                throw;
            }
            return results;
        }

        /// <summary>
        /// Tests the multiple-references bit of the negotiated conformance; before any association
        /// Conformance holds zero, so this returns false.
        /// </summary>
        public bool SupportMultiplReferences()
        {
            return (Conformance & CONFORMANCE_BLOCK.MultipleReferences) != 0;
        }

        // PRIVATE PART

        private ReporterInfo GetReporterInfo(ByteBuffer cosemBlock, bool isFirstBlock, bool isLastBlock, bool isGetRequestWithList)
        {
            // Counts the items received so far in a get-response data block for the progress
            // reporter. Only a get response of type 2 with at least eight bytes and a zero result
            // byte at offset 8 is analysed; anything else returns an empty info, and exceptions
            // are logged with the info built so far returned.
            ReporterInfo info = new ReporterInfo();
            try
            {
                if ((cosemBlock == null) || (cosemBlock.Count < 8))
                {
                    return info;
                }
                int pos = 0;
                if (cosemBlock[pos++] != (byte)PDU.getResponse)
                {
                    return info;
                }
                if (cosemBlock[pos++] != 2)
                {
                    return info;
                }
                pos++;
                pos++;
                // Skips two one-byte fields and one four-byte field so pos reaches offset 8, the
                // result byte.
                pos += 4;

                // Fill info about response status
                info.GetDataResult = cosemBlock[pos++];
                if (info.GetDataResult != 0)
                {
                    // special data response case - 4 bytes invokeIdAndPriority. no need to calculate remaining objects
                    return info;
                }

                byte[] bytes = cosemBlock.ToByteArray();
                // The helper takes pos by reference, and counting continues from wherever it
                // leaves pos.
                int headerSize = CosemDataTypesConverter.GetCosemComplexTypeSize(bytes, ref pos);

                // Fill info about objectList
                if (_progressBuffer == null)
                {
                    _progressBuffer = new ByteBuffer();
                }
                if (_transferProgress == null)
                {
                    _transferProgress = new TransferProgress();
                }
                // A first block starts a fresh count; a later block is appended to the previous
                // block's leftover bytes and parsed from offset 0, so an item split across two
                // blocks is read whole.
                if (isFirstBlock)
                {
                    // First block case, empty progress buffer
                    _progressBuffer.Clear();
                    _transferProgress.Clear();
                }
                else
                if (_progressBuffer.Count > 0)
                {
                    // normal buffer case, combine current and remaining buffers together
                    for (; pos < bytes.Length; pos++)
                    {
                        byte value = cosemBlock[pos];
                        _progressBuffer.AddUInt8(value);
                    }
                    bytes = _progressBuffer.ToByteArray();
                    pos = 0;
                    _progressBuffer.Clear();
                }

                if (isGetRequestWithList)
                {
                    pos++;
                }

                TransferProgressInfo tpInfo = _transferProgress.Process(bytes, pos);      // transfer current to later
                info.ActualStructures = tpInfo.ActualNumberOfItems;
                info.TotalStructures = tpInfo.TotalNumberOfItems;

                // Copy remaining bytes to structInfo
                pos = tpInfo.CurrentPosition;
                for (int i = pos; i < bytes.Length; i++)
                {
                    _progressBuffer.AddUInt8(bytes[i]);
                }
                // The last block drops all progress state; the next call recreates
                // _transferProgress.
                if (isLastBlock)
                {
                    _progressBuffer.Clear();
                    _transferProgress.Clear();
                    _transferProgress = null;
                }
            }
            catch (Exception ex)
            {
                Log("CallTransferProgress() exception", ex.Message, false);
            }
            return info;
        }

        /// <summary>
        /// Sends each queued frame and keeps exchanging until that frame is finished: every reply
        /// is stored, then either ends the frame, ends the whole queue, or yields a next-block
        /// request that is sent in the same loop. Ciphering is applied on send and removed on
        /// receive, and a plain AARE's conformance is captured on the way. With
        /// ignoreParseToApduException, frames that fail to parse are still sent and received.
        /// </summary>
        private List<ByteBuffer> DoTransactionInner(List<ByteBuffer> framesToSend, bool ignoreParseToApduException = false)
        {
            List<ByteBuffer> receivedFrames = new List<ByteBuffer>();
            ReporterInfo lastInfo = new ReporterInfo();

            // Addition for multiframe messages-
            int blockCounter = 0;
            int sendListCount = framesToSend.Count;
            for (int currentSendFrame = 0; currentSendFrame < sendListCount; currentSendFrame++)
            {
                ByteBuffer sendData = framesToSend[currentSendFrame];
                // Each round sends sendData; the loop ends when a reply sets it to null or after
                // MaxRetry rounds.
                for (int attempt = 0; attempt < MaxRetry && sendData != null; attempt++)
                {
                    IDlmsApdu sendApdu = null;

                    try
                    {
                        // The plain frame is parsed for logging and for the timeout retry check
                        // below; a failure is rethrown unless ignoreParseToApduException is set,
                        // which leaves sendApdu null.
                        sendApdu = ApduFactory.Factory((PDU)sendData[0]);
                        sendApdu.Parse(sendData);
                    }
                    catch (Exception)
                    {
                        if (!ignoreParseToApduException)
                        {
                            throw;
                        }
                    }

                    ByteBuffer cryptSendData = sendData;

                    // association request may carry the password in plain form
                    if (!(sendApdu is AssociationRequest && Password != null))
                    {
                        try
                        {
                            string logSendString = ApduFactory.MySerialize(sendApdu);
                            Log("COSEM.SEND", logSendString, false);
                            DiagnoseFrameIntoLog(cryptSendData, null, null);
                        }
                        catch (Exception)
                        {
                            if (!ignoreParseToApduException)
                            {
                                throw;
                            }
                        }
                    }

                    // add ciphering
                    if (Ciphering != null)
                    {
                        cryptSendData = Encrypt(Ciphering, cryptSendData);
                    }
                    PDU sendPdu = (PDU)cryptSendData[0];

                    // diagnostic about client user
                    if (Ciphering != null && sendPdu != PDU.aarq)
                    {
                        // The ciphered frame is parsed again from a copy, so the log shows the
                        // glo- APDU that actually goes out.
                        ByteBuffer cDiag = cryptSendData.Clone();
                        IDlmsApdu sendApduDiag = ApduFactory.Factory((PDU)cDiag[0]);
                        sendApduDiag.Parse(cDiag);
                        string logSendString = ApduFactory.MySerialize(sendApduDiag);
                        Log("COSEM.SEND", logSendString, false);

                        DiagnoseFrameIntoLog(cryptSendData, null, Ciphering);
                    }

                    ByteBuffer replyBuffer = null;
                    // Up to three transport attempts: only a timeout while sending a plain
                    // GetRequest is retried, after a five-second pause, and the third timeout is
                    // rethrown; any other failure is rethrown at once.
                    for (var connAttempt = 0; connAttempt < 3; connAttempt++)
                    {
                        try
                        {
                            // RUN !!
                            replyBuffer = _transportProtocol.DoTransaction(cryptSendData);
                        }
                        catch (Exception ex)
                        {
                            // resend read request, 
                            if (ex.IsTimeoutException() && sendApdu != null && sendApdu.GetType() == typeof(GetRequest))
                            {
                                if (connAttempt == 2)
                                {
                                    throw;
                                }
                                Thread.Sleep(5000);
                                continue;
                            }
                            throw;
                        }
                        break;
                    }

                    DiagnoseFrameIntoLog(null, replyBuffer, Ciphering);

                    // A glo- reply is checked for the meter's invocation counter and decrypted;
                    // any other reply comes back as it is.
                    if (Ciphering != null)
                    {
                        FrameCosem recvFrame = new FrameCosem();
                        recvFrame.setRecv(replyBuffer, Ciphering);
                        replyBuffer = recvFrame.GetReceivedBytes();
                    }

                    IDlmsApdu dlmsApdu = null;
                    try
                    {
                        dlmsApdu = ApduFactory.Factory((PDU)replyBuffer[0]);
                        dlmsApdu.Parse(replyBuffer);

                        // Conformance is taken from a plain AARE here; a ciphered initiate
                        // response is read later in DoTransactionAARQ.
                        if (replyBuffer[0] == (byte)PDU.aare)
                        {
                            AssociationResponse aare = (AssociationResponse)dlmsApdu;
                            if (aare.InitiateResponse != null)
                            {
                                Conformance = aare.InitiateResponse.NegotiatedConformance.Value;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        if (!ignoreParseToApduException)
                        {
                            throw;
                        }
                    }

                    string logRecevedString = ApduFactory.MySerialize(dlmsApdu);
                    Log("COSEM.RECEIVED", logRecevedString, false);

                    ByteBuffer cosemBlock = replyBuffer;
                    receivedFrames.Add(replyBuffer.Clone());
                    // A confirmed service error ends this frame and the rest of the queue; a set
                    // or action response ends this frame, and a failed set status also drops the
                    // remaining frames; any other reply asks the factory for a next-block request
                    // and keeps looping while one is returned.
                    switch ((PDU)replyBuffer[0])
                    {
                        case PDU.confirmedServiceError:
                        case PDU.glo_confirmedServiceError:
                            sendData = null;
                            currentSendFrame = sendListCount;
                            break;
                        case PDU.setResponse:
                        case PDU.actionResponse:
                        case PDU.glo_setResponse:
                        case PDU.glo_actionResponse:
                            if ((PDU)replyBuffer[0] == PDU.setResponse || (PDU)replyBuffer[0] == PDU.glo_setResponse)
                            {
                                if (!SetResponse.CheckResponseStatus((SetResponse)dlmsApdu, false))
                                {
                                    currentSendFrame = sendListCount;
                                }
                            }
                            sendData = null;
                            break;
                        default:
                            {
                                blockCounter++;
                                IDlmsApdu requestNext = ApduFactory.TryGenerateRequestForNextBlock(dlmsApdu, InvokeIdAndPriority);
                                if (requestNext != null)
                                {
                                    sendData = new ByteBuffer(requestNext.ConvertToByteRepresentation());
                                }
                                else
                                {
                                    sendData = null;
                                }
                                break;
                            }
                    }
                    // True whenever no further request was produced for the current frame.
                    bool isLastBlock = (sendData == null);
                    if (ProgressReporter != null)
                    {
                        bool isFirstBlock = blockCounter == 0;

                        // When the first sent byte equals InvokeIdAndPriority or the
                        // glo_setRequest tag, progress counts queued frames, e.g. the third of
                        // five frames reports 3 of 5; otherwise the reply block is analysed by
                        // GetReporterInfo.
                        if (cryptSendData[0] == InvokeIdAndPriority || cryptSendData[0] == (byte)PDU.glo_setRequest)
                        {
                            lastInfo.TotalStructures = sendListCount;
                            lastInfo.ActualStructures = currentSendFrame + 1;
                        }
                        else
                        {
                            lastInfo = GetReporterInfo(cosemBlock, isFirstBlock, isLastBlock, false);
                        }

                        // Send to reporter
                        if (lastInfo.TotalStructures > 1)
                        {
                            int percentage = lastInfo.GetPercentage();
                            if (percentage > 100)
                            {
                                percentage = 100;
                            }
                            ProgressReporter.Notify(percentage, !isLastBlock);
                        }
                    }
                }
            }
            return receivedFrames;
        }

        /// <summary>
        /// Both overloads forward to CommunicationLogManager; the buffer overload passes the raw
        /// bytes.
        /// </summary>
        private void Log(string section, string text, bool includeTimeStamp)
        {
            CommunicationLogManager.Log(section, text, includeTimeStamp);
        }

        private void Log(string section, ByteBuffer buffer, bool includeTimeStamp)
        {
            CommunicationLogManager.Log(section, buffer.ToArray(), includeTimeStamp);
        }

    }
}
