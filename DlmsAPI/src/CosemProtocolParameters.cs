/*
 * Carries connection settings as public settable properties with no validation and no defaults
 * beyond type defaults: client, user name, password and its type, context, two key arrays and an
 * OBIS code.
 */
using CosemDlmsUtilities;

namespace DlmsAPI
{
    public class CosemProtocolParameters
    {
        public COSEM_CLIENT Client { get; set; }
        public string UserName { get; set; }
        public PASSWORD_TYPE PasswordType { get; set; }
        public byte[] Password { get; set; }
        public COSEM_CONTEXT ContexType { get; set; }
        public byte[] UnicastKey { get; set; }
        public byte[] AuthenticationKey { get; set; }
        public CosemObisCode InvocationCounterObis { get; set; }

        public CosemProtocolParameters()
        {
        }
    }
}
