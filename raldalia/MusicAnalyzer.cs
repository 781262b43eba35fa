/*
 * Turns parsed MIDI tracks into a notated score. Analyze lays out the bars from meter and key
 * changes, recording each bar's span in ticks and in real time, then builds one staff per track.
 * For each staff, ReadNotes pairs note-on and note-off events into timed notes, and FindTuplets
 * picks beats whose onsets fit a triplet or quintuplet grid better than the 32nd grid. WriteStaff
 * then merges the notes into chords and writes a single voice of chords and rests, split and tied
 * at bar lines. Head positions, accidentals, stems, beams and octave-sign ranges are then derived
 * per bar from what was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrilaLor;

namespace raldalia
{
    /// <summary>
    /// MIDIの演奏データ(Music)を楽譜(MusicScore)と小節の時間情報(MusicBarInfo)に変換するクラス
    /// </summary>
    public class MusicAnalyzer
    {
        /// <summary>
        /// GRID is the step that every onset and end outside a tuplet is rounded to, and QUARTER is
        /// the beat used to size tuplet windows; if RESOLUTION is 960, GRID is 30 and QUARTER 240.
        /// </summary>
        private const int GRID = MusicBar.RESOLUTION / 32;     // 32分音符
        private const int QUARTER = MusicBar.RESOLUTION / 4;
        /// <summary>
        /// STEM and MIDDLE_LINE are on the YPos scale of half-spaces below the top staff line,
        /// where 0 is the top line and 8 the bottom line, so MIDDLE_LINE is the third line.
        /// </summary>
        private const int STEM = 7;                             // 標準の符幹の長さ(半間)
        private const int MIDDLE_LINE = 4;

        /// <summary>
        /// Entries are letter numbers as in LETTER (C=0 … B=6); WriteHeads takes the first |Key|
        /// entries of one table to build the key signature.
        /// </summary>
        private static readonly int[] SHARP_ORDER = { 3, 0, 4, 1, 5, 2, 6 };   // F C G D A E B
        private static readonly int[] FLAT_ORDER = { 6, 2, 5, 1, 4, 0, 3 };    // B E A D G C F
        private static readonly int[] LETTER = { 0, -1, 1, -1, 2, 3, -1, 4, -1, 5, -1, 6 };  // 白鍵の音名(C=0..B=6)、黒鍵は-1

        /// <summary>
        /// 音符・休符として書ける長さ(長い順)
        /// </summary>
        private static readonly List<Writable> WRITABLES =
            (from MusicType type in Enum.GetValues(typeof(MusicType))
             from dot in new[] { 0, 1, 2 }
             let length = MusicBar.RESOLUTION / (int)type * ((2 << dot) - 1) / (1 << dot)
             where MusicBar.RESOLUTION / (int)type % (1 << dot) == 0
             orderby length descending
             select new Writable { Type = type, Dot = dot, Length = length }).ToList();

        /// <summary>
        /// One entry of WRITABLES: a type with 0, 1 or 2 dots, whose length is base × (2^(dot+1) −
        /// 1) / 2^dot, where base is RESOLUTION divided by the type's value. The where clause drops
        /// dotted forms whose length would not be whole. With a quarter of 240, the quarter entries
        /// are 240, 360 and 420. Split takes the first entry that fits, which is why the list is
        /// ordered longest first.
        /// </summary>
        private class Writable
        {
            public MusicType Type { get; set; }
            public int Dot { get; set; }
            public int Length { get; set; }
        }

        /// <summary>
        /// Start and End are already in score units but not yet rounded to any grid; on drum tracks
        /// Pitch and Drum are replaced from the mapping.
        /// </summary>
        private class RawNote
        {
            public double Start { get; set; }
            public double End { get; set; }
            public int Pitch { get; set; }
            public DrumType Drum { get; set; }
        }

        /// <summary>
        /// 連符にする拍
        /// </summary>
        private class Window
        {
            /// <summary>
            /// A beat of Width units split into Count equal slots of Part units; Members collects
            /// the tuplet pieces written into it so they can be linked once the staff is written.
            /// </summary>
            public int Start { get; set; }
            public int Width { get; set; }
            public int Count { get; set; }
            public int Part { get { return Width / Count; } }
            public List<MusicBar.PosComponent> Members = new List<MusicBar.PosComponent>();

            /// <summary>
            /// The catchment is shifted back by half a slot so an onset goes to its nearest slot:
            /// with Start 0, Width 240 and Count 3 (Part 80), it accepts -40 up to but not
            /// including 200, and 200 or later belongs to the next beat.
            /// </summary>
            public bool Contains(double pos)
            {
                return Start - Part / 2.0 <= pos && pos < Start + Width - Part / 2.0;
            }

            /// <summary>
            /// Rounds to the nearest slot boundary from Start, with halves going up: with Start 0
            /// and Part 80, position 150 gives floor(1.875 + 0.5) = 2, so 160.
            /// </summary>
            public int Snap(double pos)
            {
                return Start + (int)Math.Floor((pos - Start) / Part + 0.5) * Part;
            }
        }

        /// <summary>
        /// 同時に始まる音(和音)
        /// </summary>
        private class Chord
        {
            public int Start { get; set; }
            public int End { get; set; }
            public Window Tuplet { get; set; }
            /// <summary>
            /// The octave shift in semitones set by GetVa (12 or 24 to write lower, -12 to write
            /// higher, 0 for none); WriteChord subtracts it from every pitch.
            /// </summary>
            public int Va { get; set; }
            public List<int> Pitches = new List<int>();
            public List<DrumType> Drums = new List<DrumType>();
        }

        /// <summary>
        /// 書かれた音符(オクターブ記号の計算用)
        /// </summary>
        private class Written
        {
            public int Bar { get; set; }
            public MusicBar.PosComponent Component { get; set; }
            public int Va { get; set; }
        }

        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="music">MIDIファイルから読んだ楽曲</param>
        /// <param name="score">作成する楽譜</param>
        /// <param name="barinfo">作成する小節の時間情報</param>
        /// <param name="mappings">ドラムの割り当て</param>
        public void Analyze(Music music, MusicScore score, MusicBarInfo barinfo, IEnumerable<DrumSettings.DrumMapping> mappings)
        {
            score.Title = music.Title;
            score.Copyright = music.Copyright;
            score.Staffs.Clear();
            barinfo.InTick.Clear();
            barinfo.InRealTime.Clear();

            // 小節
            int lasttick = music.MusicTracks.Select(t => t.Events.Sum(e => e.Delta)).DefaultIfEmpty(0).Max();
            // barstart gets one entry per bar plus the end of the last bar, so barstart[b + 1]
            // exists for every bar index b. The loop condition gives even a file with no events
            // one bar.
            var bars = new List<MusicBar>();
            var barstart = new List<int> { 0 };
            for (int tick = 0; bars.Count == 0 || tick < lasttick; )
            {
                var meter = InForce(music.NotesBases, tick, new KeyValuePair<int, int>(Music.DEFAULT_NOTES, Music.DEFAULT_BASE));
                var bar = new MusicBar { No = bars.Count, TimeNotes = meter.Key, TimeBase = meter.Value, Key = InForce(music.Keys, tick, 0) };
                // Bar length in ticks: TimeUnit ticks per quarter × 4 × TimeNotes / TimeBase, e.g.
                // 480 × 4 × 3 / 4 = 1440 for 3/4. The division comes last, so no intermediate
                // result is truncated.
                int length = music.TimeUnit * 4 * bar.TimeNotes / bar.TimeBase;
                int time = (int)music.TickToTime(tick);
                barinfo.InTick.Add(new MusicBarInfo.Info { Start = tick, Length = length });
                // Both ends go through TickToTime, so the real-time length follows whatever tempo
                // it applies across the bar.
                barinfo.InRealTime.Add(new MusicBarInfo.Info { Start = time, Length = (int)music.TickToTime(tick + length) - time });
                bars.Add(bar);
                // Score-unit bar starts come from GetMaxLength, not from ticks, so they stay on
                // the same RESOLUTION scale that ReadNotes converts notes to.
                barstart.Add(barstart[barstart.Count - 1] + bar.GetMaxLength());
                tick += length;
            }
            // The key with the most sharps or flats; OrderByDescending is stable, so on a tie such
            // as -2 and 2 the earlier bar's key wins.
            score.MaxKey = bars.Select(b => b.Key).OrderByDescending(k => Math.Abs(k)).First();

            // 譜表
            for (int no = 0; no < music.MusicTracks.Count; no++)
            {
                Music.MusicTrack track = music.MusicTracks[no];
                var staff = new MusicStaff { No = no, Name = track.Name };
                // Channel 9 counted from zero is the General MIDI percussion channel; only such
                // tracks get drum mappings.
                staff.Instrument = (track.Channel == 9) ? MusicStaff.InstrumentType.Drums : MusicStaff.InstrumentType.Other;
                bool drums = staff.Instrument == MusicStaff.InstrumentType.Drums;
                List<RawNote> notes = ReadNotes(music, track, drums ? mappings : null);
                // Bass clef for drums, or when more than half the notes lie below MIDI 60: for
                // pitches 48, 40 and 60, 2 × 2 = 4 > 3 gives clefF. A track with no notes gets
                // clefG, because 0 > 0 fails.
                MusicClef clef = (drums || notes.Count(n => n.Pitch < 60) * 2 > notes.Count) ? MusicClef.clefF : MusicClef.clefG;
                foreach (MusicBar bar in bars)
                {
                    // Each staff gets its own MusicBar objects, so components, clefs and octave
                    // signs are not shared between staves.
                    staff.Bars.Add(new MusicBar { No = bar.No, TimeNotes = bar.TimeNotes, TimeBase = bar.TimeBase, Key = bar.Key, Clef = clef });
                }
                WriteStaff(staff, notes, barstart, drums);
                score.Staffs.Add(staff);
            }
        }

        /// <summary>
        /// Returns the value of the last entry at or before tick, or the default when there is
        /// none; it stops at the first later entry, so the list must be in tick order.
        /// </summary>
        private static T InForce<T>(List<KeyValuePair<int, T>> list, int tick, T value)
        {
            foreach (var item in list)
            {
                if (item.Key > tick)
                    break;
                value = item.Value;
            }
            return value;
        }

        /// <summary>
        /// ノートオン・オフの組から音を取り出す(位置は全音符=RESOLUTIONの単位)
        /// </summary>
        private List<RawNote> ReadNotes(Music music, Music.MusicTrack track, IEnumerable<DrumSettings.DrumMapping> mappings)
        {
            var notes = new List<RawNote>();
            var sounding = new Dictionary<int, RawNote>();
            int tick = 0;
            foreach (Music.MusicEvent evt in track.Events)
            {
                tick += evt.Delta;
                // A note-on with velocity 0 counts as a note-off, as MIDI allows; all other event
                // types are skipped.
                bool on = evt.Event == Music.EventType.typeNoteOn && evt.Data[1] != 0;
                if (!on && evt.Event != Music.EventType.typeNoteOn && evt.Event != Music.EventType.typeNoteOff)
                    continue;
                // Notes are matched by channel and note number together, so the same pitch on two
                // channels is tracked separately.
                int key = evt.Channel * 128 + evt.Data[0];
                double pos = tick * (double)QUARTER / music.TimeUnit;
                RawNote note;
                // Any on or off first ends a note already sounding on this key, so a repeated
                // note-on without an off closes the earlier note at the new onset.
                if (sounding.TryGetValue(key, out note))
                {
                    note.End = pos;
                    sounding.Remove(key);
                }
                if (on)
                {
                    note = new RawNote { Start = pos, End = pos, Pitch = evt.Data[0], Drum = DrumType.Circle };
                    sounding.Add(key, note);
                    notes.Add(note);
                }
            }
            // Notes never switched off end at the track's last tick.
            foreach (RawNote note in sounding.Values)
            {
                note.End = tick * (double)QUARTER / music.TimeUnit;
            }

            if (mappings != null)
            {
                // A copy is iterated because unmapped notes are removed inside the loop. A missing
                // mapping or NoteNo -1 drops the note; otherwise it is written at NoteNo with a
                // cross or circle head.
                foreach (RawNote note in notes.ToList())
                {
                    DrumSettings.DrumMapping mapping = mappings.FirstOrDefault(m => m.InstrumentNo == note.Pitch);
                    if (mapping == null || mapping.NoteNo == -1)
                    {
                        notes.Remove(note);
                        continue;
                    }
                    note.Pitch = mapping.NoteNo;
                    note.Drum = (mapping.Type == DrumType.Cross) ? DrumType.Cross : DrumType.Circle;
                }
            }
            return notes;
        }

        /// <summary>
        /// Rounds to the nearest GRID, halves going up; with GRID 30, 80 becomes 90 and 160 becomes
        /// 150.
        /// </summary>
        private static int Snap(double pos)
        {
            return (int)Math.Floor(pos / GRID + 0.5) * GRID;
        }

        /// <summary>
        /// 3連符・5連符の拍を探す
        /// </summary>
        private List<Window> FindTuplets(List<MusicBar> bars, List<int> barstart, List<double> onsets)
        {
            var windows = new List<Window>();
            for (int b = 0; b < bars.Count; b++)
            {
                // Windows start at the bar line and step by their own width. Half-note windows are
                // tried before quarter ones, and any window overlapping one already accepted is
                // skipped, so a half-note triplet wins over tuplets on its two beats.
                foreach (int width in new[] { QUARTER * 2, QUARTER })
                {
                    for (int start = barstart[b]; start + width <= barstart[b + 1]; start += width)
                    {
                        if (windows.Any(w => w.Start < start + width && start < w.Start + w.Width))
                            continue;
                        foreach (int count in (width == QUARTER) ? new[] { 3, 5 } : new[] { 3 })
                        {
                            var window = new Window { Start = start, Width = width, Count = count };
                            List<double> inside = onsets.Where(window.Contains).ToList();
                            // Rejected when the 32nd grid already separates more onsets than there
                            // are slots, or when the onsets do not fall on exactly Count distinct
                            // slots, so every slot needs an onset.
                            if (inside.Select(Snap).Distinct().Count() > count || inside.Select(window.Snap).Distinct().Count() != count)
                                continue;
                            // Kept when the onsets lie closer in total to the slots than to the
                            // 32nd grid: with Part 80 and GRID 30, onsets 0, 80 and 160 have a
                            // slot error of 0 and a grid error of 0 + 10 + 10 = 20. The break
                            // keeps a quarter that is already a triplet from also becoming a
                            // quintuplet.
                            if (inside.Sum(x => Math.Abs(x - window.Snap(x))) < inside.Sum(x => Math.Abs(x - Snap(x))))
                            {
                                windows.Add(window);
                                break;
                            }
                        }
                    }
                }
            }
            return windows;
        }

        /// <summary>
        /// 一つの譜表を書く
        /// </summary>
        private void WriteStaff(MusicStaff staff, List<RawNote> notes, List<int> barstart, bool drums)
        {
            int total = barstart[barstart.Count - 1];
            // Tuplet detection sees only the distinct start positions.
            List<Window> windows = FindTuplets(staff.Bars, barstart, notes.Select(n => n.Start).Distinct().ToList());

            // 和音にまとめる
            var chords = new SortedDictionary<int, Chord>();
            foreach (RawNote note in notes)
            {
                Window window = windows.Find(w => w.Contains(note.Start));
                // Onsets inside a tuplet window snap to its slots; all others snap to the 32nd
                // grid.
                int start = (window != null) ? window.Snap(note.Start) : Snap(note.Start);
                Window inner = windows.Find(w => w.Start <= start && start < w.Start + w.Width);
                // A non-tuplet note whose rounded start still falls inside a window, such as one
                // just past the window's shifted catchment, moves to the window's end, so only
                // tuplet members start inside a tuplet.
                if (window == null && inner != null)
                    start = inner.Start + inner.Width;
                // Notes that round to the end of the last bar or later have no bar to hold them
                // and are dropped.
                if (start >= total)
                    continue;
                Chord chord;
                if (!chords.TryGetValue(start, out chord))
                {
                    chord = new Chord { Start = start, End = start, Tuplet = window };
                    chords.Add(start, chord);
                }
                chord.Tuplet = chord.Tuplet ?? window;
                // A chord lasts until its longest note ends, rounded to the grid, but at least one
                // GRID, so a note shorter than a 32nd still fills a slot.
                chord.End = Math.Max(chord.End, Math.Max(Snap(note.End), start + GRID));
                // Pitches stay ascending and unique, and a duplicate pitch is ignored. Drums is
                // inserted at the same index so each drum type stays paired with its pitch when
                // WriteChord sets head i.
                int index = chord.Pitches.BinarySearch(note.Pitch);
                if (index < 0)
                {
                    chord.Pitches.Insert(~index, note.Pitch);
                    chord.Drums.Insert(~index, note.Drum);
                }
            }

            // 一声部にして書く
            List<Chord> list = chords.Values.ToList();
            var written = new List<Written>();
            int pos = 0;
            for (int i = 0; i < list.Count; i++)
            {
                Chord chord = list[i];
                Window window = chord.Tuplet;
                // Every tuplet slot but the last is exactly one Part long, whatever the notes'
                // lengths. A chord in the last slot lasts at least Part and may run past the
                // window.
                if (window != null && chord.Start + window.Part < window.Start + window.Width)
                    chord.End = chord.Start + window.Part;
                else if (window != null)
                    chord.End = Math.Max(chord.End, chord.Start + window.Part);
                // In a single voice, a chord ends where the next one starts, and the last chord
                // ends at the end of the last bar, so chords never overlap.
                chord.End = Math.Min(chord.End, (i + 1 < list.Count) ? list[i + 1].Start : total);
                // The octave shift is judged with the clef and key of the bar in which the chord
                // starts.
                chord.Va = GetVa(chord, staff.Bars[barstart.FindLastIndex(s => s <= chord.Start)]);

                // pos is where the previous chord ended, so the gap up to this chord is filled
                // with rests, and the last WriteRest fills up to the end of the final bar.
                WriteRest(staff, barstart, pos, chord.Start);
                WriteChord(staff, barstart, chord, written);
                pos = chord.End;
            }
            WriteRest(staff, barstart, pos, total);

            // Tuplets are linked only after every chord is written, because WriteChord fills
            // Window.Members.
            foreach (Window window in windows)
            {
                Link(window.Members, c => c.TupletFrom, (c, v) => c.TupletFrom = v, (c, v) => c.TupletTo = v);
                window.Members.ForEach(m => m.Component.TupletCount = window.Count);
            }
            // Sorting comes first because heads and beams both walk a bar's components from left
            // to right: accidentals depend on earlier notes in the bar, and beams on neighbours.
            // WriteVa runs last because it reads the head positions set here.
            foreach (MusicBar bar in staff.Bars)
            {
                bar.SortComponent();
                WriteHeads(bar, drums);
                WriteBeams(bar, drums);
            }
            WriteVa(staff, written);
        }

        /// <summary>
        /// 区間を小節線で区切り、書ける長さに分ける
        /// </summary>
        private IEnumerable<KeyValuePair<int, MusicBar.PosComponent>> Split(List<int> barstart, int start, int end, Func<MusicComponent> create)
        {
            // Starting from the bar that contains start, this cuts the span at each bar line and
            // fills each part greedily with the longest writable length that fits. For example,
            // with a quarter of 240 in 4/4, the span 960 to 1560 gives a half (480) and then an
            // eighth (120). As an iterator, it calls create lazily, once per piece.
            for (int bar = barstart.FindLastIndex(s => s <= start); start < end; bar++)
            {
                int stop = Math.Min(end, barstart[bar + 1]);
                for (int pos = start; pos < stop; )
                {
                    Writable writable = WRITABLES.First(w => w.Length <= stop - pos);
                    MusicComponent component = create();
                    component.Type = writable.Type;
                    component.Dot = writable.Dot;
                    component.Length = writable.Length;
                    // A rest covering a whole bar becomes one whole rest as long as the bar,
                    // whatever the meter; writable is replaced so pos jumps straight to the bar's
                    // end.
                    if (component is MusicRest && start == barstart[bar] && stop == barstart[bar + 1])
                    {
                        // 全休止の小節
                        component.Type = MusicType.length1;
                        component.Dot = 0;
                        component.Length = stop - start;
                        writable = new Writable { Length = stop - start };
                    }
                    yield return new KeyValuePair<int, MusicBar.PosComponent>(bar, new MusicBar.PosComponent(pos - barstart[bar], component));
                    pos += writable.Length;
                }
                start = stop;
            }
        }

        private void WriteRest(MusicStaff staff, List<int> barstart, int start, int end)
        {
            foreach (var item in Split(barstart, start, end, () => new MusicRest()))
            {
                staff.Bars[item.Key].AddComponent(item.Value);
            }
        }

        private void WriteChord(MusicStaff staff, List<int> barstart, Chord chord, List<Written> written)
        {
            Func<MusicComponent> create = () =>
            {
                var note = new MusicNote();
                // Heads are written shifted by Va, e.g. MIDI 96 under Va 12 is written as 84. Drum
                // types are set by index, which lines up because Pitches is ascending and AddStep
                // orders heads by pitch, as the tests check.
                chord.Pitches.ForEach(p => note.AddStep(p - chord.Va));
                for (int i = 0; i < chord.Drums.Count; i++)
                    note.SetDrumType(i, chord.Drums[i]);
                return note;
            };
            var pieces = new List<KeyValuePair<int, MusicBar.PosComponent>>();
            int start = chord.Start;
            if (chord.Tuplet != null)
            {
                // 連符の一つ: 書く音価は連符の数で割る前の長さ
                Window window = chord.Tuplet;
                int bar = barstart.FindLastIndex(s => s <= start);
                MusicComponent member = create();
                // The written value is the one of which Count − 1 fill the window. If RESOLUTION
                // is 960, a quarter triplet (Part 80) gives 960 × 2 / 240 = 8, an eighth; a
                // quarter quintuplet gives 16, and a half-note triplet gives 4. Length is the true
                // span, Part.
                member.Type = (MusicType)(MusicBar.RESOLUTION * (window.Count - 1) / (window.Part * window.Count));
                member.Length = window.Part;
                var pc = new MusicBar.PosComponent(start - barstart[bar], member);
                pieces.Add(new KeyValuePair<int, MusicBar.PosComponent>(bar, pc));
                window.Members.Add(pc);
                start += window.Part;
            }
            // Anything lasting past the tuplet slot is added as ordinary pieces, and all the
            // pieces, the tuplet member included, are then tied in order.
            pieces.AddRange(Split(barstart, start, chord.End, create));
            foreach (var item in pieces)
            {
                staff.Bars[item.Key].AddComponent(item.Value);
                written.Add(new Written { Bar = item.Key, Component = item.Value, Va = chord.Va });
            }
            if (pieces.Count > 1)
            {
                Link(pieces.Select(p => p.Value).ToList(), c => c.TieFrom, (c, v) => c.TieFrom = v, (c, v) => c.TieTo = v);
            }
        }

        /// <summary>
        /// 連なり(タイ・連桁・連符)をつなぐ: 最初は From=TERMINATE、最後は To=TERMINATE
        /// </summary>
        private static void Link(List<MusicBar.PosComponent> chain, Func<MusicComponent, MusicBar.PosComponent> from,
                                 Action<MusicComponent, MusicBar.PosComponent> setfrom, Action<MusicComponent, MusicBar.PosComponent> setto)
        {
            // Builds a doubly linked chain in which each component points back to the previous one
            // and forward to the next; TERMINATE marks both open ends, so a one-element chain has
            // TERMINATE on both sides.
            for (int i = 0; i < chain.Count; i++)
            {
                setfrom(chain[i].Component, (i == 0) ? MusicComponent.TERMINATE : chain[i - 1]);
                setto(chain[i].Component, (i == chain.Count - 1) ? MusicComponent.TERMINATE : chain[i + 1]);
            }
        }

        /// <summary>
        /// 音名と変化: 黒鍵はシャープの調とハ長調では♯、フラットの調では♭で書く
        /// </summary>
        private static void Spell(int pitch, bool flat, out int diatonic, out int alter)
        {
            // MIDI 60 gives octave 4, and diatonic = octave × 7 + letter. For example, 66 is a
            // black key: with sharps, pc 5 gives F, diatonic 31 and alter +1; with flats, pc 7
            // gives G, diatonic 32 and alter -1.
            int octave = pitch / 12 - 1;
            int pc = pitch % 12;
            alter = 0;
            if (LETTER[pc] < 0)
            {
                alter = flat ? -1 : 1;
                pc -= alter;
            }
            diatonic = octave * 7 + LETTER[pc];
        }

        /// <summary>
        /// Elsewhere YPos is TopLine minus diatonic, so in treble clef C5 (diatonic 35) sits at 3,
        /// and in bass clef C4 (28) sits at -2.
        /// </summary>
        private static int TopLine(MusicClef clef)
        {
            // 第5線の音: ト音記号はF5、ヘ音記号はA3
            return (clef == MusicClef.clefG) ? 5 * 7 + 3 : 3 * 7 + 5;
        }

        /// <summary>
        /// 加線が5本以上になる音はオクターブ記号で書く
        /// </summary>
        private int GetVa(Chord chord, MusicBar bar)
        {
            int diatonic, alter;
            Spell(chord.Pitches[chord.Pitches.Count - 1], bar.Key < 0, out diatonic, out alter);
            int top = TopLine(bar.Clef) - diatonic;
            Spell(chord.Pitches[0], bar.Key < 0, out diatonic, out alter);
            int bottom = TopLine(bar.Clef) - diatonic;
            // top is the highest head's YPos and bottom the lowest's. At -10 or above (five ledger
            // lines up) the shift is 12, or 24 if the head would still be that high an octave down
            // (top ≤ -17). At 18 or below (five ledger lines down) it is -12. The upward check
            // wins when a chord reaches both ways.
            if (top <= -10)
                return (top + 7 <= -10) ? 24 : 12;
            if (bottom >= 18)
                return -12;
            return 0;
        }

        /// <summary>
        /// 符頭の位置・臨時記号・符幹・加線
        /// </summary>
        private void WriteHeads(MusicBar bar, bool drums)
        {
            // keyalter gives each letter the signature's alteration in every octave; two flats set
            // B and E to -1.
            var keyalter = new int[7];
            for (int i = 0; i < Math.Abs(bar.Key) && i < 7; i++)
            {
                if (bar.Key > 0)
                    keyalter[SHARP_ORDER[i]] = 1;
                else
                    keyalter[FLAT_ORDER[i]] = -1;
            }
            // For each staff step, octave included, holds the accidental last written in this bar;
            // it starts empty for each bar, so accidentals do not carry over bar lines.
            var current = new Dictionary<int, int>();
            foreach (MusicBar.PosComponent pc in bar.Components)
            {
                MusicNote note = pc.Component as MusicNote;
                if (note == null)
                    continue;
                int last = int.MinValue;
                for (int i = 0; i < note.GetSteps(); i++)
                {
                    int diatonic, alter;
                    bool flat = bar.Key < 0;
                    Spell(note.GetStep(i), flat, out diatonic, out alter);
                    // Two heads on one step would collide, so an altered head on the same step as
                    // the head below is respelled the other way: F4 and F#4 become F4 and Gb4.
                    if (diatonic == last && alter != 0)
                        Spell(note.GetStep(i), !flat, out diatonic, out alter);
                    last = diatonic;
                    note.SetYPos(i, TopLine(bar.Clef) - diatonic);
                    int now;
                    // The alteration in force is the last accidental on this step in the bar, or
                    // else the signature's. A sign is written only when the head differs from it,
                    // and drum heads get positions but no signs.
                    if (!current.TryGetValue(diatonic, out now))
                        now = keyalter[diatonic % 7];
                    if (drums || now == alter)
                        continue;
                    current[diatonic] = alter;
                    note.SetSharp(i, alter > 0);
                    note.SetFlat(i, alter < 0);
                    note.SetNatural(i, alter == 0);
                }
                // This direction applies to an unbeamed note; Beam resets it for notes in a beam
                // group.
                SetDirection(note, drums ? MusicNote.NoteDirection.dirUp : GetDirection(new[] { note }));
            }
        }

        private static int Top(MusicNote note)
        {
            return note.GetYPos(note.GetSteps() - 1);
        }

        private static int Bottom(MusicNote note)
        {
            return note.GetYPos(0);
        }

        /// <summary>
        /// 符幹の向き: 中央の線から最も遠い符頭が下にあれば上向き
        /// </summary>
        private static MusicNote.NoteDirection GetDirection(IEnumerable<MusicNote> notes)
        {
            // above is how far the highest head lies above the middle line, and below how far the
            // lowest lies beneath it. C3 in bass clef (YPos 5) gives below 1 and above -1, so the
            // stem goes up; a tie gives a stem down.
            int above = notes.Max(n => MIDDLE_LINE - Top(n));
            int below = notes.Max(n => Bottom(n) - MIDDLE_LINE);
            return (below > above) ? MusicNote.NoteDirection.dirUp : MusicNote.NoteDirection.dirDown;
        }

        private static void SetDirection(MusicNote note, MusicNote.NoteDirection direction)
        {
            int steps = note.GetSteps();
            note.Direction = direction;
            // The stem spans the chord plus STEM, and a whole note gets no stem: E5 and F5 at YPos
            // 1 and 0 give 1 - 0 + 7 = 8.
            note.StemLength = (note.Type == MusicType.length1) ? 0 : Bottom(note) - Top(note) + STEM;
            // One ledger line is added for every two half-spaces beyond the top line (0) or the
            // bottom line (8), with integer division dropping odd halves; C4 in bass clef at -2
            // gets one upper line, and E2 at 10 one lower line.
            note.UpperLine = Math.Max(0, -Top(note) / 2);
            note.LowerLine = Math.Max(0, (Bottom(note) - 8) / 2);
            for (int i = 0; i < steps; i++)
            {
                note.SetHeadDir(i, MusicNote.HeadDirection.dirInvalid);
            }
            // 2度の和音は符頭を符幹の反対側にずらす
            if (direction == MusicNote.NoteDirection.dirUp)
            {
                // Up stems walk from the bottom head upward, and down stems from the top downward;
                // a head a second from its neighbour moves across the stem unless that neighbour
                // has just moved, so a cluster of seconds alternates sides.
                for (int i = 1; i < steps; i++)
                {
                    if (note.GetYPos(i - 1) - note.GetYPos(i) == 1 && note.GetHeadDir(i - 1) != MusicNote.HeadDirection.dirRight)
                        note.SetHeadDir(i, MusicNote.HeadDirection.dirRight);
                }
            }
            else
            {
                for (int i = steps - 2; i >= 0; i--)
                {
                    if (note.GetYPos(i) - note.GetYPos(i + 1) == 1 && note.GetHeadDir(i + 1) != MusicNote.HeadDirection.dirLeft)
                        note.SetHeadDir(i, MusicNote.HeadDirection.dirLeft);
                }
            }
        }

        /// <summary>
        /// 連桁: 1拍(x/8拍子は付点4分)の中で休符をはさまずに続く8分音符以下の音符
        /// </summary>
        private void WriteBeams(MusicBar bar, bool drums)
        {
            // x/8 meters beam by dotted quarter; all others beam by quarter.
            int beat = (bar.TimeBase == 8) ? QUARTER * 3 / 2 : QUARTER;
            var group = new List<MusicBar.PosComponent>();
            // A trailing null closes the last group.
            foreach (MusicBar.PosComponent pc in bar.Components.Concat(new MusicBar.PosComponent[] { null }))
            {
                // A higher MusicType value is a shorter note, since the value divides RESOLUTION.
                // The note's first and last units must share a beat: with a beat of 240, an eighth
                // at 120 qualifies, but one at 180 (ending at 299) does not.
                bool beamable = pc != null && pc.Component is MusicNote && pc.Component.Type >= MusicType.length8
                                && pc.Pos / beat == (pc.Pos + pc.Component.Length - 1) / beat;
                // A group closes at a rest, at a longer note, at a note crossing a beat, or at a
                // note in another beat than the group's first. Only groups of two or more notes
                // are beamed, and a beamable note that closed a group starts the next one.
                if (group.Count > 0 && (!beamable || pc.Pos / beat != group[0].Pos / beat))
                {
                    if (group.Count >= 2)
                        Beam(group, drums);
                    group = new List<MusicBar.PosComponent>();
                }
                if (beamable)
                    group.Add(pc);
            }
        }

        private void Beam(List<MusicBar.PosComponent> group, bool drums)
        {
            // The whole group shares one direction chosen from all its heads (always up for
            // drums); SetDirection resets each stem to its standard length before the beam is
            // fitted.
            List<MusicNote> notes = group.Select(g => (MusicNote)g.Component).ToList();
            MusicNote.NoteDirection direction = drums ? MusicNote.NoteDirection.dirUp : GetDirection(notes);
            int sign = (direction == MusicNote.NoteDirection.dirUp) ? -1 : 1;
            notes.ForEach(n => SetDirection(n, direction));
            Link(group, c => c.BeamFrom, (c, v) => c.BeamFrom = v, (c, v) => c.BeamTo = v);

            // 符幹の端(YPos)は最初と最後の音符の端を結ぶ直線上、どの符幹も標準より短くしない
            Func<MusicNote, int> outer = n => (sign < 0) ? Bottom(n) : Top(n);
            Func<MusicNote, int> inner = n => (sign < 0) ? Top(n) : Bottom(n);
            MusicNote first = notes[0];
            MusicNote last = notes[notes.Count - 1];
            // The beam starts as a straight line between the first and last stem tips at standard
            // length, measured from each note's head farthest from the beam.
            double y1 = outer(first) + sign * first.StemLength;
            double y2 = outer(last) + sign * last.StemLength;
            int p1 = group[0].Pos;
            int p2 = group[group.Count - 1].Pos;
            Func<int, double> line = p => y1 + (y2 - y1) * (p - p1) / (p2 - p1);
            // shift moves the line away from the heads until every stem reaches at least STEM past
            // its nearest head. With stems up and single heads at YPos 8, 0 and 8, evenly spaced,
            // the line sits at 1; the middle note needs -7, so shift is 8 and the stems become 15,
            // 7 and 15.
            double shift = Math.Max(0, group.Select((g, i) => sign * (inner(notes[i]) + sign * STEM - line(g.Pos))).Max());
            for (int i = 0; i < group.Count; i++)
            {
                notes[i].StemLength = sign * (line(group[i].Pos) + sign * shift - outer(notes[i]));
            }
        }

        /// <summary>
        /// オクターブ記号: 続けて同じ記号で書く音符を一つの範囲にまとめ、小節ごとに記録する
        /// </summary>
        private void WriteVa(MusicStaff staff, List<Written> written)
        {
            // A run is a maximal stretch of pieces, in bar and position order, that share one Va;
            // each nonzero run adds one VaInfo to every bar it touches.
            List<Written> notes = written.OrderBy(w => w.Bar).ThenBy(w => w.Component.Pos).ToList();
            for (int i = 0; i < notes.Count; )
            {
                int va = notes[i].Va;
                int j = i;
                while (j < notes.Count && notes[j].Va == va)
                    j++;
                if (va != 0)
                {
                    List<Written> span = notes.GetRange(i, j - i);
                    foreach (var bar in span.GroupBy(w => w.Bar))
                    {
                        IEnumerable<MusicNote> heads = bar.Select(w => (MusicNote)w.Component.Component);
                        // MaxMin is the highest head for an upward shift (smallest YPos) or the
                        // lowest head for a downward one. ContinueFrom and ContinueTo mark a run
                        // that began in an earlier bar or goes on into a later one.
                        staff.Bars[bar.Key].Va.Add(new MusicBar.VaInfo
                        {
                            Va = va,
                            From = bar.First().Component.Pos,
                            To = bar.Last().Component.Pos,
                            MaxMin = (va > 0) ? heads.Min(n => Top(n)) : heads.Max(n => Bottom(n)),
                            Onlyone = span.Count == 1,
                            ContinueFrom = bar.Key > span[0].Bar,
                            ContinueTo = bar.Key < span[span.Count - 1].Bar,
                        });
                    }
                }
                i = j;
            }
        }
    }
}
