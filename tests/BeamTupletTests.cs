/*
 * Checks how the analyzer links notes into beams and tuplets. Each test builds a one-track score
 * at 480 ticks per quarter and walks the From/To links of a bar's components. Chains turns those
 * links into lists, asserting along the way that every forward step is matched by a link back.
 * Beams applies Chains to the beam links, and AssertStraight checks stem geometry along one beam.
 * The tests compare chain lengths, positions, lengths and tuplet counts with expected values.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static raldalia.Tests.AnalyzerTests;
using static raldalia.Tests.Smf;
using Dir = raldalia.MusicNote.NoteDirection;

namespace raldalia.Tests
{
    public class BeamTupletTests
    {
        /// <summary>Walks every chain that starts in the bar (From = TERMINATE) to its end (To = TERMINATE).</summary>
        private static List<List<MusicBar.PosComponent>> Chains(MusicBar bar, System.Func<MusicComponent, MusicBar.PosComponent> from,
                                                                 System.Func<MusicComponent, MusicBar.PosComponent> to)
        {
            var chains = new List<List<MusicBar.PosComponent>>();
            // Only components whose From link is exactly TERMINATE start a chain; an unlinked note
            // has null there, as the rest test shows, and is skipped.
            foreach (var c in bar.Components.Where(c => from(c.Component) == MusicComponent.TERMINATE))
            {
                var chain = new List<MusicBar.PosComponent>();
                for (var p = c; p != MusicComponent.TERMINATE; p = to(p.Component))
                {
                    // Assert.Same compares identity, so a To link whose target does not point back
                    // to the previous member fails at this step.
                    Assert.Same(chain.Count == 0 ? MusicComponent.TERMINATE : chain[chain.Count - 1], from(p.Component));
                    chain.Add(p);
                }
                chains.Add(chain);
            }
            return chains;
        }

        private static List<List<MusicBar.PosComponent>> Beams(MusicBar bar)
        {
            return Chains(bar, c => c.BeamFrom, c => c.BeamTo);
        }

        /// <summary>One direction; every stem end on the line between the first and the last; none shorter than 7.</summary>
        private static void AssertStraight(List<MusicBar.PosComponent> chain)
        {
            var notes = chain.Select(c => (MusicNote)c.Component).ToList();
            Dir dir = notes[0].Direction;
            // For an up stem the end is the first step's y minus the stem length; for a down stem
            // it is the last step's y plus the stem length, so a smaller y lies higher.
            System.Func<MusicNote, double> end = n => dir == Dir.dirUp ? n.GetYPos(0) - n.StemLength : n.GetYPos(n.GetSteps() - 1) + n.StemLength;
            // This is the rise per unit of position of the line through the first and last stem
            // ends; level ends give 0.
            double slope = (end(notes.Last()) - end(notes[0])) / (chain.Last().Pos - chain[0].Pos);
            for (int i = 0; i < notes.Count; i++)
            {
                Assert.Equal(dir, notes[i].Direction);
                Assert.InRange(notes[i].StemLength, 7, 100);
                Assert.Equal(end(notes[0]) + slope * (chain[i].Pos - chain[0].Pos), end(notes[i]), 6);
            }
        }

        [Fact]
        public void EighthsBeamInPairsAndSixteenthsInFoursPerBeat()
        {
            var notes = new List<int>();
            int[] eighths = { 64, 72, 64, 64, 67, 69, 71, 72 };
            // Each note is a pitch, start tick, end tick triple; eighths take 240 ticks, so bar 1
            // holds eight of them.
            for (int i = 0; i < 8; i++) notes.AddRange(new[] { eighths[i], i * 240, i * 240 + 240 });
            int[] sixteenths = { 64, 72, 64, 64, 79, 77, 76, 74, 60, 62, 64, 65, 67, 67, 67, 67 };
            // Sixteenths of 120 ticks start at tick 1920, filling bar 2.
            for (int i = 0; i < 16; i++) notes.AddRange(new[] { sixteenths[i], 1920 + i * 120, 1920 + i * 120 + 120 });
            MusicScore score = Score(File(1, 480, Track(), Notes(0, notes.ToArray())));

            // Bar 1 splits into one two-eighth beam per beat, and bar 2 into beams of four
            // sixteenths.
            Assert.Equal(new[] { 2, 2, 2, 2 }, Beams(score.Staffs[1].Bars[0]).Select(c => c.Count));
            Assert.Equal(new[] { 4, 4, 4, 4 }, Beams(score.Staffs[1].Bars[1]).Select(c => c.Count));
            Assert.All(score.Staffs[1].Bars.SelectMany(Beams), AssertStraight);

            // E4 C5 E4 E4: stems up, the line lifted so that the C5's stem keeps 7
            var first = Beams(score.Staffs[1].Bars[1])[0].Select(c => ((MusicNote)c.Component).StemLength);
            // The line is level, with slope 0: C5 sits five steps above E4, so at the E4 stems'
            // end level it gets 12 − 5 = 7.
            Assert.Equal(new double[] { 12, 7, 12, 12 }, first);
            Assert.Equal(Dir.dirUp, ((MusicNote)Components(score, 1, 1)[0].Component).Direction);
        }

        [Fact]
        public void AnEighthBeforeARestKeepsItsFlag()
        {
            // A C5 eighth runs from 0 to 240, nothing sounds from 240 to 480, then C5 runs to the
            // end of the bar; the gap becomes the rest at index 1.
            MusicScore score = Score(File(1, 480, Track(), Notes(0, 72, 0, 240, 72, 480, 1920)));
            MusicNote eighth = NoteAt(score, 1, 0, 0);

            Assert.Equal(MusicType.length8, eighth.Type);
            Assert.IsType<MusicRest>(Components(score, 1, 0)[1].Component);
            // With no eighth beside it, both beam links stay null rather than TERMINATE.
            Assert.Null(eighth.BeamFrom);
            Assert.Null(eighth.BeamTo);
        }

        [Fact]
        public void TripletsAndQuintupletsFormTupletChains()
        {
            // bar 1: triplet eighths, a quintuplet of sixteenths, a half note; bar 2: quarter-note triplets, a half note
            MusicScore score = Score(File(1, 480, Track(), Notes(0,
                60, 0, 160, 62, 160, 320, 64, 320, 480,
                65, 480, 576, 67, 576, 672, 69, 672, 768, 71, 768, 864, 72, 864, 960,
                72, 960, 1920,
                60, 1920, 2240, 64, 2240, 2560, 67, 2560, 2880, 72, 2880, 3840)));
            MusicBar bar = score.Staffs[1].Bars[0];
            AssertFilled(bar);
            AssertFilled(score.Staffs[1].Bars[1]);

            var tuplets = Chains(bar, c => c.TupletFrom, c => c.TupletTo);
            Assert.Equal(new[] { 3, 5 }, tuplets.Select(t => t.Count));
            // Positions are half the tick values: triplet eighths at ticks 0, 160 and 320 land on
            // 0, 80 and 160.
            Assert.Equal(new[] { 0, 80, 160 }, tuplets[0].Select(c => c.Pos));
            // A length of 80 is two thirds of a plain eighth's 120.
            Assert.All(tuplets[0], c => Assert.Equal(new object[] { MusicType.length8, 80, 3 }, new object[] { c.Component.Type, c.Component.Length, c.Component.TupletCount }));
            Assert.Equal(new[] { 240, 288, 336, 384, 432 }, tuplets[1].Select(c => c.Pos));
            // The 96-tick notes give 48, which is four fifths of a plain sixteenth's 60.
            Assert.All(tuplets[1], c => Assert.Equal(new object[] { MusicType.length16, 48, 5 }, new object[] { c.Component.Type, c.Component.Length, c.Component.TupletCount }));
            // tuplet members are beamed like other notes
            Assert.Equal(new[] { 3, 5 }, Beams(bar).Select(c => c.Count));

            // Quarter-note triplets of 320 ticks fill the first half of bar 2, giving length 160,
            // two thirds of 240.
            var quarters = Chains(score.Staffs[1].Bars[1], c => c.TupletFrom, c => c.TupletTo).Single();
            Assert.Equal(new[] { 0, 160, 320 }, quarters.Select(c => c.Pos));
            Assert.All(quarters, c => Assert.Equal(new object[] { MusicType.length4, 160, 3 }, new object[] { c.Component.Type, c.Component.Length, c.Component.TupletCount }));
            // Quarter notes carry no beams, so bar 2 yields no beam chains.
            Assert.Empty(Beams(score.Staffs[1].Bars[1]));
        }
    }
}
