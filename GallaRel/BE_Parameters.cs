/*
 * Moves a struct T to and from the device as raw bytes over one endpoint, using up to three
 * command addresses given at construction: read, write and save. Read and Write split the
 * marshalled struct into chunks of at most 48 bytes. Each chunk is a request carrying the address,
 * the chunk length and a 16-bit offset, and each reply must echo the address in its first byte.
 * Save sends one short command. Every exchange holds the endpoint's Open/Close mutex for its whole
 * run, and bytes map to fields by T's marshalled layout.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace GallaRel
{
    /// <summary>
    /// Parameters access module
    /// </summary>
    public class BE_Parameters<T> where T : struct
    {
        /// <summary>
        /// Upper bound, in bytes, on how much of the struct Read and Write transfer; the smaller of
        /// this and Marshal.SizeOf(T) is used, and every constructor rejects zero or less.
        /// </summary>
        private readonly int Maximaal;

        /// <summary>
        /// Pins the array so its address cannot move while the marshaller reads T from it; the
        /// array must hold at least Marshal.SizeOf(T) bytes, which Read ensures by sizing its
        /// buffer exactly.
        /// </summary>
        private T ByteArrayToStructure(byte[] bytes)
        {
            GCHandle Handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            T Structure = (T)Marshal.PtrToStructure(Handle.AddrOfPinnedObject(), typeof(T));
            Handle.Free();
            return Structure;
        }

        /// <summary>
        /// Marshals the struct into fresh unmanaged memory and copies it out as Marshal.SizeOf
        /// bytes; false is passed because the new block holds no earlier structure to release.
        /// </summary>
        private byte[] StructureArrayToByte(T Structure)
        {
            int len = Marshal.SizeOf(Structure);
            IntPtr Handle = Marshal.AllocHGlobal(len);
            Marshal.StructureToPtr(Structure, Handle, false);
            byte[] Bytes = new byte[len];
            Marshal.Copy(Handle, Bytes, 0, len);
            Marshal.FreeHGlobal(Handle);
            return Bytes;
        }

        /// <summary>
        /// 0xFF marks an address that was not given, and the matching operation throws on it, so an
        /// address of 0xFF passed explicitly is refused as well.
        /// </summary>
        private readonly byte _ReadA = 0xFF;
        private readonly byte _WriteA = 0xFF;
        private readonly byte _SaveA = 0xFF;

        /// <summary>
        /// Parameter module constructor
        /// </summary>
        public BE_Parameters(BE_Endpoint Endpoint, byte Read_Address, byte Write_Address, byte Save_Address, int Max)
        {
            this.Endpoint = Endpoint;

            _ReadA = Read_Address;
            _WriteA = Write_Address;
            _SaveA = Save_Address;

            if (Max <= 0)
            {
                throw new ArgumentException("Max");
            }
            Maximaal = Max;
        }

        /// <summary>
        /// Parameter module constructor
        /// </summary>
        public BE_Parameters(BE_Endpoint Endpoint, byte Read_Address, byte Write_Address, int Max)
        {
            // Without a save address _SaveA stays 0xFF, so Save throws.
            this.Endpoint = Endpoint;

            _ReadA = Read_Address;
            _WriteA = Write_Address;

            if (Max <= 0)
            {
                throw new ArgumentException("Max");
            }
            Maximaal = Max;
        }

        /// <summary>
        /// Parameter module constructor
        /// </summary>
        public BE_Parameters(BE_Endpoint Endpoint, byte Read_Address, int Max)
        {
            // Only Read works with this constructor; Write and Save throw on their 0xFF addresses.
            this.Endpoint = Endpoint;

            _ReadA = Read_Address;

            if (Max <= 0)
            {
                throw new ArgumentException("Max");
            }
            Maximaal = Max;
        }

        /// <summary>
        /// Reference to the endpoint 
        /// </summary>
        public BE_Endpoint Endpoint { get; private set; }

        /// <summary>
        /// Read parameter data from the connected device
        /// </summary>
        /// <returns>Struct containing Parameters</returns>
        public T Read()
        {
            int Len = Maximaal;
            T Temp = new T();

            byte R;

            if (_ReadA == 0xFF)
            {
                throw new Exception("Unknow read address");
            }

            // Pakket grootte bepalen
            byte[] _Buffer = new byte[Marshal.SizeOf(Temp)];

            if (!Endpoint.Device.IsConnected)
            {
                throw new BE_NoDeviceException();
            }

            try
            {
                Endpoint.Open();

                // Example: a 100-byte T with Max 200 gives Len 100; with Max 60 only the first 60
                // bytes are requested and the rest of the buffer stays zero.
                if (Len > _Buffer.Length)
                    Len = _Buffer.Length;

                // For Len 100 the loop requests 48 bytes at offset 0, 48 at 48 and 4 at 96; a
                // 64-byte reply fits the echoed address plus 48 data bytes.
                for (int i = 0; i < Len; i += 48)
                {
                    // Aanvragen hoeveelheid data vanaf positie
                    byte[] BW = new byte[4];
                    BW[0] = _ReadA;

                    // Aantal bytes opvragen
                    if (Len - i < 48)
                    {
                        R = Convert.ToByte(Len - i);
                    }
                    else
                    {
                        R = 48;
                    }
                    BW[1] = R;

                    // Positie in Byte-Array opvragen
                    byte[] _Offset = BitConverter.GetBytes(Convert.ToUInt16(i));
                    // The offset fills bytes 2 and 3 in BitConverter's machine byte order;
                    // Convert.ToUInt16 throws OverflowException once an offset passes 65535.
                    System.Array.Copy(_Offset, 0, BW, 2, 2);

                    Endpoint.Write(BW);
                    byte[] BR = Endpoint.Read();

                    if (BW[0] != BR[0])
                    {
                        throw new BE_RecieveException();
                    }

                    // Opgevraagde data kopieren naar buffer
                    System.Array.Copy(BR, 1, _Buffer, i, R);
                }
            }
            catch (Exception Ex)
            {
                // Releases the endpoint mutex before the exception goes back to the caller.
                Endpoint.Close();
                throw Ex;
            }
            // Einde
            Endpoint.Close();

            // Conversion runs after Close, so the endpoint is not held while marshalling.
            Temp = this.ByteArrayToStructure(_Buffer);
            return Temp;
        }

        /// <summary>
        /// Write parameter data to connected device
        /// </summary>
        public void Write(T StructData)
        {
            int Len = Maximaal;

            if (_WriteA == 0xFF)
            {
                throw new Exception("Unknow write address");
            }
            
            byte R;

            // Pakket grootte bepalen
            byte[] _Buffer = StructureArrayToByte(StructData);
            if (!Endpoint.Device.IsConnected)
            {
                throw new BE_NoDeviceException();
            }

            try
            {
                Endpoint.Open();

                // Same clamping and 48-byte chunking as Read, but each request carries its data
                // after the 4-byte header, so a full chunk is 52 bytes.
                if (Len > _Buffer.Length)
                    Len = _Buffer.Length;

                for (int i = 0; i < Len; i += 48)
                {
                    // Aantal bytes opvragen
                    if (Len - i < 48)
                    {
                        R = Convert.ToByte(Len - i);
                    }
                    else
                    {
                        R = 48;
                    }

                    // Aanvragen hoeveelheid data vanaf positie
                    byte[] BW = new byte[4 + R];
                    BW[0] = _WriteA;
                    BW[1] = R;

                    // Positie in Byte-Array opvragen
                    byte[] _Offset = BitConverter.GetBytes(Convert.ToUInt16(i));
                    System.Array.Copy(_Offset, 0, BW, 2, 2);

                    // Kopieren bytes naar pakket
                    System.Array.Copy(_Buffer, i, BW, 4, R);

                    Endpoint.Write(BW);
                    byte[] BR = Endpoint.Read();

                    // The reply is only checked for the echoed address; no data is taken from it.
                    if (BW[0] != BR[0])
                    {
                        throw new BE_RecieveException();
                    }
                }
            }
            catch (Exception Ex)
            {
                Endpoint.Close();
                throw Ex;
            }
            // Einde
            Endpoint.Close();
        }

        /// <summary>
        /// Saves the previously written parameter data to the device´s eprom flash
        /// </summary>
        public void Save()
        {
            // Two-byte request of the save address and a zero byte; only the echo is checked.
            if(_SaveA == 0xFF)
            {
                throw new Exception("Unknow save address");
            }
            
            // Open precedes the try, so a missing device throws before the mutex is taken and
            // nothing is released.
            Endpoint.Open();
            try
            {
                byte[] BW = new byte[2];
                BW[0] = _SaveA;

                Endpoint.Write(BW);
                byte[] BR = Endpoint.Read();

                if (BW[0] != BR[0])
                {
                    throw new BE_RecieveException();
                }
            }
            catch (Exception Ex)
            {
                Endpoint.Close();
                throw Ex;
            }
            // Einde
            Endpoint.Close();
        }
    }
}
