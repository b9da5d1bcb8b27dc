/*
 * Reads a two-part version number from firmware given as the bytes of an ASCII hex file. Each
 * overload splits the text into lines, decodes them one by one with BE_UpdateHex.Decoder, and
 * tracks the upper address from type 4 records. The version is read from the first data record
 * that starts exactly at a target address. The first overload puts that target 4096 past the first
 * data record, and the second takes it from the caller. V is only set when true is returned.
 */
using System;
using System.Text;

namespace GallaRel
{
    public class BE_Version
    {
        /// <summary>
        /// Returns false when a record fails its checksum, when an end record comes first, or when
        /// the lines run out; unreadable hex throws from Decoder instead.
        /// </summary>
        static public bool Get(ref Version V, byte[] Hexd)
        {
            ////////////////////////////////////////////
            ////  Hexfile bestanden omzetten naar   ////
            ////  een array van Strings             ////
            ////////////////////////////////////////////

            uint Adress = 0;
            bool Version_Flag = true;
            UInt32 Version_Address = 0;

            String Hexs = System.Text.Encoding.ASCII.GetString(Hexd);
            string[] Lines = Hexs.Split('\n');
            // The element after the last '\n' is dropped, so text that does not end in a newline
            // loses its final line; empty input leaves no lines and gives false.
            Array.Resize<string>(ref Lines, Lines.Length - 1);

            // A trailing '\r' (CRLF line ends) is removed from each line.
            for (int Count = 0; Count < Lines.Length; Count++)
            {
                    ////////////////////////////////////////////
                    ////     ! Laatste teken verwijderen!   ////
                    ////////////////////////////////////////////
                    Lines[Count] = Lines[Count].TrimEnd('\r');
            }

            // Records of other types, such as start records, pass through the loop without effect.
            for (int C = 0; C < Lines.Length; C++)
            {
                    BE_UpdateType.HexData Hex = new BE_UpdateType.HexData();
                    ////////////////////////////////////////////////
                    ////    inlezen hex file   != return error  ////
                    ////////////////////////////////////////////////
                    if (BE_UpdateHex.Decoder(ref Hex, Lines[C]) == false)
                    {
                        // hexfile error
                        return false;
                    }

                    ////////////////////////////////////////////////
                    ////   procedure bij adres wijziging        ////
                    ////////////////////////////////////////////////
                    if (Hex.Type == BE_UpdateType.HexType.Adress)
                    {

                        // The two data bytes form the upper 16 address bits: data 00 01 gives
                        // 0x00010000, which is added to each later record's 16-bit address.
                        Adress = (uint)Hex.Data[0] << 8 | Hex.Data[1];
                        Adress = Adress << 16;
                    }

                    ////////////////////////////////////////////////
                    ////   procedure bij Data                   ////
                    ////////////////////////////////////////////////
                    else if (Hex.Type == BE_UpdateType.HexType.Data)
                    {

                        if (Version_Flag)
                        {
                            // Only the first data record sets the target, 4096 (0x1000) past its
                            // absolute address; for example, a first record at 0x0800 makes the
                            // target 0x1800.
                            Version_Address = Adress + Hex.Adress + 4096u;
                            Version_Flag = false;
                        }
                        // The target must be the start of a record; a target that falls inside a
                        // record is not found.
                        if (Version_Address == (Adress + Hex.Adress))
                        {
                            // Keeps the low 16 bits of the little-endian word, so only Data[0] and
                            // Data[1] count: bytes D2 04 give 1234.
                            UInt32 Myversion = 0x0000FFFF & BitConverter.ToUInt32(Hex.Data, 0);
                            // Splits the number into hundreds and remainder: 1234 becomes major 12
                            // and minor 34.
                            V = new Version((int)(Myversion / 100), (int)Myversion - (int)((Myversion / 100) * 100));
                            return true;
                        }
                    }

                    ////////////////////////////////////////////////
                    ////   procedure bij einde(:00000001FF)     ////
                    ////////////////////////////////////////////////
                    else if (Hex.Type == BE_UpdateType.HexType.End)
                    {
                        // End of file
                        return false;
                    }
                }
             return false;              
        }


        /// <summary>
        /// Works like the first overload, but Adress is the absolute address the version record
        /// must start at. It is compared with XAdress plus the record's own address.
        /// </summary>
        static public bool Get(ref Version V, byte[] Hexd, uint Adress)
        {
            ////////////////////////////////////////////
            ////  Hexfile bestanden omzetten naar   ////
            ////  een array van Strings             ////
            ////////////////////////////////////////////

            uint XAdress = 0;

            // Same line preparation as the other overload: the element after the last '\n' is
            // dropped and a trailing '\r' is cut from each line.
            String Hexs = System.Text.Encoding.ASCII.GetString(Hexd);
            string[] Lines = Hexs.Split('\n');
            Array.Resize<string>(ref Lines, Lines.Length - 1);

            for (int Count = 0; Count < Lines.Length; Count++)
            {
                    ////////////////////////////////////////////
                    ////     ! Laatste teken verwijderen!   ////
                    ////////////////////////////////////////////
                    Lines[Count] = Lines[Count].TrimEnd('\r');
            }

            for (int C = 0; C < Lines.Length; C++)
            {
                    BE_UpdateType.HexData Hex = new BE_UpdateType.HexData();
                    ////////////////////////////////////////////////
                    ////    inlezen hex file   != return error  ////
                    ////////////////////////////////////////////////
                    if (BE_UpdateHex.Decoder(ref Hex, Lines[C]) == false)
                    {
                        // hexfile error
                        return false;
                    }

                    ////////////////////////////////////////////////
                    ////   procedure bij adres wijziging        ////
                    ////////////////////////////////////////////////
                    if (Hex.Type == BE_UpdateType.HexType.Adress)
                    {

                        // XAdress holds the upper 16 bits from the latest type 4 record and starts
                        // at zero, so addresses below 0x10000 match without any such record.
                        XAdress = (uint)Hex.Data[0] << 8 | Hex.Data[1];
                        XAdress = XAdress << 16;
                    }

                    ////////////////////////////////////////////////
                    ////   procedure bij Data                   ////
                    ////////////////////////////////////////////////
                    else if (Hex.Type == BE_UpdateType.HexType.Data)
                    {
                        if (Adress == (XAdress + Hex.Adress))
                        {
                            // Same decoding as the first overload: the low two data bytes, split
                            // by 100 into major and minor.
                            UInt32  Myversion = 0x0000FFFF & BitConverter.ToUInt32(Hex.Data, 0);
                            V = new Version((int)(Myversion / 100), (int)Myversion - (int)((Myversion / 100) * 100));
                            return true;
                        }
                    }

                    ////////////////////////////////////////////////
                    ////   procedure bij einde(:00000001FF)     ////
                    ////////////////////////////////////////////////
                    else if (Hex.Type == BE_UpdateType.HexType.End)
                    {
                        // End of file
                        return false;
                    }
                }
             return false;              
        }
    }
}
