/*
 * Extends the base protocol with a flag true only for Pruefvorschrift 502 or 503.
 */
using System;

namespace NORDELIX.DORREVAN.STIGG
{
    public class Protocol : Base.Protocol
    {
        public Protocol(Base.Data data, Base.Device device) : base(data, device) { }

        public Boolean MitTemperatur => (Pruefvorschrift == 502) || (Pruefvorschrift == 503);
    }
}
