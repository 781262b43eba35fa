/*
 * One staff of a score: its number, name, instrument kind and ordered list of bars. A new staff
 * starts with an empty name, no bars and instrument Other.
 */
using System.Collections.Generic;

namespace raldalia
{
    public class MusicStaff
    {
        public enum InstrumentType
        {
            Other,
            Drums
        }

        public MusicStaff()
        {
            Name = "";
            Bars = new List<MusicBar>();
            Instrument = InstrumentType.Other;
        }

        public int No { get; set; }
        public string Name { get; set; }
        public List<MusicBar> Bars { get; set; }
        public InstrumentType Instrument { get; set; }
    }
}
