/*
 * Holds the BLE UUID strings for a base, a service and its TX and RX characteristics, plus a
 * second service with its own TX and RX pair, and an MTU size. Guid aliases System.String, so
 * every value is plain text and is never parsed here.
 */
using System;
using Guid = System.String;

namespace NORDELIX.Com
{
    public static class ProteusConsts
    {
        public static readonly Guid Base = "6E400000-C352-11E5-953D-0002A5D5C51B";        
        public static readonly Guid Service = "6E400001-C352-11E5-953D-0002A5D5C51B";
        public static readonly Guid TX							= "6E400002-C352-11E5-953D-0002A5D5C51B";
        public static readonly Guid RX							= "6E400003-C352-11E5-953D-0002A5D5C51B";

        /// <summary>
        /// Second service whose TX and RX follow the same 0001/0002/0003 suffix pattern as the
        /// primary set.
        /// </summary>
        public static readonly Guid AltService = "FFFF0001-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
        public static readonly Guid AltTX							= "FFFF0002-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
        public static readonly Guid AltRX							= "FFFF0003-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
        
        public static readonly int _BLE_PROTEUS_MTU = 246; 
    }
}
