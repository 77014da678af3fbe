/*
 * Turns raw message bytes into typed message objects, and typed objects into XML text for
 * diagnostics. Factory picks an empty object from a tag byte, and that object's own Parse then
 * fills it from a buffer. TryConvertToXml chains the two: it reads the first byte, asks Factory
 * for the object, parses the whole array and passes the result to MySerialize. MySerialize matches
 * the exact runtime type to a concrete class before serializing. TryGenerateRequestForNextBlock
 * turns a block number in a get reply into the request for the next block.
 */
using ElneLio;
using CosemDlmsUtilities.CosemTypes;
using System;
using System.Xml.Serialization;
using static DlmsAPI.DlmsAPDU.InitiateRequest;

namespace DlmsAPI.DlmsAPDU
{
    /// <summary>
    /// Maps a PDU tag to an empty message object and turns messages into XML for diagnostics.
    /// </summary>
    public class ApduFactory
    {
        /// <summary>
        /// Returns a new, unfilled object on every call. The caller must then call Parse with a
        /// buffer that starts at the tag byte, because each Parse reads the tag again and checks it
        /// (ActionRequest, for example, throws InvalidEnumArgumentException on a mismatch).
        /// </summary>
        public static IDlmsApdu Factory(PDU tag)
        {
            switch (tag)
            {
                case PDU.initiateRequest:
                    return new InitiateRequest();
                case PDU.initiateResponse:
                    return new InitiateResponse();
                case PDU.aarq:
                    return new AssociationRequest();
                case PDU.aare:
                    return new AssociationResponse();
                case PDU.confirmedServiceError:
                    return new ConfirmedServiceError();
                case PDU.getRequest:
                    return new GetRequest();
                case PDU.getResponse:
                    return new GetResponse();
                case PDU.setRequest:
                    return new SetRequest();
                case PDU.setResponse:
                    return new SetResponse();
                case PDU.actionRequest:
                    return new ActionRequest();
                case PDU.actionResponse:
                    return new ActionResponse();
                case PDU.rlrq:
                    return new ReleaseRequest();
                case PDU.rlre:
                    return new ReleaseResponse();
                case PDU.exceptionResponse:
                    return new ExceptionResponse();
                // All six glo tags share one class, so which of them arrived is not recorded by
                // the choice of object.
                case PDU.glo_getRequest:
                case PDU.glo_setRequest:
                case PDU.glo_actionRequest:
                case PDU.glo_getResponse:
                case PDU.glo_setResponse:
                case PDU.glo_actionResponse:
                    return new GloCiphering();
                case PDU.general_glo_ciphering:
                    return new GeneralGloCiphering();

                default:
                    // Any tag not listed here cannot be parsed; a new message type must be added
                    // both here and in MySerialize.
                    throw new NotSupportedException("Nierozpoznany typ ramki PDU: " + tag);
            }
        }

        /// <summary>
        /// Casts to the concrete type so the serializer uses that class's own XML layout; errors
        /// come back as the message text instead of throwing.
        /// </summary>
        public static string MySerialize(IDlmsApdu pdu)
        {
            try
            {
                // The comparison uses exact type equality, so a subclass of a listed type matches
                // none of the branches and falls through to the throw at the end.
                Type type = pdu.GetType();

                if (type == typeof(ActionRequest))
                    return XmlHelper.Serialize((ActionRequest)pdu);

                if (type == typeof(ActionResponse))
                    return XmlHelper.Serialize((ActionResponse)pdu);

                if (type == typeof(AssociationRequest))
                    return XmlHelper.Serialize((AssociationRequest)pdu);

                if (type == typeof(AssociationResponse))
                    return XmlHelper.Serialize((AssociationResponse)pdu);

                if (type == typeof(ConfirmedServiceError))
                    return XmlHelper.Serialize((ConfirmedServiceError)pdu);

                if (type == typeof(GetRequest))
                    return XmlHelper.Serialize((GetRequest)pdu);

                if (type == typeof(GetRequestNormal))
                    return XmlHelper.Serialize((GetRequestNormal)pdu);

                if (type == typeof(GetResponse))
                    return XmlHelper.Serialize((GetResponse)pdu);

                if (type == typeof(GetResponseNormal))
                    return XmlHelper.Serialize((GetResponseNormal)pdu);

                if (type == typeof(SetRequest))
                    return XmlHelper.Serialize((SetRequest)pdu);

                if (type == typeof(SetResponse))
                    return XmlHelper.Serialize((SetResponse)pdu);

                if (type == typeof(ReleaseRequest))
                    return XmlHelper.Serialize((ReleaseRequest)pdu);

                if (type == typeof(ReleaseResponse))
                    return XmlHelper.Serialize((ReleaseResponse)pdu);

                if (type == typeof(ExceptionResponse))
                    return XmlHelper.Serialize((ExceptionResponse)pdu);

                if (type == typeof(InitiateResponse))
                    return XmlHelper.Serialize((InitiateResponse)pdu);

                if (type == typeof(InitiateRequest))
                    return XmlHelper.Serialize((InitiateRequest)pdu);

                if (type == typeof(GloCiphering))
                    return XmlHelper.Serialize((GloCiphering)pdu);

                if (type == typeof(GeneralGloCiphering))
                    return XmlHelper.Serialize((GeneralGloCiphering)pdu);

                // The catch turns this into a return value. For an unlisted type the caller gets
                // the type's full name as the "XML" string.
                throw new NotImplementedException(type.FullName);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Overload resolution decides which MySerialize runs. An argument whose static type is a
        /// concrete class, such as ActionRequest, binds here with T = ActionRequest. An argument
        /// typed as IDlmsApdu binds to the non-generic overload. This overload has no try/catch, so
        /// serializer exceptions reach the caller.
        /// </summary>
        public static string MySerialize<T>(T pdu)
        {
            return XmlHelper.Serialize(pdu);
        }

        /// <summary>
        /// D8 ContinueAvilable
        /// </summary>
        public static IDlmsApdu TryGenerateRequestForNextBlock(IDlmsApdu responseApdu, byte invokeIdAndPriority)
        {
            // Only a get reply can carry a block number; any other message gives null, which means
            // no follow-up request.
            if (!(responseApdu is GetResponse))
                return null;
            // The follow-up request reuses the block number from the reply unchanged, together
            // with the invoke id and priority byte the caller supplies. A null block number
            // produces a null result.
            var blockNumber = ((GetResponse)responseApdu).GetBlockNumber();
            if (blockNumber != null)
            {
                return new GetRequestNext
                {
                    BlockNumber = (uint)blockNumber,
                    InvokeIdAndPriority = invokeIdAndPriority
                };
            }
            else
                return null;
        }

        public static string TryConvertToXml(byte[] data)
        {
            string dataInXml = "";
            try
            {
                // The first byte selects the parser. Empty input, an unknown tag or a parse error
                // all give an empty string, because every exception is swallowed.
                var pdu = Factory((PDU)data[0]);
                // The buffer covers the whole array, tag included, because Parse reads and checks
                // the tag itself.
                pdu.Parse(new ByteBuffer(data));
                // Serialization failures don't reach the catch below. MySerialize returns the
                // exception message as text, so only Factory or Parse errors, or empty input,
                // leave the result empty.
                dataInXml = MySerialize(pdu);
            }
            catch { }
            return dataInXml;
        }
    }
}
