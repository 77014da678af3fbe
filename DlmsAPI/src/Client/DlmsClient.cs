/*
 * Client layer over a CosemProtocol. Each read, write, method call or free request builds or takes
 * a CosemMember, runs one transaction on Protocol, and copies the returned status and data bytes
 * into CosemResult objects. Connect and Disconnect pass the invocation counter through
 * InvocationCounterValue, so a new session continues from where the previous one stopped. Every
 * typed operation logs a failure with its OBIS, class and id, then rethrows it unchanged;
 * ExecuteFreeRequest does not log. Protocol must be set before any transaction call, but Connect
 * and Disconnect simply do nothing while it is null.
 */
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Client;
using DlmsAPI.Exceptions;
using DlmsAPI.Structures;
using log4net;
using System;
using System.Collections.Generic;

namespace DlmsAPI.Client
{
    public class DlmsClient : IDlmsClient
    {

        /// <summary>
        /// A single static logger is shared by all client instances; each catch block writes here
        /// before rethrowing.
        /// </summary>
        protected static readonly ILog _logger = LogManager.GetLogger(typeof(DlmsClient));

        /// <summary>
        /// All transactions and the connection state go through this object, and it can be swapped
        /// between sessions. While it is null, every read, write or method call fails with a
        /// NullReferenceException inside its try block, which is logged and rethrown.
        /// </summary>
        public CosemProtocol Protocol { get; set; }

        /// <summary>
        /// Zero means no counter has been kept, and Connect then leaves the protocol's own starting
        /// value alone. Disconnect overwrites this with the protocol's current send counter.
        /// Example: Disconnect stores 42, the next Connect passes 41, and 42 is the next value
        /// sent.
        /// </summary>
        public uint InvocationCounterValue { get; set; }

        /**
         * Konstruktor klienta DLMS.
         * @param cosemProtocol obiekt transportowej warstwy.
         */
        public DlmsClient(
            CosemProtocol cosemProtocol)
        {
            this.Protocol = cosemProtocol;

        }

        /// <summary>
        /// Nawiązanie połączenia z licznikiem.
        /// </summary>
        public void Connect()
        {
            if (this.Protocol != null)
            {
                // The counter kept at the last Disconnect is the next one to send; the initial
                // value given to the protocol counts as already used.
                if (this.InvocationCounterValue != 0)
                {
                    // The subtraction cannot underflow because zero is excluded by the check
                    // above.
                    this.Protocol.SetInvocationCounterSendInitialValue(this.InvocationCounterValue - 1);
                }
                // The counter must be set before the connection is opened, or the first protected
                // frame would use the old starting value.
                this.Protocol.Connect(false);
            }
        }

        /// <summary>
        /// Zakończenie połączenia z licznikiem.
        /// </summary>
        public void Disconnect()
        {
            if (this.Protocol == null)
            {
                return;
            }

            // The counter is read only after Disconnect returns. If Disconnect throws,
            // InvocationCounterValue keeps its previous value, and the next Connect starts from
            // that older number.
            this.Protocol.Disconnect(true, true, true);

            this.InvocationCounterValue = this.Protocol.GetInvocationCounterSendActualValue();

        }

        /// <summary>
        /// Pobranie stanu połączenia
        /// </summary>
        /// <returns>Czy nawiazano połączenia.</returns>
        public bool IsConnected()
        {
            // Reports only whether the transport port is open; it sends nothing to the meter and
            // does not check that an association exists.
            return this.Protocol != null && this.Protocol.TransportProtocol != null && this.Protocol.TransportProtocol.IsPortOpen();
        }

        /// <summary>
        /// Odczyt atrybutu obiektu Cosem.
        /// </summary>
        /// <param name="obis">Kod obis obiektu.</param>
        /// <param name="classId">Id klasy obiektu.</param>
        /// <param name="id">Id atrybutu.</param>
        /// <returns>Dane odczytu.</returns>
        public CosemResult ReadCosemAttribute(String obis, ushort classId, byte id)
        {
            // Shortcut for a plain read with no selective access.
            return ReadCosemAttribute(obis, classId, id, null);
        }

        /// <summary>
        /// Odczyt atrybutu obiektu Cosem.
        /// </summary>
        /// <param name="obis">Kod obis obiektu.</param>
        /// <param name="classId">Id klasy obiektu.</param>
        /// <param name="id">Id atrybutu.</param>
        /// <param name="selective">Obiekt wybioru danych w zapytaniu</param>
        /// <returns>Dane odczytu.</returns>
        public CosemResult ReadCosemAttribute(String obis, ushort classId, byte id, Selective selective)
        {
            try
            {
                if (obis == null)
                {
                    throw new ArgumentNullException("Nie podano kodu obis.");
                }

                // A new member is built on every call from the caller's OBIS text, class and
                // attribute id.
                var attribute = CosemMember.Create(obis, classId, 0, id, CosemMemberType.ATTRIBUTE);

                //Odczyt lub zapis atrybutu musi wywołac counter packet ponieważ jest chroniony przez zabezpieczenie
                RequestResult result = this.Protocol.DoTransactionGetRequest(attribute, selective);

                COSEM_DATA_ACCESS_RESULT? code = result.ResponseStatus;
                // A status-only response, such as an access error, leaves MemberValue null.
                // AccessResult is nullable too, so callers must check both.
                byte[] valueBytes = result.ResponseData == null ? null : result.ResponseData.ToByteArray();

                CosemResult rvObject = new CosemResult()
                {
                    Member = attribute,
                    MemberValue = valueBytes,
                    AccessResult = code
                };

                return rvObject;
            }
            catch (Exception ex)
            {
                _logger.Error(String.Format("Wystąpił błąd podczas próby odczytu atrybutu: {0} IC={1} Id={2}", obis == null ? "null" : obis, classId, id), ex);
                // The bare throw rethrows the original exception with its stack trace after it has
                // been logged. That includes the ArgumentNullException raised for a missing OBIS.
                throw;
            }
        }

        /// <summary>
        /// Odczyt atrybutu obiektu Cosem.
        /// </summary>
        /// <param name="attribute">Definicja atrybutu.</param>
        /// <returns>Dane odczytu.</returns>
        public CosemResult ReadCosemAttribute(CosemAttribute attribute)
        {
            return ReadCosemAttribute(attribute, null);
        }


        /// <summary>
        /// Odczyt atrybutu obiektu Cosem.
        /// </summary>
        /// <param name="attribute">Definicja atrybutu.</param>
        /// <param name="selective">Obiekt wybioru danych w zapytaniu</param>
        /// <returns>Dane odczytu.</returns>
        public CosemResult ReadCosemAttribute(CosemAttribute attribute, Selective selective)
        {
            // Declared outside the try so the catch can log whatever was read before the failure;
            // anything not yet set is logged as "null".
            String obis = null; ushort? classId = null; byte? id = null;
            try
            {
                if (attribute == null)
                {
                    throw new ArgumentNullException("Nie podano definicji atrybutu.");
                }
                obis = attribute.Obis;
                classId = attribute.ClassId;
                id = attribute.Id;

                // The caller's attribute object itself becomes Member of the result; no new member
                // is built.
                RequestResult result = this.Protocol.DoTransactionGetRequest(attribute, selective);
                COSEM_DATA_ACCESS_RESULT? code = result.ResponseStatus;
                byte[] valueBytes = result.ResponseData == null ? null : result.ResponseData.ToByteArray();

                CosemResult rvObject = new CosemResult()
                {
                    Member = attribute,
                    MemberValue = valueBytes,
                    AccessResult = code
                };

                return rvObject;
            }
            catch (Exception ex)
            {
                _logger.Error(String.Format("Wystąpił błąd podczas próby odczytu atrybutu: {0} IC={1} Id={2}", obis == null ? "null" : obis, classId == null ? "null" : classId.ToString(), id == null ? "null" : id.ToString()), ex);
                throw;
            }
        }

        /// <summary>
        /// Odczyt listy atrybutów.
        /// </summary>
        /// <param name="attributes">Zbiór atrybutów.</param>
        /// <returns>Dane odczytu [obis, dane].</returns>
        public List<CosemResult> ReadCosemAttributes(List<MultipleReference> attributes)
        {
            try
            {
                List<CosemResult> rv = new List<CosemResult>();
                if (attributes == null || attributes.Count == 0)
                {
                    // A null or empty list returns an empty list without touching Protocol.
                    return rv;
                }

                List<RequestResult> result = this.Protocol.DoTransactionGetRequest(attributes);
                // One result is produced per RequestResult, in the order the protocol returns
                // them. Member is taken from each response's RequestMember, not from the input
                // list, so the count and order follow the protocol's output.
                foreach (RequestResult r in result)
                {
                    CosemMember attribute = r.RequestMember;
                    byte[] valueBytes = r.ResponseData == null ? null : r.ResponseData.ToByteArray();
                    COSEM_DATA_ACCESS_RESULT? code = r.ResponseStatus;

                    CosemResult rvObject = new CosemResult()
                    {
                        Member = attribute,
                        MemberValue = valueBytes,
                        AccessResult = code
                    };

                    rv.Add(rvObject);
                }
                return rv;
            }
            catch (Exception ex)
            {
                _logger.Error("Wystąpił błąd podczas próby grupowego odczytu atrybutów.", ex);
                throw;
            }
        }

        /// <summary>
        /// Zapis atrybutu obiektu Cosem.
        /// </summary>
        /// <param name="obis">Kod obis.</param>
        /// <param name="classId">Id klasy atrybutu.</param>
        /// <param name="id">Id atrybutu.</param>
        /// <param name="cosemValue">Dane do zapisu.</param>
        public CosemResult WriteCosemAttribute(String obis, ushort classId, byte id, byte[] cosemValue)
        {
            try
            {
                if (obis == null)
                {
                    throw new ArgumentNullException("Nie podano kodu obis.");
                }

                CosemMember attribute = CosemMember.Create(obis, classId, 0, id, CosemMemberType.ATTRIBUTE);

                // A null value is passed on as a null buffer; how the protocol encodes that is
                // decided there.
                var byteBuffer = (cosemValue == null) ? null : new CosemDlmsUtilities.CosemTypes.ByteBuffer(cosemValue);
                //Odczyt lub zapis atrybutu musi wywołac counter packet ponieważ jest chroniony przez zabezpieczenie
                COSEM_DATA_ACCESS_RESULT? code = this.Protocol.DoTransactionSetRequest(attribute, byteBuffer).ResponseStatus;

                // For writes, MemberValue holds the bytes that were sent, not a value read back
                // from the meter. Only the status comes from the response.
                CosemResult rvObject = new CosemResult()
                {
                    Member = attribute,
                    MemberValue = (byteBuffer == null) ? null : byteBuffer.ToByteArray(),
                    AccessResult = code
                };

                return rvObject;
            }
            catch (Exception ex)
            {
                _logger.Error(String.Format("Wystąpił błąd podczas próby zapisu atrybutu: {0} IC={1} Id={2}", obis == null ? "null" : obis, classId, id), ex);
                throw;
            }
        }

        /// <summary>
        /// Zapis atrybutu obiektu Cosem.
        /// </summary>
        /// <param name="attribute">Definicja atrybutu.</param>
        /// <param name="cosemValue">Dane do zapisu.</param>
        public CosemResult WriteCosemAttribute(CosemAttribute attribute, byte[] cosemValue)
        {
            String obis = null; ushort? classId = null; byte? id = null;
            try
            {
                if (attribute == null)
                {
                    throw new ArgumentNullException("Nie podano definicji atrybutu.");
                }

                classId = attribute.ClassId;
                obis = attribute.Obis;
                id = attribute.Id;

                var byteBuffer = (cosemValue == null) ? null : new CosemDlmsUtilities.CosemTypes.ByteBuffer(cosemValue);
                COSEM_DATA_ACCESS_RESULT? code = this.Protocol.DoTransactionSetRequest(attribute, byteBuffer).ResponseStatus;

                CosemResult rvObject = new CosemResult()
                {
                    Member = attribute,
                    MemberValue = (byteBuffer == null) ? null : byteBuffer.ToByteArray(),
                    AccessResult = code
                };

                return rvObject;
            }
            catch (Exception ex)
            {
                _logger.Error(String.Format("Wystąpił błąd podczas próby zapisu atrybutu: {0} IC={1} Id={2}", obis == null ? "null" : obis, classId == null ? "null" : classId.ToString(), id == null ? "null" : id.ToString()), ex);
                throw;
            }
        }

        /// <summary>
        /// Wykonanie metody obiektu Cosem.
        /// </summary>
        /// <param name="obis">Kod obis.</param>
        /// <param name="classId">Id klasy obiektu.</param>
        /// <param name="id">Id metody.</param>
        /// <param name="cosemValue">Wartość wejściowa metody.</param>
        /// <returns>Dane zwracane przez metodę.</returns>
        public CosemResult InvokeCosemMethod(String obis, ushort classId, byte id, byte[] cosemValue)
        {

            try
            {
                if (obis == null)
                {
                    throw new ArgumentNullException("Nie podano kodu obis.");
                }

                // Built as a METHOD member, so the protocol runs an action request rather than a
                // get or set.
                CosemMember method = CosemMember.Create(obis, classId, 0, id, CosemMemberType.METHOD);

                var byteBuffer = (cosemValue == null) ? null : new CosemDlmsUtilities.CosemTypes.ByteBuffer(cosemValue);
                RequestResult result = this.Protocol.DoTransactionActionRequest(method, byteBuffer);

                COSEM_DATA_ACCESS_RESULT? code = result.ResponseStatus;
                CosemDlmsUtilities.CosemTypes.ByteBuffer responseData = result.ResponseData;

                // Unlike reads, MemberValue here holds the method's input parameters, and the data
                // returned by the method goes into ResponseData.
                CosemResult rvObject = new CosemResult()
                {
                    Member = method,
                    MemberValue = (byteBuffer == null) ? null : byteBuffer.ToByteArray(),
                    AccessResult = code,
                    ResponseData = responseData == null ? null : responseData.ToByteArray()
                };

                return rvObject;
            }
            catch (Exception ex)
            {
                _logger.Error(String.Format("Wystąpił błąd podczas próby wywołania metody: {0} IC={1} Id={2}", obis == null ? "null" : obis, classId, id), ex);
                throw;
            }
        }

        /// <summary>
        /// Wykonanie metody obiektu Cosem.
        /// </summary>
        /// <param name="method">Defincja metody.</param>
        /// <param name="cosemValue">Wartość wejściowa metody.</param>
        /// <returns>Dane zwracane przez metodę.</returns>
        public CosemResult InvokeCosemMethod(CosemDlmsUtilities.CosemMethod method, byte[] cosemValue)
        {
            String obis = null; ushort? classId = null; byte? id = null;
            try
            {
                if (method == null)
                {
                    throw new ArgumentNullException("Nie podano definicji metody.");
                }

                classId = method.ClassId;
                obis = method.Obis;
                id = method.Id;

                var byteBuffer = (cosemValue == null) ? null : new CosemDlmsUtilities.CosemTypes.ByteBuffer(cosemValue);
                RequestResult result = this.Protocol.DoTransactionActionRequest(method, byteBuffer);
                COSEM_DATA_ACCESS_RESULT? code = result.ResponseStatus;
                CosemDlmsUtilities.CosemTypes.ByteBuffer responseData = result.ResponseData;

                // Same mapping as the OBIS overload, except that the caller's method object
                // becomes Member.
                CosemResult rvObject = new CosemResult()
                {
                    Member = method,
                    MemberValue = (byteBuffer == null) ? null : byteBuffer.ToByteArray(),
                    ResponseData = responseData == null ? null : responseData.ToByteArray(),
                    AccessResult = code
                };

                return rvObject;
            }
            catch (Exception ex)
            {
                _logger.Error(String.Format("Wystąpił błąd podczas próby wywołania metody: {0} IC={1} Id={2}", obis == null ? "null" : obis, classId == null ? "null" : classId.ToString(), id == null ? "null" : id.ToString()), ex);
                throw;
            }
        }

        /// <summary>
        /// Wykonuje żądanie ogólne.
        /// </summary>
        /// <param name="cosemPdu">Bajty PDU.</param>
        /// <returns></returns>
        public List<CosemResult> ExecuteFreeRequest(byte[] cosemPdu)
        {
            // There is no try/catch here, so failures reach the caller without being logged. The
            // PDU bytes are wrapped as they are and are not checked.
            List<CosemResult> rv = new List<CosemResult>();

            var result = this.Protocol.DoTransactionRequest(new ByteBuffer(cosemPdu));

            foreach (RequestResult r in result)
            {
                // Members come only from what the protocol decoded out of the responses, because
                // this client built none for the request.
                CosemMember member = r.RequestMember;
                byte[] valueBytes = r.ResponseData == null ? null : r.ResponseData.ToByteArray();
                COSEM_DATA_ACCESS_RESULT? code = r.ResponseStatus;

                CosemResult rvObject = new CosemResult()
                {
                    Member = member,
                    MemberValue = valueBytes,
                    AccessResult = code
                };

                rv.Add(rvObject);
            }

            return rv;
        }
    }
}
