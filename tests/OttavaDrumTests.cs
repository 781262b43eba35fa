/*
 * Checks how notes beyond the staff's range are written under octave spans and how drum tracks are
 * notated. It also checks the drum mapping's XML save and load. Fields flattens a bar's span info
 * into one array, so each span is checked by a single assertion against a fixed order. The drum
 * test passes a DrumSettings set up by Initialize into Score, and the settings test round-trips
 * that same default mapping through text.
 */
using System.IO;
using System.Linq;
using Xunit;
using static raldalia.Tests.AnalyzerTests;
using static raldalia.Tests.Smf;
using Dir = raldalia.MusicNote.NoteDirection;

namespace raldalia.Tests
{
    public class OttavaDrumTests
    {
        [Fact]
        public void VeryHighNotesAreWrittenUnderAnOttava()
        {
            // bar 1: C5 half, C7, C7 | bar 2: C7, D7, C5 half | bar 3: C5, C7, C5, C8
            MusicScore score = Score(File(1, 480, Track(), Notes(0,
                72, 0, 960, 96, 960, 1440, 96, 1440, 1920,
                96, 1920, 2400, 98, 2400, 2880, 72, 2880, 3840,
                72, 3840, 4320, 96, 4320, 4800, 72, 4800, 5280, 108, 5280, 5760)));
            var bars = score.Staffs[1].Bars;

            MusicBar.VaInfo first = bars[0].Va.Single();
            MusicBar.VaInfo second = bars[1].Va.Single();
            // The span covers bar 1's two C7s at positions 480 and 720; ContinueTo is set because
            // bar 2 opens with a C7 too.
            Assert.Equal(new object[] { 12, 480, 720, -4, false, false, true }, Fields(first));
            // The span picks up in bar 2 and ends at the D7 on position 240, one step above a
            // written C7, so MaxMin is −5.
            Assert.Equal(new object[] { 12, 0, 240, -5, false, true, false }, Fields(second));
            // C7 is written an octave down: C5 sits at y 3, as bar 2 shows, and seven steps higher
            // gives −4.
            Assert.Equal(-4, NoteAt(score, 1, 0, 480).GetYPos(0));
            Assert.Equal(2, NoteAt(score, 1, 0, 480).UpperLine);
            Assert.Equal(3, NoteAt(score, 1, 1, 480).GetYPos(0));

            // a single C7 is a span of one; C8 needs two octaves
            Assert.Equal(new object[] { 12, 240, 240, -4, true, false, false }, Fields(bars[2].Va[0]));
            // C8 is written two octaves down, so it lands on the same y of −4 as a written C7.
            Assert.Equal(new object[] { 24, 720, 720, -4, true, false, false }, Fields(bars[2].Va[1]));
        }

        [Fact]
        public void VeryLowNotesAreWrittenAnOctaveHigherUnderABracketBelow()
        {
            // C3 and then C1, both as half notes.
            MusicScore score = Score(File(1, 480, Track(), Notes(0, 48, 0, 960, 24, 960, 1920)));
            MusicNote low = NoteAt(score, 1, 0, 480);

            Assert.Equal(MusicClef.clefF, score.Staffs[1].Bars[0].Clef);
            // The span below has a negative Va and covers only the C1 at position 480.
            Assert.Equal(new object[] { -12, 480, 480, 12, true, false, false }, Fields(score.Staffs[1].Bars[0].Va.Single()));
            Assert.Equal(12, low.GetYPos(0));
            Assert.Equal(2, low.LowerLine);
        }

        private static object[] Fields(MusicBar.VaInfo va)
        {
            // This order must match the expected arrays in the tests above.
            return new object[] { va.Va, va.From, va.To, va.MaxMin, va.Onlyone, va.ContinueFrom, va.ContinueTo };
        }

        [Fact]
        public void DrumTracksAreWrittenThroughTheMapping()
        {
            var drums = new DrumSettings();
            drums.Initialize();
            // bass drum + closed hi-hat, snare, hand clap (not written), closed hi-hat
            MusicScore score = Score(File(1, 480, Track(), Notes(9, 36, 0, 480, 42, 0, 480, 38, 480, 960, 39, 960, 1440, 42, 1440, 1920)), null, drums);
            MusicStaff staff = score.Staffs[1];

            Assert.Equal(MusicStaff.InstrumentType.Drums, staff.Instrument);
            Assert.Equal(MusicClef.clefF, staff.Bars[0].Clef);
            // The clap at tick 960 maps to nothing, so position 480 is a rest.
            Assert.Equal(new[] { 0, 240, 480, 720 }, staff.Bars[0].Components.Select(c => c.Pos));
            Assert.IsType<MusicRest>(staff.Bars[0].Components[2].Component);

            MusicNote[] n = { NoteAt(score, 1, 0, 0), NoteAt(score, 1, 0, 240), NoteAt(score, 1, 0, 720) };
            // Bass drum and hi-hat share one chord, each with its own step, y and head shape.
            Assert.Equal(new[] { 45, 59 }, new[] { n[0].GetStep(0), n[0].GetStep(1) });
            Assert.Equal(new[] { 7, -1 }, new[] { n[0].GetYPos(0), n[0].GetYPos(1) });
            Assert.Equal(new[] { DrumType.Circle, DrumType.Cross }, new[] { n[0].GetDrumType(0), n[0].GetDrumType(1) });
            Assert.Equal(new[] { 3, -1 }, new[] { n[1].GetYPos(0), n[2].GetYPos(0) });
            Assert.Equal(new[] { DrumType.Circle, DrumType.Cross }, new[] { n[1].GetDrumType(0), n[2].GetDrumType(0) });
            Assert.All(n, x => Assert.Equal(Dir.dirUp, x.Direction));
            Assert.DoesNotContain(n, x => x.IsSharp(0) || x.IsFlat(0) || x.IsNatural(0));
        }

        [Fact]
        public void DrumSettingsSaveAndLoad()
        {
            var saved = new DrumSettings();
            saved.Initialize();
            var writer = new StringWriter();
            saved.Save(writer);
            var loaded = new DrumSettings();
            loaded.Load(new StringReader(writer.ToString()));

            Assert.Equal(saved.Mappings.Select(m => new { m.InstrumentNo, m.NoteNo, m.Type }),
                         loaded.Mappings.Select(m => new { m.InstrumentNo, m.NoteNo, m.Type }));
            Assert.Contains("<Note>A2</Note>", writer.ToString());

            // Load replaces the mappings already held, so only this one entry is left.
            loaded.Load(new StringReader("<DrumSettings><DrumMapping><Instrument>Low Tom</Instrument><Note>H2</Note><Type>Unknown</Type></DrumMapping></DrumSettings>"));
            DrumSettings.DrumMapping unknown = loaded.Mappings.Single();
            // The name Low Tom is read as instrument 45, while the note text H2 gives −1.
            Assert.Equal(new object[] { 45, -1, DrumType.Unknown }, new object[] { unknown.InstrumentNo, unknown.NoteNo, unknown.Type });

            // a broken file is left closed, so the settings can be saved over it
            string file = Path.GetTempFileName();
            try
            {
                System.IO.File.WriteAllText(file, "<DrumSettings>");
                Assert.ThrowsAny<System.Xml.XmlException>(() => loaded.Load(new StreamReader(file)));
                // If Load had left the file open, this writer could not open the same path and
                // would throw.
                saved.Save(new StreamWriter(file));
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }
    }
}
