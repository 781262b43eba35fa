/*
 * Holds one bar of a staff: a list of components tagged with integer positions, the time signature
 * as TimeNotes over TimeBase, a clef, a key and a list of VaInfo records. Components are appended
 * unsorted and are put into ascending Pos order only by SortComponent or Update. GetMaxLength
 * turns the time signature into a length in RESOLUTION units.
 */
using System;
using System.Collections.Generic;

namespace raldalia
{
    public class MusicBar
    {
        public const int RESOLUTION = 960;

        public MusicBar()
        {
            Components = new List<PosComponent>();
            TimeNotes = 0;
            TimeBase = 0;
            Clef = MusicClef.clefG;
            Key = 0;
            Va = new List<VaInfo>();
        }

        public class PosComponent
        {
            public PosComponent(int pos, MusicComponent component)
            {
                Pos = pos;
                Component = component;
            }

            public int Pos { get; set; }

            public MusicComponent Component { get; set; }
        }

        public class VaInfo
        {
            public int Va { get; set; }
            public int From { get; set; }
            public int To { get; set; }            
            public bool Onlyone { get; set; }
            public bool ContinueFrom { get; set; }
            public bool ContinueTo { get; set; }
            public int MaxMin { get; set; }

            public VaInfo()
            {
                Va = 0;
                From = 0;
                To = 0;
                Onlyone = false;
                ContinueFrom = false;
                ContinueTo = false;
                MaxMin = 0;
            }
        }

        /// <summary>
        /// Appends without sorting, so call SortComponent or Update before relying on Pos order.
        /// </summary>
        public void AddComponent(PosComponent pos_component)
        {
            Components.Add(pos_component);
        }

        public void SortComponent()
        {
            // Orders by ascending Pos. List.Sort is unstable, so components with equal Pos keep no
            // guaranteed relative order.
            Components.Sort((x, y) => x.Pos - y.Pos);
        }

        public void RemoveComponent(PosComponent pos_component)
        {
            Components.Remove(pos_component);
        }

        public void Update()
        {
            Components.Sort((x, y) => x.Pos - y.Pos);
        }

        public int GetMaxLength()
        {
            // Multiplying before dividing keeps integer precision. Example: 3/4 gives 960 * 3 / 4
            // = 720, and 4/4 gives 960. TimeBase must be nonzero first, since the constructor
            // leaves it 0.
            return RESOLUTION * TimeNotes / TimeBase;
        }

        public List<PosComponent> Components { get; set; }
        public int No { get; set; }
        public int TimeNotes { get; set; }
        public int TimeBase { get; set; }
        public MusicClef Clef { get; set; }
        public int Key { get; set; }
        public List<VaInfo> Va { get; set; }
    }
}
