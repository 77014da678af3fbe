using System;

namespace DlmsAPI.Client
{

    /// <summary>
    /// One result per requested attribute or method, returned by the DlmsClient calls.
    /// </summary>
    public class CosemResult
    {
        /// <summary>
        /// Zapytany atrybut lub metoda.
        /// </summary>
        public CosemDlmsUtilities.CosemMember Member { get; set; }

        /// <summary>
        /// Wartość zapytanego atrybutu lub metody (odpowiedź odczytu: dane, odpowiedź metody: zwracane dane)
        /// </summary>
        public byte[] MemberValue { get; set; }

        /// <summary>
        /// Otrzymana odpowiedź w postaci surowev (slabo spraasowane) dane
        /// </summary>
        public byte[] ResponseData { get; set; }
        

        /// <summary>
        /// Wynik żądania odczytu atrybutu
        /// </summary>
        public COSEM_DATA_ACCESS_RESULT? AccessResult { get; set; }

        /// <summary>
        /// Zwracane stringi do LOGow z systemu
        /// </summary>
        /// <returns>string z wartościami Cosem</returns>
        public override String ToString()
        {
            string obis = this.Member == null ? "null" : this.Member.ToString();
            // Hex with the dashes removed, e.g. {0x01,0xAB} gives "01AB".
            string value = "value=" + (this.MemberValue == null ? "null" : BitConverter.ToString(this.MemberValue).Replace("-", ""));

            string rv = obis + ";";
            rv += value + ";";

            // The access result is added only when present, so log lines differ in field count.
            if (AccessResult!=null)
            {
                rv += AccessResult.ToString()+ ";";
            }

            return rv;
        }
    }
}
