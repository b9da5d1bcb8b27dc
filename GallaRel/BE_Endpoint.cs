using System;
using System.Threading;

namespace GallaRel
{
    /// <summary>
    /// GallaRel endpoint class
    /// </summary>
    /// <remarks>
    /// Only endpoints 0 - 2 are enabled by default in GallaRel
    /// </remarks>
    public class BE_Endpoint
    {
        public BE_Device Device { get; internal set; }
        public int Number { get; internal set; }

        /// <summary>
        /// Open the endpoint 
        /// </summary>
        public void Open()
        {
            if (!Device.IsConnected)
            {
                throw new BE_NoDeviceException();
            }

            // One static mutex is shared by every endpoint of every device, so only one exchange
            // runs at a time; it is owned by the thread, so Close must be called on the thread
            // that called Open.
            MTX.WaitOne();
        }

        /// <summary>
        /// Write bytes to the endpoint
        /// </summary>
        public void Write(byte[] buffer)
        {
            Device.Device.Pipes[Convert.ToByte(Number)].Write(buffer);
        }

        /// <summary>
        /// Read endpoint bytes
        /// </summary>
        public byte[] Read()
        {
            // Replies are always returned as a 64-byte buffer, whatever the device actually sent.
            byte[] Buffer = new byte[64];

            // IN pipes are addressed as the endpoint number with bit 7 set, so endpoint 2 becomes
            // 0x82.
            Device.Device.Pipes[Convert.ToByte(Number + 0x80)].Read(Buffer);

            return (Buffer);
        }

        /// <summary>
        /// Close the endpoint (Release)
        /// </summary>
        public void Close()
        {
            MTX.ReleaseMutex();
        }

        /// <summary>
        /// Complete Write Read process of endpoint
        /// </summary>
        /// <param name="ID">Instruction ID</param>
        /// <param name="Write">Data to write (can be null)</param>
        /// <returns>Data reieved or exception error</returns>
        public byte[] CompleteWriteReadProcess(byte ID, byte[] Write)
        {
            return(InternalCompleteWriteReadProcess(ID, Write));
        }

        /// <summary>
        /// Complete write read process of endpoint
        /// </summary>
        /// <param name="ID">Instruction ID</param>
        /// <returns>Data reieved or exception error</returns>
        public byte[] CompleteWriteReadProcess(byte ID)
        {
            return(InternalCompleteWriteReadProcess(ID, null));
        }

        /// <summary>
        /// Complete Write Read process of endpoint
        /// </summary>
        /// <param name="ID">Instruction ID</param>
        /// <param name="WriteD">Data to write (can be null)</param>
        /// <returns>Data reieved or exception error</returns>
        private byte[] InternalCompleteWriteReadProcess(byte ID, byte[] WriteD)
        {
            byte[] BR;

            // Opened outside the try, so a failed Open leaves no mutex to release.
            Open();
            try
            {
                byte[] BW;
                if (WriteD == null)
                {
                    BW = new byte[1];
                    BW[0] = ID;
                }
                else
                {
                    BW = new byte[1 + WriteD.Length];
                    BW[0] = ID;
                    System.Array.Copy(WriteD, 0, BW, 1, WriteD.Length);
                }

                Write(BW);
                byte[] BR_TEMP = Read();

                if (BW[0] != BR_TEMP[0])
                {
                    throw new BE_RecieveException();
                }

                // Read returns 64 bytes, so this branch never runs and the stripped result is
                // always 63 bytes.
                if (BR_TEMP.Length == 1)
                {
                    BR = null;
                }
                else
                {
                    BR = new byte[BR_TEMP.Length -1];

                    System.Array.Copy(BR_TEMP, 1, BR, 0, BR.Length);
                }
            }
            catch (Exception Ex)
            {
                Close();
                throw Ex;
            }

            Close();

            return (BR);
        }

        /// <summary>
        /// Device endpoint mutex (Open / Close)
        /// </summary>
        private static Mutex MTX = new Mutex();

    }
}
