/*
 * Stores a parameter structure in a file as a 4-byte length, a 4-byte Modbus CRC of the payload
 * and the raw structure bytes. Save stamps the program's file version before converting, so the
 * header and CRC cover the stamped bytes. Load checks the length first, then the CRC, then the
 * version.
 */
using GallaRel;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

using CRC;

namespace Velnelor
{
    class Fileparameters
    {
        /// <summary>
        /// Packed as Major*100+Minor, so 1.7 gives 107, the highest version Load accepts.
        /// </summary>
        static Version File_version = new Version(1, 7);

        public static void Save(string Filename, Parameters.TParametersConfig Config)
        {
            // The CRC and the length header are both computed from this byte image, so the bytes
            // written must be exactly this array, stamped with this program's file version.
            Config.Version = Convert.ToUInt32((File_version.Major * 100) + File_version.Minor);
            byte[] Data = Parameters.StructureArrayToByte<Parameters.TParametersConfig>(Config);
            int CRC = 0;

            CRCModbus CRCcheck = new CRCModbus();



            for (int i = 0; i < Data.Length; i++)
            {
                CRC = CRCcheck.CRCCheck(CRC, Data[i]);
            }


            using (FileStream stream = new FileStream(Filename, FileMode.Create))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(Data.Length);
                    writer.Write(CRC);

                    

                    writer.Write(Data);
                }
            }
        }

        /// <summary>
        /// Every failed check throws before Config is assigned, so the caller's structure stays as
        /// it was.
        /// </summary>
        public static void Load(String Filename, ref Parameters.TParametersConfig Config)
        {
            byte[] Data = File.ReadAllBytes(Filename);

            uint File_Length = BitConverter.ToUInt32(Data, 0);
            uint File_CRC = BitConverter.ToUInt32(Data, 4);

            // Takes the first four payload bytes as the file's version; a file shorter than 12
            // bytes makes BitConverter throw before any check.
            uint Version_in_File = BitConverter.ToUInt32(Data, 8);
            uint Version_of_Program = Convert.ToUInt32((File_version.Major * 100) + File_version.Minor);

            // The stored length counts only the payload, so it must equal the file size minus the
            // 8 header bytes.
            if (File_Length != Data.Length - 8) throw (new Exception("file size error"));

            byte[] Payload = new byte[Data.Length - 8];
            Array.Copy(Data, 8, Payload, 0, Payload.Length);

            int CRC = 0;

            CRCModbus CRCcheck = new CRCModbus();
            for (int i = 0; i < Payload.Length; i++)
            {
                CRC = CRCcheck.CRCCheck(CRC, Payload[i]);
            }

            if (CRC != File_CRC) throw (new Exception("CRC error"));

            // Only newer files are rejected: 106 or 107 load, 108 throws.
            if (Version_in_File > Version_of_Program) throw (new Exception("File version error"));


            Config = Parameters.ByteArrayToStructure<Parameters.TParametersConfig>(Payload);
        }


    }
}
