using System;

namespace GallaRel
{
    public class BE_UpdateType
    {
        // Verschillende programmerings fouten
        public enum ProgramError
        {
            Ok, Abort, ProgrammeerError, FileError, NoDevice, Unknown
        }


        // Verschillende  hex programmerings staten
        internal enum HexProgramStatus
        {
            Succes, BusyOk, LineError, DataError, ProgramError
        }


        // Verschillende hex staten
        internal enum HexType : int
        {
            Data = 0, End = 1, Adress = 4, Start = 5
        }


        // 1 regel hex bestand
        internal struct HexData
        {
            public readonly byte DataSize;
            public readonly UInt16 Adress;
            public readonly HexType Type;
            /// <summary>
            /// Always 16 bytes when built by Decoder. Only the first DataSize bytes, at most 16, come
            /// from the record.
            /// </summary>
            public readonly byte[] Data;

            public HexData(byte Size, UInt16 Adr, HexType Typ, byte[] Dat)
            {
                DataSize = Size;
                Adress = Adr;
                Type = Typ;
                Data = Dat;
            }
        }
    }
}
