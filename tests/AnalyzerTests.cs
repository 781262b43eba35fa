/*
 * Builds small MIDI files with the statically imported Smf helpers, turns them into scores and
 * checks the result: bar layout and timing, note and rest lengths, chords, accidentals, ties,
 * clefs and stems, plus MusicNote's own head bookkeeping. The files use 480 ticks per quarter, and
 * the asserted positions are score units in which a quarter is 240.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static raldalia.Tests.Smf;
using Dir = raldalia.MusicNote.NoteDirection;
using Head = raldalia.MusicNote.HeadDirection;

namespace raldalia.Tests
{
    public class AnalyzerTests
    {
        internal static List<MusicBar.PosComponent> Components(MusicScore score, int staff, int bar)
        {
            return score.Staffs[staff].Bars[bar].Components;
        }

        internal static MusicNote NoteAt(MusicScore score, int staff, int bar, int pos)
        {
            // Single fails unless exactly one component sits at pos, and the cast fails on a rest.
            return (MusicNote)Components(score, staff, bar).Single(c => c.Pos == pos).Component;
        }

        /// <summary>The bar is filled from 0 to its length without gap or overlap.</summary>
        internal static void AssertFilled(MusicBar bar)
        {
            // Each component must start where the previous one ended, and the last must end at
            // GetMaxLength, so gaps, overlaps and overruns all fail.
            int pos = 0;
            foreach (MusicBar.PosComponent c in bar.Components)
            {
                Assert.Equal(pos, c.Pos);
                pos += c.Component.Length;
            }
            Assert.Equal(bar.GetMaxLength(), pos);
        }

        [Fact]
        public void BarsMetersKeysAndTimesFollowTheFile()
        {
            var barinfo = new MusicBarInfo();
            MusicScore score = Score(File(1, 480,
                Track(Ev(0, 0xFF, 0x03, 1, 'T'), Meter(0, 3, 2), Key(0, -2), Tempo(0, 500000),
                      Tempo(2880, 250000), Key(0, 1), Meter(0, 2, 2)),
                Track(Ev(0, 0xFF, 0x03, 2, 'P', 'f'), On(0, 0, 60), Off(3840, 0, 60))), barinfo);

            Assert.Equal("T", score.Title);
            Assert.Equal(new[] { "", "Pf" }, score.Staffs.Select(s => s.Name));
            Assert.Equal(new[] { 0, 1 }, score.Staffs.Select(s => s.No));
            // 3/4, 3/4, then 2/4 from tick 2880; the note ends at 3840, the end of bar 3
            Assert.Equal(new[] { 3, 3, 2 }, score.Staffs[1].Bars.Select(b => b.TimeNotes));
            Assert.All(score.Staffs.SelectMany(s => s.Bars), b => Assert.Equal(4, b.TimeBase));
            Assert.Equal(new[] { -2, -2, 1 }, score.Staffs[0].Bars.Select(b => b.Key));
            // -2 beats 1 by absolute size.
            Assert.Equal(-2, score.MaxKey);
            // In ticks, 3/4 at 480 per quarter is 1440 per bar and 2/4 is 960, so bars start at 0,
            // 1440 and 2880, and the note ending at 3840 closes the third. In milliseconds, three
            // quarters at 500 ms make 1500, and two at 250 ms make 500.
            Assert.Equal(new[] { 0, 1440, 2880 }, barinfo.InTick.Select(i => i.Start));
            Assert.Equal(new[] { 1440, 1440, 960 }, barinfo.InTick.Select(i => i.Length));
            Assert.Equal(new[] { 0, 1500, 3000 }, barinfo.InRealTime.Select(i => i.Start));
            Assert.Equal(new[] { 1500, 1500, 500 }, barinfo.InRealTime.Select(i => i.Length));
            // Ticks and times before or past the piece clamp to the first or last bar.
            Assert.Equal(new[] { 0, 1, 2, 2 }, new[] { -1, 1440, 3839, 5000 }.Select(barinfo.GetBarFromTick));
            Assert.Equal(new[] { 0, 1, 2, 2 }, new[] { -1, 2999, 3000, 9000 }.Select(barinfo.GetBarFromRealTime));

            // the track with no notes: one whole rest a bar, as long as the bar
            foreach (MusicBar bar in score.Staffs[0].Bars)
            {
                var rest = Assert.IsType<MusicRest>(bar.Components.Single().Component);
                Assert.Equal(MusicType.length1, rest.Type);
                Assert.Equal(bar.GetMaxLength(), rest.Length);
            }
        }

        [Fact]
        public void OneBarOfNotesRestsChordsAndAccidentals()
        {
            // 6/4: C5 dotted quarter, eighth rest, E5+F5 quarter, F#4, F#4, F4 quarters
            MusicScore score = Score(File(1, 480,
                Track(Meter(0, 6, 2)),
                Notes(0, 72, 0, 718, 76, 960, 1440, 77, 962, 1440, 66, 1440, 1920, 66, 1920, 2400, 65, 2400, 2880)));
            MusicBar bar = score.Staffs[1].Bars.Single();
            AssertFilled(bar);

            // The note ending at tick 718 (359 units) rounds to 360, a dotted quarter, and the gap
            // up to 480 becomes an eighth rest. E5 at tick 960 and F5 at 962 round to the same
            // start and merge into one chord.
            Assert.Equal(new[] { 0, 360, 480, 720, 960, 1200 }, bar.Components.Select(c => c.Pos));
            MusicNote dotted = NoteAt(score, 1, 0, 0);
            Assert.Equal(new object[] { MusicType.length4, 1, 360 }, new object[] { dotted.Type, dotted.Dot, dotted.Length });
            var rest = Assert.IsType<MusicRest>(bar.Components[1].Component);
            Assert.Equal(MusicType.length8, rest.Type);

            // the second E5-F5: one chord, stem down, the lower head to the left
            MusicNote chord = NoteAt(score, 1, 0, 480);
            Assert.Equal(new[] { 76, 77 }, new[] { chord.GetStep(0), chord.GetStep(1) });
            // YPos counts half-spaces below the treble top line, F5, so E5 is 1 and F5 is 0.
            Assert.Equal(new[] { 1, 0 }, new[] { chord.GetYPos(0), chord.GetYPos(1) });
            Assert.Equal(Dir.dirDown, chord.Direction);
            // With the stem down, the lower head of the second moves left, and the stem is the
            // one-step span plus 7.
            Assert.Equal(new[] { Head.dirLeft, Head.dirInvalid }, new[] { chord.GetHeadDir(0), chord.GetHeadDir(1) });
            Assert.Equal(8, chord.StemLength);

            // F#4 gets its sharp once in the bar, then F4 its natural
            MusicNote[] f = { NoteAt(score, 1, 0, 720), NoteAt(score, 1, 0, 960), NoteAt(score, 1, 0, 1200) };
            Assert.All(f, n => Assert.Equal(7, n.GetYPos(0)));
            Assert.Equal(new[] { true, false, false }, f.Select(n => n.IsSharp(0)));
            Assert.Equal(new[] { false, false, true }, f.Select(n => n.IsNatural(0)));
            Assert.All(f, n => Assert.Equal(Dir.dirUp, n.Direction));
        }

        [Fact]
        public void AHeadKeepsItsAccidentalsAndDrumTypeWhenOtherHeadsAreAddedOrRemoved()
        {
            var note = new MusicNote();
            note.AddStep(66);
            note.SetSharp(0, true);
            note.SetDrumType(0, DrumType.Cross);
            note.AddStep(60);
            note.AddStep(70);
            note.SetFlat(2, true);
            // Heads stay sorted by pitch as steps are added, and each head's accidental and drum
            // type move with it; removing head 0 shifts the others down.
            Assert.Equal(new[] { 60, 66, 70 }, Enumerable.Range(0, 3).Select(note.GetStep));
            Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(note.IsSharp));
            Assert.Equal(new[] { DrumType.Circle, DrumType.Cross, DrumType.Circle }, Enumerable.Range(0, 3).Select(note.GetDrumType).ToArray());

            note.RemoveStep(0);
            Assert.Equal(new[] { 66, 70 }, Enumerable.Range(0, 2).Select(note.GetStep));
            Assert.Equal(new[] { true, false }, Enumerable.Range(0, 2).Select(note.IsSharp));
            Assert.Equal(new[] { false, true }, Enumerable.Range(0, 2).Select(note.IsFlat));
            Assert.Equal(new[] { DrumType.Cross, DrumType.Circle }, Enumerable.Range(0, 2).Select(note.GetDrumType).ToArray());
        }

        [Fact]
        public void FlatKeysWriteFlatsAndNaturalsAgainstTheKey()
        {
            // F major: Bb4 is in the key, B4 needs a natural, Eb4 a flat; the same step an octave up is another line
            MusicScore score = Score(File(1, 480,
                Track(Key(0, -1)),
                Notes(0, 70, 0, 480, 71, 480, 960, 63, 960, 1440, 75, 1440, 1920)));
            MusicNote[] n = Components(score, 1, 0).Select(c => (MusicNote)c.Component).ToArray();

            // Bb4 matches the key and gets no sign, but B4 needs a natural. Eb4 and Eb5 are
            // different steps (YPos 8 and 1), so each gets its own flat.
            Assert.Equal(new[] { 4, 4, 8, 1 }, n.Select(x => x.GetYPos(0)));
            Assert.Equal(new[] { false, false, true, true }, n.Select(x => x.IsFlat(0)));
            Assert.Equal(new[] { false, true, false, false }, n.Select(x => x.IsNatural(0)));
            Assert.DoesNotContain(n, x => x.IsSharp(0));
        }

        [Fact]
        public void NotesAcrossABarLineOrOfNoSingleLengthAreTied()
        {
            // C5 from the second half of bar 1 to an eighth past the half of bar 2: half | half + eighth
            MusicScore score = Score(File(1, 480, Track(), Notes(0, 72, 960, 3120)));
            var first = Components(score, 1, 0).Single(c => c.Pos == 480);
            var second = Components(score, 1, 1)[0];
            var third = Components(score, 1, 1)[1];
            AssertFilled(score.Staffs[1].Bars[0]);
            AssertFilled(score.Staffs[1].Bars[1]);

            // The note covers units 480 to 1560: a half in bar 1, then a half and an eighth in bar
            // 2, tied in that order with TERMINATE at the open ends. The rest that follows is not
            // part of the chain.
            Assert.Equal(new[] { MusicType.length2, MusicType.length2, MusicType.length8 },
                         new[] { first, second, third }.Select(c => c.Component.Type).ToArray());
            Assert.Same(MusicComponent.TERMINATE, first.Component.TieFrom);
            Assert.Same(second, first.Component.TieTo);
            Assert.Same(first, second.Component.TieFrom);
            Assert.Same(third, second.Component.TieTo);
            Assert.Same(second, third.Component.TieFrom);
            Assert.Same(MusicComponent.TERMINATE, third.Component.TieTo);
            Assert.Null(Components(score, 1, 1)[2].Component.TieFrom);
        }

        [Fact]
        public void LowTrackGetsTheBassClef()
        {
            // C3, E2, C4, rest: two of three notes below middle C
            MusicScore score = Score(File(1, 480, Track(), Notes(0, 48, 0, 480, 40, 480, 960, 60, 960, 1440)));
            // Staff 0 has no notes, so the majority rule fails and it keeps the treble clef.
            Assert.All(score.Staffs[1].Bars, b => Assert.Equal(MusicClef.clefF, b.Clef));
            Assert.Equal(MusicClef.clefG, score.Staffs[0].Bars[0].Clef);

            MusicNote[] n = { NoteAt(score, 1, 0, 0), NoteAt(score, 1, 0, 240), NoteAt(score, 1, 0, 480) };
            // In bass clef the top line is A3, so C3 is at 5, E2 at 10 (one ledger line below) and
            // C4 at -2 (one above). Only C4 lies farther above the middle line than below it, so
            // its stem goes down, and single heads get the standard stem of 7.
            Assert.Equal(new[] { 5, 10, -2 }, n.Select(x => x.GetYPos(0)));
            Assert.Equal(new[] { 0, 1, 0 }, n.Select(x => x.LowerLine));
            Assert.Equal(new[] { 0, 0, 1 }, n.Select(x => x.UpperLine));
            Assert.Equal(new[] { Dir.dirUp, Dir.dirUp, Dir.dirDown }, n.Select(x => x.Direction).ToArray());
            Assert.All(n, x => Assert.Equal(7, x.StemLength));
        }
    }
}
