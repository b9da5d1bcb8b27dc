/*
 * Describes the device's configuration and live state as nested value types whose marshaled layout
 * follows field order, with RESERVED byte arrays filling gaps, and keeps the current copies in the
 * static Config and State fields. ByteArrayToStructure and StructureArrayToByte convert between
 * raw byte buffers and these structs through the interop marshaler, so field order, field types
 * and SizeConst values fix every offset. Init must be called with an endpoint before
 * USBParametersConfig or USBParametersState are used. It picks their constructor arguments from
 * the device's firmware version.
 */
using System;
using System.Windows.Forms;
using GallaRel;
using System.Runtime;
using System.Runtime.InteropServices;

namespace Velnelor
{
    class Parameters
    {
        /// <summary>
        /// Both stay null until Init assigns them; the type argument selects TParametersConfig or
        /// TParametersState.
        /// </summary>
        public static BE_Parameters<TParametersConfig> USBParametersConfig;
        public static BE_Parameters<TParametersState> USBParametersState;

        /// <summary>
        /// No struct here has a StructLayout attribute, so C# gives them sequential layout with
        /// default packing. The marshaler places fields in declaration order, aligns each to its
        /// natural size, and stores nested structs and ByValArray arrays inline. Traced that way,
        /// this struct marshals to 368 bytes, with every nested struct starting on a boundary its
        /// alignment allows.
        /// </summary>
        [Serializable]
        public struct TParametersConfig
        {

		   public uint   Version;

		   public TDateTimeC DateTime;
		   public TModbus Modbus;
		   public TP123 P123_AV;
		   public TCO2_RV CO2_RV;
		   public TSchedule Schedule;
		   /// <summary>
		   /// Marshaled as 20 inline eight-byte TScheduleProg entries, 160 bytes from offset 32 to
		   /// 191; PtrToStructure fills a new 20-element array.
		   /// </summary>
		   [MarshalAs(UnmanagedType.ByValArray , SizeConst=20)]
           public TScheduleProg[] ScheduleProg;
		   public TExt_Brand Externe_Brand;
		   public TInt_Brand Interne_Brand;
		   public TDouche Douche;
		   public TOpenhaard Openhaard;
		   public TAfzuigkap Afzuigkap;			
		   /// <summary>
		   /// The eight reserved bytes after Afzuigkap bring EWT to offset 224.
		   /// </summary>
		   [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8 )]
           private byte[] RESERVED0;
		   public TEWT EWT;
		   public TVrijekoeling Vrijekoeling;
		   public TCompensatie Compensatie;	
		   public TTemperatuur Temperatuur;
		   public TBypass Bypass;
		   public TVerwarmer Verwarmer;
		   public TVentilatie Ventilatie;
           public TFilter Filter;
		   public TOutputSelect OutputSelect;  
		   public TWaterbattery Waterbattery;
		   public TTemperatuurSensoren TemperatuurSensoren;
		   /// <summary>
		   /// These three bytes and the one-byte RESERVED1 fill offsets 332 to 335, so P123_TV
		   /// starts on a 4-byte boundary at 336.
		   /// </summary>
		   public byte Image_View_Mode;
		   public byte Douche_Ventilation_AV;
           public byte Douche_Ventilation_TV;
		   [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
           private byte[] RESERVED1;
		   /// <summary>
		   /// P123_TV ends at 340, Ijsbeveiliging at 352 and Ventilatie2 at 368; fields added after
		   /// it raise Marshal.SizeOf of the whole struct.
		   /// </summary>
		   public TP123 P123_TV;			
           public TIjsbeveiliging Ijsbeveiliging;
           public TVentilatie2 Ventilatie2;
		   
        };


        [Serializable]
        public struct TFilter
        {
            public uint Days;
        }

        /// <summary>
        /// Marshals to 60 bytes. The five floats take offsets 0 to 19 and the presence bytes 20 to
        /// 24. Three reserved bytes put AnaloogIn1 at 28, then five bytes and three more reserved
        /// put AnaloogOut1 at 40. Four bytes follow, then the two ushorts at 48 and 50 and two
        /// floats ending at 60.
        /// </summary>
        [Serializable]
        public struct THardware
        {
            public float T1;
            public float T2;
            public float T3;
            public float T4;
            public float T5;
            
            public byte T1_Present;
            public byte T2_Present;
            public byte T3_Present;
            public byte T4_Present;
            public byte T5_Present;
            
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;

            public float AnaloogIn1;
            public byte DigitaalIn1;
            public byte DigitaalIn2;
            public byte DrieStanden;
            public byte DrieStandenLed;
            public byte Bypass;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED1;

            public float AnaloogOut1;
            public byte DigitaalOut1;
            public byte DigitaalOut2;

            public byte AfvoerVentilator;
            public byte ToevoerVentilator;

            public ushort AfvoerVentilatorRPM;
            public ushort ToevoerVentilatorRPM;

            public float AVOut;
            public float TVOut;

            
 
        }

        #region TDateTimeC
        /// <summary>
        /// Four bytes in all; TimeZone is signed so it can hold negative values.
        /// </summary>
        [Serializable]
        public struct TDateTimeC
        {
            public sbyte TimeZone;
            public byte AutoDayLightSaving;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private byte[] RESERVED0;
        }
        #endregion

        #region TModbus
        [Serializable]
        public struct TModbus
        {
            public byte Baudrate;
            public byte Parity;
            public byte Stopbit;
            public byte SlaveID;
        }
        #endregion

        #region TP123
        [Serializable]
        public struct TP123
        {
            public byte Stand_1;
            public byte Stand_2;
            public byte Stand_3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            private byte[] RESERVED0;
        }

        #endregion

        #region TCO2_RV
        /// <summary>
        /// The two ushorts land at offsets 4 and 6 after four single bytes, so no padding is needed
        /// and the struct marshals to 12 bytes with 2-byte alignment.
        /// </summary>
        [Serializable]
        public struct TCO2_RV
        {
            public byte Mode;
            public byte RV_Set;
            public byte RV_P;
            public byte RV_I;
            public ushort Co2_MaxPPM;
            public ushort Co2_Set;
            public byte Co2_P;
            public byte Co2_I;
            public byte Extern_min;
            public byte Extern_max;
        }
        #endregion

        #region TSchedule
        /// <summary>
        /// Eight single bytes with no padding; the config holds 20 of these back to back.
        /// </summary>
        [Serializable]
        public struct TScheduleProg
        {
            public byte Mode;
            public byte Days;
            public byte Start_Hours;
            public byte Start_Minute;
            public byte Stop_Hours;
            public byte Stop_Minute;
            public byte Ventilation_AV;
            public byte Ventilation_TV;
        }

        [Serializable]
        public struct TSchedule
        {
            public byte Mode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;
       
        }
        #endregion

        #region TExt_Brand
        [Serializable]
        public struct TExt_Brand
        {
            public byte Mode;
            public byte InputSelect;
            public byte Ventilation_AV;
            public byte Ventilation_TV;
            public byte Bypass;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;
        }
        #endregion

        #region TInt_Brand
        [Serializable]
        public struct TInt_Brand
        {
            public byte T2_Trigger;
            public byte T4_Trigger;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private byte[] RESERVED0;
        }
        #endregion

        #region TDouche
        [Serializable]
        public struct TDouche
        {
            public byte Mode;
            public byte InputSelect;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            private byte[] RESERVED0;
            public byte Nadraaien;
        }
        #endregion

        #region TOpenhaard
        [Serializable]
        public struct TOpenhaard
        {
            public byte Mode;
            public byte InputSelect;
            public byte Ventilation_AV;
            public byte Ventilation_TV;
        }
        #endregion

        #region TAfzuigkap
        [Serializable]
        public struct TAfzuigkap
        {
            public byte Mode;
            public byte InputSelect;
            public byte Ventilation_AV;
            public byte Ventilation_TV;     
        }
        #endregion

        #region TEWT
        /// <summary>
        /// The three reserved bytes after Mode put Min at offset 4 and Max at 8, for 12 bytes.
        /// TVrijekoeling and TIjsbeveiliging open their floats with the same
        /// byte-plus-three-reserved pattern.
        /// </summary>
        [Serializable]
        public struct TEWT
        {
            public byte Mode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;
            public float Min;
            public float Max;      
        }
        #endregion

        #region TVrijekoeling
        /// <summary>
        /// Marshals to 20 bytes: Mode and three reserved bytes, three floats at 4 to 15, then the
        /// four time bytes at 16 to 19.
        /// </summary>
        [Serializable]
        public struct TVrijekoeling
        {
            public byte Mode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;
            public float TStart;
            public float TStop;
            public float TMin;
            public byte Start_Hours;
            public byte Start_Minute; 
            public byte Stop_Hours;
            public byte Stop_Minute; 
        }
        #endregion

        #region TCompensatie
        /// <summary>
        /// The two signed mode bytes and two reserved bytes fill offsets 0 to 3, so the four floats
        /// start at 4; 20 bytes in all.
        /// </summary>
        [Serializable]
        public struct TCompensatie
        {
            public sbyte ZomerMode;
            public sbyte WinterMode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private byte[] RESERVED0;
            public float ZomerStart;
            public float ZomerStop;
            public float WinterStart;
            public float WinterStop;
        }
        #endregion

        #region TBypass
        [Serializable]
        public struct TBypass
        {
            public byte P;
            public byte I;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private byte[] RESERVED0;
        }
        #endregion

        #region TVerwarmer
        /// <summary>
        /// Six setting bytes and two reserved bytes put Voor_Setpoint at offset 8, for 12 bytes.
        /// </summary>
        [Serializable]
        public struct TVerwarmer
        {
            public byte Mode;
            public byte Voor_P;  
            public byte Voor_I; 
            public byte Na_P; 
            public byte Na_I; 
            public byte Nadraaien;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private byte[] RESERVED0;
            public float Voor_Setpoint; 
        }
        #endregion

        #region TVentilatie
        /// <summary>
        /// Four bytes, then floats at 4 and 8: 12 bytes.
        /// </summary>
        [Serializable]
        public struct TVentilatie
        {
            public byte Basis_AV;
            public byte AV_Delay;
            public byte TV_Delay;
            public byte Basis_TV;
            public float Min_AV;
            public float Max_AV;
        }
        #endregion

        #region TVentilatie2
        /// <summary>
        /// Two floats plus eight reserved bytes make 16; this is the last field of
        /// TParametersConfig.
        /// </summary>
        [Serializable]
        public struct TVentilatie2
        {
            public float Min_TV;
            public float Max_TV;        
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            private byte[] RESERVED0;
        }
        #endregion

        #region TOutputSelect
        [Serializable]
        public struct TOutputSelect
        {
            public byte Output1;
            public byte Output2; 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private byte[] RESERVED0;
        }
        #endregion

        #region TWaterbattery
        /// <summary>
        /// Five bytes plus three reserved make 8.
        /// </summary>
        [Serializable]
        public struct TWaterbattery
        {
            public byte Mode;
            public byte Start;
            public byte Vorst_Protection;
            public byte Vorst_Alarm;
            public byte Vorst_P;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;
        }
        #endregion

        #region TTemperatuurSensoren
        /// <summary>
        /// Five flags plus three reserved make 8 bytes, ending at offset 332 inside
        /// TParametersConfig.
        /// </summary>
        public struct TTemperatuurSensoren
        {
            public byte T1_Actief;
            public byte T2_Actief;
            public byte T3_Actief;
            public byte T4_Actief; 
            public byte T5_Actief; 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;
        }
        #endregion

        #region TTemperatuur
        [Serializable]
        public struct TTemperatuur
        {
            public float SetPoint;
        }
        #endregion
        
        #region TIjsbeveiliging
        [Serializable]
        public struct TIjsbeveiliging
        {
            public byte Mode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;
            public float Start;
            public float Stop;
            
        }
        #endregion

        #region TVerwarmerState
        [Serializable]
        public struct TVerwarmerState
        {
            public byte Verwarmer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;
        }
        #endregion
       

        #region DateTimeState
        /// <summary>
        /// Holds nine bytes of fields but marshals to 10: Year is a ushort at offset 6, and the
        /// struct's 2-byte alignment pads after TimeZone at 8. Inside TParametersState the
        /// marshaler adds two more implicit bytes so that Hardware, which needs 4-byte alignment,
        /// starts at offset 12. No RESERVED field shows this padding.
        /// </summary>
        [Serializable]
         public struct DateTimeState
        {
             public byte Hour;
             public byte Minute;
             public byte Second;
             public byte Day;
             public byte DayOfWeek;
             public byte Month;
             public ushort Year;
             public sbyte TimeZone;
            
        }
        #endregion

        #region TP123State
        [Serializable]
        public struct TP123State
        {
            public byte Stand;
            public byte Ventilation_AV;
            public byte Ventilation_TV;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            private byte[] RESERVED0;
            
        }
        #endregion

        #region CO2_RVState
        /// <summary>
        /// Two bytes, then a ushort at offset 2, make 4 bytes with no padding.
        /// </summary>
        [Serializable]
	    public struct TCO2_RVState {
		  public byte Ventilation;
		  public byte RV_Value;
		  public ushort CO2_Value;
	    }
        #endregion

        #region ScheduleState
        [Serializable]
        public struct TScheduleState
        {
            public byte Programma;
            public byte Ventilation_AV;
            public byte Ventilation_TV;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            private byte[] RESERVED0;

        }
        #endregion

        #region TExt_BrandState
         [Serializable]
        public struct TExt_BrandState
        {
            public byte Actief;
            public byte Ventilation_AV;
            public byte Ventilation_TV;
            public byte Bypass;
            
        }
        #endregion

         #region TInt_BrandState
        [Serializable]
        public struct TInt_BrandState
        {
            public byte Actief;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;
       
        }
        #endregion

        #region TDoucheState
         [Serializable]
        public struct TDoucheState
        {
            public byte Actief;
            public byte Ventilation_AV;
            public byte Ventilation_TV;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            private byte[] RESERVED0;
            
        }
        #endregion

        #region TOpenhaardState
         [Serializable]
        public struct TOpenhaardState
        {
            public byte Actief;
            public byte Ventilation_AV;
            public byte Ventilation_TV;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            private byte[] RESERVED0;
            
        }
        #endregion

        #region TAfzuigkapState
        [Serializable]
        public struct TAfzuigkapState
        {
            public byte Actief;
            public byte Ventilation_AV;
            public byte Ventilation_TV;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            private byte[] RESERVED0;
        }
        #endregion

        #region TIjsbeveiligingState
        [Serializable]
        public struct TIjsbeveiligingState
        {
            public byte State;
            public byte Bypass;
            public byte Ventilation_TV;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            private byte[] RESERVED0;
        }
        #endregion

        #region TEWTState
        [Serializable]
        public struct TEWTState
        {
            public byte Actief;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0; 
        }
        #endregion
        
        #region TVrijekoelingState
        [Serializable]
        public struct TVrijekoelingState
        {
            public byte Actief;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;
        }
        #endregion

        #region TCompensatieState
        [Serializable]
        public struct TCompensatieState
        {
            public sbyte ZCompensatie;
            public sbyte WCompensatie;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private byte[] RESERVED0;
        }
        #endregion

        #region TBypassState
        [Serializable]
        public struct TBypassState
        {
            public byte Bypass;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;
        }
        #endregion


        #region TVentilatieState
        [Serializable]
        public struct TVentilatieState
        {
            public byte Source;
            public byte AV;
            public byte TV;  
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1 )]
            private byte[] RESERVED0;
        }
        #endregion

        #region TWaterBatteryState
        [Serializable]
        public struct TWaterBatteryState
        {
            public byte Dout;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] RESERVED0;
        }
        #endregion

        /// <summary>
        /// Traced with the marshaler's alignment, this struct totals 148 bytes. Hardware takes 12
        /// to 71, then fifteen 4-byte state structs fill 72 to 131. Alarm sits at 132, the two Vent
        /// bytes and RESERVED1 at 136 to 139, Filter_Hours at 140 and WaterBattery at 144.
        /// </summary>
        [Serializable]
        public struct TParametersState
        {
            public DateTimeState DateTime;
            public THardware Hardware; 
            public TP123State P123; 
            public TCO2_RVState CO2_RV; 
            public TScheduleState Schedule; 
            public TExt_BrandState Externe_Brand; 
            public TInt_BrandState Interne_Brand;
            public TDoucheState Douche; 
            public TOpenhaardState Openhaard; 
            public TAfzuigkapState Afzuigkap;
            public TIjsbeveiligingState Ijsbeveiliging;
            public TEWTState EWT;
            public TVrijekoelingState Vrijekoeling;
            public TCompensatieState Compensatie;
            public TBypassState Bypass; 
            public TVerwarmerState Verwarmer;
            public TVentilatieState Ventilatie;
            /// <summary>
            /// Bit field read by the Alarm form, which lists a text for each set bit from 0 to 10.
            /// </summary>
            public uint Alarm;
            public byte VentFromModbus;
            public byte VentFromDisplay;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private byte[] RESERVED1;
            public uint Filter_Hours;    
            public TWaterBatteryState WaterBattery;
        }

        /// <summary>
        /// Shared current copies; the Alarm form reads State directly. Both start as default
        /// structs whose RESERVED and ScheduleProg arrays are null.
        /// </summary>
        public static TParametersConfig Config;
        public static TParametersState State;

        public static bool ResetFilter()
        {
            return true;
        }

        /// <summary>
        /// Pins the array so the garbage collector cannot move it while Marshal.PtrToStructure
        /// reads a new T from its first byte. The array needs at least Marshal.SizeOf(typeof(T))
        /// bytes, and extra bytes are ignored. The result is a separate managed value, so releasing
        /// the pin afterwards leaves it intact. For TParametersState that is 148 bytes, with Alarm
        /// read from bytes 132 to 135 in native byte order.
        /// </summary>
        public static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            T structure = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return structure;
        }

        /// <summary>
        /// Reverse of ByteArrayToStructure. It sizes an unmanaged buffer with Marshal.SizeOf, has
        /// StructureToPtr write the marshaled layout into it, copies that into a new managed array
        /// and frees the buffer. False is passed for fDeleteOld since the freshly allocated buffer
        /// holds no earlier structure to clean up.
        /// </summary>
        public static byte[] StructureArrayToByte<T>(T structure) where T : struct
        {
            int rawsize = Marshal.SizeOf(structure);
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(structure, buffer, false);
            byte[] rawdata = new byte[rawsize];
            Marshal.Copy(buffer, rawdata, 0, rawsize);
            Marshal.FreeHGlobal(buffer);
            
            return rawdata;
        }

        /// <summary>
        /// Builds both parameter objects on the same endpoint, choosing arguments by firmware
        /// version. For the configuration, the last argument rises with firmware: 320 up to 1.0,
        /// 328 for 1.1, 336 for 1.2 and 1.3, 352 for 1.4 to 1.6 and 368 from 1.7 on. For the state
        /// it is 144 up to 1.1 and 148 from 1.2.
        /// </summary>
        public static void Init(BE_Endpoint End)
        {
            // Version compares Major first and then Minor, so 0.9 falls in this branch and 2.0 in
            // the last one.
            if (End.Device.System.Information.Firmware <= new Version(1, 0))
            {
                USBParametersConfig = new BE_Parameters<TParametersConfig>(End, 2, 3, 4, 320);
            }
            else if (End.Device.System.Information.Firmware == new Version(1, 1))
            {
                USBParametersConfig = new BE_Parameters<TParametersConfig>(End, 2, 3, 4, 328);
            }
            else if (End.Device.System.Information.Firmware == new Version(1, 2))
            {
                USBParametersConfig = new BE_Parameters<TParametersConfig>(End, 2, 3, 4, 336);
            }
            else if (End.Device.System.Information.Firmware == new Version(1, 3))
            {
                USBParametersConfig = new BE_Parameters<TParametersConfig>(End, 2, 3, 4, 336);
            }
            else if (End.Device.System.Information.Firmware == new Version(1, 4))
            {
                USBParametersConfig = new BE_Parameters<TParametersConfig>(End, 2, 3, 4, 352);
            }
            else if (End.Device.System.Information.Firmware == new Version(1, 5))
            {
                USBParametersConfig = new BE_Parameters<TParametersConfig>(End, 2, 3, 4, 352);
            }
            else if (End.Device.System.Information.Firmware == new Version(1, 6))
            {
                USBParametersConfig = new BE_Parameters<TParametersConfig>(End, 2, 3, 4, 352);
            }
            else if (End.Device.System.Information.Firmware >= new Version(1, 7))
            {
                USBParametersConfig = new BE_Parameters<TParametersConfig>(End, 2, 3, 4, 368);
            }



            // The state object is chosen separately; 1.0 and 1.1 get the same arguments, and only
            // 1.2 and newer differ.
            if (End.Device.System.Information.Firmware <= new Version(1, 0))
            {
                USBParametersState = new BE_Parameters<TParametersState>(End, 1, 144);
            }
            else if (End.Device.System.Information.Firmware == new Version(1, 1))
            {
                USBParametersState = new BE_Parameters<TParametersState>(End, 1, 144);
            }
            else if (End.Device.System.Information.Firmware >= new Version(1, 2))
            {
                USBParametersState = new BE_Parameters<TParametersState>(End, 1, 148);
            }
        }

      
    }
}
