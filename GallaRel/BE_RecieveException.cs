/*
 * Defines two exception types, one for a failed receive and one for a missing device, both
 * deriving from ApplicationException and adding no members of their own. Each offers the usual
 * empty, message, and message-plus-inner constructors, all passing straight to the base class.
 */
using System;

namespace GallaRel
{
    //  Gooi een exception van het type BE_RecieveException
    public class BE_RecieveException : System.ApplicationException 
    {
        public BE_RecieveException() {}
        public BE_RecieveException( string message ) : base( message ) {}
        public BE_RecieveException( string message, Exception inner ) : base( message, inner ) {}

        /// <summary>
        /// Serialization constructor, used when the runtime rebuilds the exception from
        /// SerializationInfo.
        /// </summary>
        protected BE_RecieveException( 
            System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context ) : base( info, context ) {}
     }


    //   Gooi een exception van het type BE_NoDeviceException
    public class BE_NoDeviceException : System.ApplicationException 
    {
        public BE_NoDeviceException() {}
        public BE_NoDeviceException( string message ) : base( message ) {}
        public BE_NoDeviceException( string message, Exception inner ) : base( message, inner ) {}

        protected BE_NoDeviceException( 
            System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context ) : base( info, context ) {}
    }
}
