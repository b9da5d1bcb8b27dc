/*
 * Sends system commands to the device over endpoint 2: reboot into a chosen mode, read identity
 * and version data, and set or read the clock. Each request puts its command byte first, and each
 * reply read must echo that byte at index 0 or BE_RecieveException is thrown. Each method takes
 * the shared endpoint mutex with Open before a try and releases it in a finally, so one exchange
 * runs at a time. GetInformation also stores its result in Information, which BE_Device passes to
 * Arrival handlers and BE_Update reads to decide whether a reboot is needed.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace GallaRel
{
    /// <summary>
    /// GallaRel module to control GallaRel device
    /// </summary>
    public class BE_System
    {
        /// <summary>
        /// reference to the USB device
        /// </summary>
        public BE_Device Device { get; internal set; }

        /// <summary>
        /// Command to let the system reboot
        /// </summary>
        /// <param name="Mode">Mode to let the system boot in (Firmware / Bootloader)</param>
        public void Reboot(BE_SystemType.RunningMode Mode)
        {
            // Open takes the shared endpoint mutex and throws if no device is attached, so it
            // stays outside the try and the finally below only releases what was taken.
            Device.Endpoints[2].Open();
            try
            {
                // Only the request is written; no reply is read.
                byte[] BW = new byte[2];

                BW[0] = 0xFE;
                // Convert.ToByte on the enum gives its numeric value: 1 for Firmware, 2 for
                // Bootloader.
                BW[1] = Convert.ToByte(Mode);

                Device.Endpoints[2].Write(BW);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                Device.Endpoints[2].Close();
            }
        }

        /// <summary>
        /// Holds the last retrieved device information
        /// </summary>
        public BE_SystemType.Information Information = new BE_SystemType.Information();
        
        /// <summary>
        /// Retreives the systems information
        /// </summary>
        internal BE_SystemType.Information GetInformation()
        {
            // A fresh struct is filled and copied into the Information field only after the whole
            // exchange succeeds, so a failed read leaves the previous data in place.
            BE_SystemType.Information Information = new BE_SystemType.Information();

            Device.Endpoints[2].Open();
            try
            {
                byte[] BW = new byte[1];

                BW[0] = 0xFF;

                Device.Endpoints[2].Write(BW);

                byte[] BR = Device.Endpoints[2].Read();

                if (BW[0] != BR[0])
                {
                    throw new BE_RecieveException();
                }

                // Enum.Parse of a numeric string accepts any byte, including values RunningMode
                // does not name.
                Information.Mode = (BE_SystemType.RunningMode)Enum.Parse(typeof(BE_SystemType.RunningMode), BR[1].ToString());

                // Versions are integers scaled by 100: a raw 205 gives major 205 / 100 = 2 and
                // minor 205 - 200 = 5, so Version 2.5.
                UInt32 _Version = BitConverter.ToUInt32(BR, 6);
                Information.Hardware = new Version((int)(_Version / 100), (int)(_Version - ((_Version / 100) * 100)));

                _Version = BitConverter.ToUInt32(BR, 10);
                Information.Bootloader = new Version((int)(_Version / 100), (int)(_Version - ((_Version / 100) * 100)));

                // Bytes 14 to 17 pack three fields: the low 16 bits are the firmware version, bits
                // 16 to 23 the FirmwareID, and bit 31 the beta flag.
                _Version = 0x0000FFFF & BitConverter.ToUInt32(BR, 14);
                Information.Firmware = new Version((int)(_Version / 100), (int)(_Version - ((_Version / 100) * 100)));

                // Example: a word 0x8003012C gives version 0x012C = 300, so 3.0, FirmwareID 3 and
                // type Beta.
                _Version = 0x00FF0000 & BitConverter.ToUInt32(BR, 14);
                Information.FirmwareID = (_Version >> 16);

                _Version = 0x80000000 & BitConverter.ToUInt32(BR, 14);
                if (_Version == 0x80000000)
                {
                    Information.FirmwareVersionType = BE_SystemType.VersionType.Beta;
                }
                else
                {
                    Information.FirmwareVersionType = BE_SystemType.VersionType.Release;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                Device.Endpoints[2].Close();
            }

            // Set only on success; BE_Device's removal handler sets it false again.
            Information.Connected = true;

            this.Information = Information;

            return Information;
        }

        /// <summary>
        /// Update the date / time (Local)
        /// </summary>
        /// <param name="DT">New local time / date</param>
        public void SetDateTimeLocal(DateTime DT)
        {
            // ToUniversalTime treats an Unspecified kind as local time and leaves a Utc value
            // unchanged.
            SetDateTimeUTC(DT.ToUniversalTime());
        }

        /// <summary>
        /// Update the date / time (UTC)
        /// </summary>
        /// <param name="DT">New UTC time / date</param>
        public void SetDateTimeUTC(DateTime DT)
        {
            Device.Endpoints[2].Open();
            try
            {
                // 34-byte request: command 0xFD, sub-command 1 for set, then eight 32-bit fields
                // from offset 2 in steps of 4: second, minute, hour, day, day of week, day of
                // year, month, year.
                byte[] BW = new byte[0x22];
                UInt32 _Time;
                byte[] _Buffer;

                BW[0] = 0xFD;
                BW[1] = 0x01;

                _Time = (UInt32)DT.Second;
                _Buffer = BitConverter.GetBytes(_Time);
                System.Array.Copy(_Buffer, 0, BW, 2, 4);

                _Time = (UInt32)DT.Minute;
                _Buffer = BitConverter.GetBytes(_Time);
                System.Array.Copy(_Buffer, 0, BW, 6, 4);

                _Time = (UInt32)DT.Hour;
                _Buffer = BitConverter.GetBytes(_Time);
                System.Array.Copy(_Buffer, 0, BW, 10, 4);

                _Time = (UInt32)DT.Day;
                _Buffer = BitConverter.GetBytes(_Time);
                System.Array.Copy(_Buffer, 0, BW, 14, 4);

                // DayOfWeek casts to 0 for Sunday through 6 for Saturday.
                _Time = (UInt32)DT.DayOfWeek;
                _Buffer = BitConverter.GetBytes(_Time);
                System.Array.Copy(_Buffer, 0, BW, 18, 4);

                _Time = (UInt32)DT.DayOfYear;
                _Buffer = BitConverter.GetBytes(_Time);
                System.Array.Copy(_Buffer, 0, BW, 22, 4);

                _Time = (UInt32)DT.Month;
                _Buffer = BitConverter.GetBytes(_Time);
                System.Array.Copy(_Buffer, 0, BW, 26, 4);

                _Time = (UInt32)DT.Year;
                _Buffer = BitConverter.GetBytes(_Time);
                System.Array.Copy(_Buffer, 0, BW, 30, 4);

                Device.Endpoints[2].Write(BW);

                byte[] BR = Device.Endpoints[2].Read();

                if (BW[0] != BR[0])
                {
                    throw new BE_RecieveException();
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                Device.Endpoints[2].Close();
            }
        }

        /// <summary>
        /// Retrieve the system's date / time (Local)
        /// </summary>
        /// <returns>System time</returns>
        public DateTime GetDateTimeLocal()
        {
            // The value read back has Unspecified kind, which ToLocalTime treats as UTC.
            return GetDateTimeUTC().ToLocalTime();
        }

        /// <summary>
        /// Retrieve the system's date / time (UTC)
        /// </summary>
        /// <returns>System time</returns>
        public DateTime GetDateTimeUTC()
        {
            DateTime DT;
            Device.Endpoints[2].Open();
            try
            {
                byte[] BW = new byte[2];

                BW[0] = 0xFD;
                // Sub-command 0 reads the clock; the reply uses the same field offsets as the set
                // request.
                BW[1] = 0x00;

                Device.Endpoints[2].Write(BW);

                byte[] BR = Device.Endpoints[2].Read();

                if (BW[0] != BR[0])
                {
                    throw new BE_RecieveException();
                }

                // The day-of-week and day-of-year fields at 18 and 22 are not used; out-of-range
                // values make this constructor throw ArgumentOutOfRangeException, rethrown after
                // the finally releases the mutex.
                DT = new DateTime(
                                        (int)BitConverter.ToUInt32(BR, 30),
                                        (int)BitConverter.ToUInt32(BR, 26),
                                        (int)BitConverter.ToUInt32(BR, 14),
                                        (int)BitConverter.ToUInt32(BR, 10),
                                        (int)BitConverter.ToUInt32(BR, 6),
                                        (int)BitConverter.ToUInt32(BR, 2)
                                 );
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                Device.Endpoints[2].Close();
            }

            return DT;
        }
    }
}
