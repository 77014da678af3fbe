/*
 * Converts a string of '0' and '1' characters, read as 4-bit binary coded decimal groups, into a
 * decimal value. Groups are taken from the right end, so the last group is the units digit.
 */
using System;
using System.Collections.Generic;
using CosemDlmsUtilities.Properties;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// Binary coded value representation. 
    /// </summary>
    public sealed class BinaryCodedDecimal
    {
        /// <summary>
        /// Converts binary coded decimal string to decimal value.
        /// </summary>
        /// <param name="bcd">String value to be converted.</param>
        /// <returns>Decimal value of given string.</returns>
        public static decimal ConvertBCDStringToDecimal(string bcd)
        {
            decimal retValue = 0;
            decimal power = 1;
            // The length must be a multiple of four, or a FormatException is thrown; an empty
            // string passes and returns 0.
            if (bcd.Length % 4 == 0)
            {
                int stepsNumber = bcd.Length / 4;
                for (int i = 0; i < stepsNumber; i++)
                {
                    //aktualne 4 bity
                    string bits = bcd.Substring(bcd.Length - 4);

                    //k2onwersja 4 bitow na wartiosc dziesietna
                    int iBits = 0;
                    for (int j = 0; j < bits.Length; j++)
                    {
                        if (bits[j] == '1')
                        {
                            // Any character other than '1' counts as a zero bit, so "0101" gives 4
                            // + 1 = 5.
                            iBits = iBits + (int)Math.Pow(2, bits.Length - (j + 1));
                        }
                    }

                    // A group such as "1010" (10) is not a decimal digit.
                    if (iBits > 9)
                    {
                        throw new FormatException(String.Format(Messages.msgWrongBCDString, bcd));
                    }

                    // Group i weighs 10 to the power i.
                    if (i > 0)
                    {
                        power = power * 10;
                    }
                    retValue = retValue + (iBits * power);
                    // Dropping the used group lets the next Substring read the next digit;
                    // "00010010" gives 2, then 1 * 10, so 12.
                    bcd = bcd.Remove(bcd.Length - 4, 4);
                }
            }
            else
            {
                throw new FormatException(String.Format(Messages.msgWrongBCDString, bcd));
            }
            return retValue;
        }
    }
}
