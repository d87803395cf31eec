/*
 * Converts bytes to two-character uppercase hex text and back, and turns a byte into its character
 * for display. Binary2Text sends each nibble through Hex2Ascii, and Text2Binary parses pairs of
 * hex characters.
 */
using System;

namespace BinEditor
{
    public class Utility
    {
        #region Convert Command

        public static string Binary2Text(byte b)
        {
            // The high nibble comes first, so 0x3C gives "3" and then "C".
            string sRtv = Hex2Ascii((byte)((b & 0xF0) >> 4));
            sRtv += Hex2Ascii((byte)(b & 0x0F));
            return sRtv;
        }

        public static string Hex2Ascii(byte b)
        {
            char[] hexChar = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
            // Here b must be in the range 0–15; any larger value is out of the table's range.
            return new string(hexChar[b], 1);
        }

        public static string HexText2Show(byte b)
        {
            return new string(Convert.ToChar(b), 1);
        }
         
        public static byte[] Text2Binary(string txt)
        {
            // Odd-length text gets one extra byte, and its last character is parsed alone, so
            // "ABC" gives 0xAB, 0x0C.
            byte[] bTmp = new byte[txt.Length / 2 + txt.Length % 2];
            char[] cTmp = txt.ToCharArray();
             
            for (int i = 0; i < txt.Length; i += 2)
            {
                string tmp = i + 1 < txt.Length ? cTmp[i].ToString() + cTmp[i + 1].ToString() : cTmp[i].ToString();
                bTmp[i / 2] = System.Byte.Parse(tmp, System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            return bTmp;
        } 
        #endregion 
    }
}
