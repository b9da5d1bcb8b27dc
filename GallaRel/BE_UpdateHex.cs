/*
 * Parses Intel HEX style text records, skipping the first character and reading the rest as pairs
 * of hex digits. Verify checks a whole file, Decoder turns one record into a HexData value, and
 * StringToBytes returns the raw bytes. A record is a byte count, two address bytes, a type, the
 * data and a checksum byte.
 */
using System;
using System.Text;

namespace GallaRel
{
    class BE_UpdateHex
    {
        // Verify Hexfile
        internal static bool Verify(string[] Hex)
        {
            try
            {
                // Any exception ends in the catch below and yields false: a non-hex digit, a null
                // array, or an empty line, whose zero-length array makes Line[0] throw.
                for (int Count = 0; Count < Hex.Length; Count++)
                {
                    // Example: ":00000001FF" has 11 characters, so LineLength is 5 and the bytes
                    // are 00 00 00 01 FF.
                    int LineLength = (Hex[Count].Length - 1) / 2;
                    Byte CheckSum = 0;
                    Byte[] Line = new Byte[LineLength];

                    for (int i = 0; i < LineLength; i++)
                    {
                        Line[i] = Byte.Parse(Hex[Count].Substring(i * 2 + 1, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                        // The sum leaves out the last byte, which is the stored checksum, and
                        // wraps modulo 256.
                        if (i < (LineLength - 1)) CheckSum += Line[i];
                    }

                    // check Size
                    // A programming slot holds 21 bytes, so a record carries at most 16 data bytes.
                    if (Line[0] + (1 + 4) != LineLength || Line[0] > 16)
                    {
                       Console.WriteLine("Hex Line Size Error! Line: " + Count);
                       return false;
                    }

                    // check checksum
                    Byte Checksum = Convert.ToByte((1 + (CheckSum ^ 0xff)) & 0xff);
                    // The expected checksum is the two's complement of the sum: for the end record
                    // the sum is 1, 1 XOR 0xFF is 0xFE, plus 1 gives 0xFF, matching the stored
                    // byte.
                    if (Checksum != Line[LineLength - 1])
                    {
                        Console.WriteLine("Hex Line Checksum Error! Line: " + Count);
                        return false;
                    }

                    // check End
                    if ((Count == (Hex.Length - 1)) && ((BE_UpdateType.HexType)Line[3] != BE_UpdateType.HexType.End))
                    {
                        Console.WriteLine("Hex End Error!");
                        return false;
                    }
                }
            }
            catch
            {
                Console.WriteLine("Hex Fatal Error!");
                return false;
            }
            Console.WriteLine("Hex OK");
            return true;
        }


        // Decoder
        internal static bool Decoder(ref BE_UpdateType.HexData Hex, string Line)
        {
            int LineLength = (Line.Length - 1) / 2;
            Byte CheckSum = 0;
            Byte[] line = new Byte[LineLength];

            // Unlike Verify, nothing here is caught, so bad hex digits throw to the caller, and
            // the byte count is not compared with the record length.
            for (int i = 0; i < LineLength; i++)
            {
                line[i] = Byte.Parse(Line.Substring(i * 2 + 1, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                if (i < (LineLength - 1)) CheckSum += line[i];
            }

            // Checksum bepalen
            Byte Checksum = Convert.ToByte((1 + (CheckSum ^ 0xff)) & 0xff);

            // Controle van de Checksum
            if (Checksum == line[LineLength - 1])
            {
                // Data omzetten
                Byte[] Data = new Byte[16];

                // Copies at most 16 data bytes starting after the type byte, so the record must
                // hold that many bytes; the rest of the buffer stays zero.
                for (int Count = 0; Count < line[0] && Count < Data.Length; Count++)
                    Data[Count] = line[Count + 4];

                Hex = new BE_UpdateType.HexData(
                    line[0],                                                   //Size
                    Convert.ToUInt16(line[1] << 8 | line[2]),  //Adress
                    (BE_UpdateType.HexType)Enum.Parse(typeof(BE_UpdateType.HexType), line[3].ToString()), //Type
                    Data); //Data
            }
            else
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns every parsed byte, including count, address, type and checksum, without any
        /// check.
        /// </summary>
        internal static Byte[] StringToBytes(string Line)
        {
                int LineLength = (Line.Length - 1) / 2;
                Byte[] line = new Byte[LineLength];

                for (int i = 0; i < LineLength; i++)
                {
                    line[i] = Byte.Parse(Line.Substring(i * 2 + 1, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                }
            return line;
        }
    }
}
