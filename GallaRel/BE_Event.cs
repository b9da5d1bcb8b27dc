/*
 * Delegates for BE_Device's Removal and Arrival events; Arrival carries the device information.
 */
namespace GallaRel
{
    public class BE_Event
    {
        public delegate void RemovalHandler(object sender);
        public delegate void ArrivalHandler(object sender, BE_SystemType.Information Information);

    }
}
