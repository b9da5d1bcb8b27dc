/*
 * Holds the device's running modes, release kinds and the information snapshot that
 * BE_System.GetInformation decodes from the device reply.
 */
using System;

namespace GallaRel
{
    public class BE_SystemType
    {
        public enum RunningMode
        {
            /// <summary>
            /// These values are the mode byte sent by Reboot and read back by GetInformation.
            /// </summary>
            Firmware = 0x01,
            Bootloader = 0x02
        }

        public enum VersionType
        {
            Release,
            Beta
        }

        /// <summary>
        /// System module Information
        /// </summary>
        public struct Information
        {
            public bool Connected;
            public RunningMode Mode;
            public Version Hardware;
            public Version Bootloader;
            public Version Firmware;
            public UInt32 FirmwareID;
            public VersionType FirmwareVersionType;
        }
    }
}
