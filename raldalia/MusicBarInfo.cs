/*
 * Finds which bar holds a position, in ticks or in real time, by binary-searching a list of bar
 * ranges. Each Info is a Start/Length range. The comparer treats a one-unit probe as equal to any
 * range that contains it, so a hit returns the index of the enclosing bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace raldalia
{
    public class MusicBarInfo {
        public List<Info> InTick { get; set; }
        public List<Info> InRealTime { get; set; }
        public MusicBarInfo() {
            this.InTick = new List<Info>();
            this.InRealTime = new List<Info>();
        }
        public int GetBarFromTick(int tick) {
            var p = this.InTick.BinarySearch(new Info() { Start = tick, Length = 1, }, new TickComparer<Info>());
            // A miss gives the insertion index, and the lists must stay sorted by Start. With bars
            // {0,480} and {480,480}, tick 500 hits index 1. Tick 1000 misses with 2, which is
            // clamped to 1. An empty list returns -1.
            if (p < 0) p = ~p;
            if (this.InTick.Count <= p) p = this.InTick.Count - 1;
            return p;
        }
        public int GetBarFromRealTime(int realtime) {
            var p = this.InRealTime.BinarySearch(new Info() { Start = realtime, Length = 1 }, new TickComparer<Info>());
            if (p < 0) p = ~p;
            if (this.InRealTime.Count <= p) p = this.InRealTime.Count - 1;
            return p;
        }
        public class Info {
            public int Start { get; set; }
            public int Length { get; set; }
            public Info() {
                this.Start = 0;
                this.Length = 0;
            }
        }
        private class TickComparer<T> : IComparer<T> {
            public int Compare(T x, T y) {
                var a = x as Info;
                var b = y as Info;
                if (a.Start + a.Length - 1 < b.Start) return -1;
                if (b.Start + b.Length - 1 < a.Start) return 1;
                return 0;
            }
        }
    }
}
