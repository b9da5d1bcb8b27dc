/*
 * Event argument types and delegate signatures for reporting a programming run: FinishEventArgs
 * carries the final ProgramError, StatusEventArgs a progress percentage, and the two delegates
 * nested in BE_UpdateEvent take these arguments without a sender parameter.
 */
using System;

namespace GallaRel
{
    public class FinishEventArgs : EventArgs
    {
        private BE_UpdateType.ProgramError _Error;

        public FinishEventArgs(BE_UpdateType.ProgramError Error)
        {
            _Error = Error;
        }

        public BE_UpdateType.ProgramError Error
        {
            get { return _Error; }
        }
    }

     public class StatusEventArgs : EventArgs
    {
        private int _Percent;

        /// <summary>
        /// The value is stored as given, with no check that it lies between 0 and 100.
        /// </summary>
        public StatusEventArgs(int Percent)
        {
            _Percent = Percent;
        }

        public int Percent
        {
            get { return _Percent; }
        }
    }

     public class BE_UpdateEvent
     {
        //////////////////////////////////////////
        ////  programmeren afgerond event /////////
        //////////////////////////////////////////
        public delegate void FinishEventHandler(FinishEventArgs e);

        //////////////////////////////////////////
        ////  programmeren status event //////////
        //////////////////////////////////////////
        public delegate void StatusEventHandler(StatusEventArgs e);
     }
}
