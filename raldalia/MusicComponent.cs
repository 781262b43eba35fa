/*
 * Holds the base data for a note or rest in a bar: type, dots, tuplet count, length, and From and
 * To PosComponent links for tuplet, beam and tie. The copy constructor assigns these links by
 * reference, so a copy points at the same PosComponent objects as its source.
 */
using System;
using System.Linq.Expressions;

namespace raldalia
{
    public class MusicComponent
    {
        /// <summary>
        /// One shared PosComponent with position -1 and no component, the same instance wherever it
        /// is read.
        /// </summary>
        public static MusicBar.PosComponent TERMINATE = new MusicBar.PosComponent(-1, null);

        public MusicComponent()
        {
            Type = MusicType.length1;
            Dot = 0;
            Length = 0;
            TupletCount = 0;
            TupletTo = null;
            TupletFrom = null;
            BeamTo = null;
            BeamFrom = null;
            TieTo = null;
            TieFrom = null;
        }

        public MusicComponent(MusicComponent copy_from)
        {
            Type = copy_from.Type;
            Dot = copy_from.Dot;
            Length = copy_from.Length;
            TupletCount = copy_from.TupletCount;
            TupletTo = copy_from.TupletTo;
            TupletFrom = copy_from.TupletFrom;
            BeamTo = copy_from.BeamTo;
            BeamFrom = copy_from.BeamFrom;
            TieTo = copy_from.TieTo;
            TieFrom = copy_from.TieFrom;
        }

        public MusicType Type { get; set; }
        public int Dot { get; set; }
        public int TupletCount { get; set; }
        public MusicBar.PosComponent TupletFrom { get; set; }
        public MusicBar.PosComponent TupletTo { get; set; }
        public MusicBar.PosComponent BeamFrom { get; set; }
        public MusicBar.PosComponent BeamTo { get; set; }
        public MusicBar.PosComponent TieFrom { get; set; }
        public MusicBar.PosComponent TieTo { get; set; }

        public int Length { get; set; }
    }
}
