/*
 * Holds a string of '0' and '1' characters as a bit field and converts it to and from byte arrays,
 * with the leftmost character as bit 0 and as the most significant bit of the first byte. Each
 * assignment to Value is validated. Instance methods therefore pass the current string to the
 * static helpers, which return a new string, and then assign the result back to Value. The static
 * helpers also work on plain strings without an instance.
 */
using CosemDlmsUtilities.Properties;
using System;
using System.Collections.Generic;

namespace CosemDlmsUtilities.CosemTypes
{
    public sealed class BitString
    {
        private string _value;
        public string Value
        {
            get { return _value; }
            // Null and any casing of "NULL" pass validation, so Value can hold them. Any other
            // character besides '0' and '1' throws before the field changes.
            set
            {
                if(CheckIfIsBitString(value)){
                    _value = value;
                    return;
                }
                throw new FormatException(
                           string.Format(Messages.msgWrongValue, 
                               string.Format(Messages.msgExpectedVsReceived, 
                                   @"bit string e.g. ""100101001""", 
                                   value?? "null" )));

            }
        }

        public BitString(string bitString)
        {
            Value = bitString;
        }
        
        public BitString(byte[] byteArray)
        {
           // A null array yields null and an empty array yields "". Both are accepted by the
           // setter.
           Value = ConvertFromByteArray(byteArray, false);
        }
        
        public override string ToString()
        {
            return _value;
        }
     
        public bool BitIsOff(int bitNo)
        {
            return !BitIsOn(bitNo);
        }
        public bool BitIsOn(int bitNo)
        {
            return BitIsOn(bitNo, Value);
        }

        public void TurnOnBit(int bitNo)
        {
            Value = TurnOnBit(Value, bitNo);
        }

        public void TurnOffBit(int bitNo)
        {
            Value = TurnOffBit(Value, bitNo);
        }

        public static bool CheckIfIsBitString(string bitString)
        {
            // Null and "NULL" in any case count as valid, so callers can store an absent value.
            if (bitString == null || bitString.ToUpper() == "NULL") return true;
            foreach (var bit in bitString)
            {
                if (bit != '0' && bit != '1') return false;
            }

            return true;
        }

        public static string TurnOnBit(string bitString, int bitNo)
        {
            return TurnOnOffBit(bitString, bitNo, true);
        }
        public static string TurnOffBit(string bitString, int bitNo)
        {
            return TurnOnOffBit(bitString, bitNo, false);
        }

        /// <summary>
        /// Replaces one character at bitNo. An index at or past the end returns the input
        /// unchanged, but a negative index makes Remove throw ArgumentOutOfRangeException.
        /// </summary>
        private static string TurnOnOffBit(string bitString, int bitNo,  bool turnOn)
        {
            if (string.IsNullOrEmpty(bitString)) return bitString;
            if (bitNo >= bitString.Length) return bitString;

            bitString = bitString.Remove(bitNo, 1);
            bitString = bitString.Insert(bitNo, turnOn ? "1" : "0");
            return bitString;
        }

        public static byte[] ConvertToByteArray(string bitString)
        {
            if (bitString == null) return null;
            if(bitString == "") return new byte[0];

            var bitsCount = bitString.Length;
            // The bit count is rounded up to whole bytes, so 9 bits give 2 bytes.
            var bytesCount  = System.Convert.ToInt32( Math.Ceiling( (decimal)bitsCount / (decimal)8 ));
            var bitsCountToPad = bytesCount * 8;

            if (bitsCount != bitsCountToPad)
            {
                // Missing bits are padded with zeros on the right, so "101" becomes "10100000",
                // which is 0xA0 (160).
                bitString = bitString.PadRight(bitsCountToPad, '0');
            }

            var result = new List<byte>();
            
            for (int i=0; i< bytesCount;++i)
            {
                byte aByte = 0;
                var byteAsString = bitString.Substring(8*i, 8);
                for (int b = 7; b >= 0; --b)
                {
                    // Any character other than '0' counts as a set bit.
                    var bit = (byte)(byteAsString[b] == '0' ? 0 : 1);
                    // The character at b has weight 2^(7-b), so the first character of each group
                    // of eight is the most significant bit.
                    aByte += (byte) ((bit) * Math.Pow(2, 7 - b));
                }
                result.Add(aByte);
            }

           return result.ToArray();
        }

        public static string ConvertFromByteArray(byte[] bytes, bool withSpaces)
        {
         if(bytes == null) return null;
         if(bytes.Length == 0) return "";


         // The bytes are reversed first, so BitArray puts the least significant bit of the last
         // byte at index 0. Each bit is prepended, so the string reads from bytes[0]'s most
         // significant bit down to the last byte's least significant bit, matching
         // ConvertToByteArray. For example {0x01, 0x80} gives "0000000110000000".
         var reversedBytes = (byte[])bytes.Clone();
         Array.Reverse(reversedBytes);
         var bits = new System.Collections.BitArray(reversedBytes);
         var bitsString = "";
         for (var i = 0; i < bits.Count; i++)
         {
             var bit = bits.Get(i);
             // A space goes in before every fourth bit, counted from the right, so {0xA0} gives
             // "1010 0000".
             if(withSpaces && i != 0 && (i%4==0))
                 bitsString = " " + bitsString;
             bitsString = bitsString.Insert(0,bit ? "1" : "0");

         }
        return bitsString;
    } 

        public static string PrepareBitString(int bitsCount, bool bitsOn)
        {
            if (bitsCount == 0) return "";
            // A negative count makes PadRight throw ArgumentOutOfRangeException.
            return "".PadRight(bitsCount, bitsOn ? '1' : '0');
        }

        public static bool BitIsOff(int bitNo, string bitString)
        {
            // Null, empty or out-of-range positions count as off, because BitIsOn returns false
            // for them.
            return !BitIsOn(bitNo, bitString);
        }
        
        public static bool BitIsOn(int bitNo, string bitString)
        {
            if (string.IsNullOrEmpty(bitString)) return false;
            if (bitNo >= bitString.Length) return false;
            // Only the character '1' counts as on, so a stored "NULL" reports every bit as off.
            return bitString[bitNo] == '1';
        }
    }
}
