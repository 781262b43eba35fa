/*
 * Reads small standard MIDI files built with the Smf helpers and checks the Music they give. This
 * covers title, time unit, tracks and channels, the tempo, meter and key maps, event fields and
 * running status. It also covers splitting a format 0 file by channel, refusing a bad header or
 * format 2, and converting between ticks and milliseconds across a tempo change. A Config round
 * trip through XML is checked as well. KV gives pairs value equality, so sequences of pairs
 * compare element by element.
 */
using System.IO;
using System.Linq;
using System.Text;
using PrilaLor;
using Xunit;
using static raldalia.Tests.Smf;

namespace raldalia.Tests
{
    public class ReaderTests
    {
        [Fact]
        public void Format1FileGivesTracksEventsTitleTemposMetersAndKeys()
        {
            // The names are stored as Shift_JIS bytes, so the reader must decode that encoding.
            byte[] title = Encoding.GetEncoding("Shift_JIS").GetBytes("練習曲");
            byte[] name = Encoding.GetEncoding("Shift_JIS").GetBytes("ピアノ");
            Music music = Read(File(1, 96,
                Track(Ev(0, new[] { 0xFF, 0x03, title.Length }.Concat(title.Select(b => (int)b)).ToArray()),
                      Tempo(0, 600000), Meter(0, 6, 3), Key(0, -3), Tempo(384, 300000)),
                Track(Ev(0, new[] { 0xFF, 0x03, name.Length }.Concat(name.Select(b => (int)b)).ToArray()),
                      Ev(0, 0xF7, 2, 0x43, 0xF7), On(0, 2, 60), Ev(96, 64, 90), Ev(0, 60, 0), Off(96, 2, 64))));

            Assert.Equal("練習曲", music.Title);
            Assert.Equal(96, music.TimeUnit);
            Assert.Equal(2, music.MusicTracks.Count);
            Assert.Equal("ピアノ", music.MusicTracks[1].Name);
            // The channel comes from the track's note events: 0x92 gives 2.
            Assert.Equal(2, music.MusicTracks[1].Channel);
            Assert.Equal(new[] { new KV(0, 600000), new KV(384, 300000) }, music.Tempos.Select(t => new KV(t.Key, t.Value)));
            Assert.Equal(0, music.NotesBases.Single().Key);
            Assert.Equal(new KV(6, 8), new KV(music.NotesBases[0].Value.Key, music.NotesBases[0].Value.Value));
            Assert.Equal(new KV(0, -3), new KV(music.Keys.Single().Key, music.Keys[0].Value));

            // running status: the second and third notes reuse 0x92
            var notes = music.MusicTracks[1].Events.Where(e => e.Event != Music.EventType.typeMeta && e.Event != Music.EventType.typeSysEx).ToList();
            Assert.Equal(new[] { Music.EventType.typeNoteOn, Music.EventType.typeNoteOn, Music.EventType.typeNoteOn, Music.EventType.typeNoteOff },
                         notes.Select(e => e.Event).ToArray());
            // The state keeps only the message type, while the channel is held on the track.
            Assert.Equal(new[] { 0x90, 0x90, 0x90, 0x80 }, notes.Select(e => e.State));
            Assert.Equal(new byte[] { 64, 90 }, notes[1].Data);
            // A note-on with velocity 0 stays a note-on event.
            Assert.Equal(new byte[] { 60, 0 }, notes[2].Data);
            Assert.Equal(new[] { 0, 96, 0, 96 }, notes.Select(e => e.Delta));
            // an escape (F7) event keeps its bytes, as a SysEx does
            Music.MusicEvent escape = music.MusicTracks[1].Events.Single(e => e.Event == Music.EventType.typeSysEx);
            Assert.Equal(new byte[] { 0x43, 0xF7 }, escape.Data);
        }

        [Fact]
        public void Format0FileIsSplitIntoOneTrackPerChannel()
        {
            // the first name is the title, the next ones name the tracks, and one more than the tracks is left
            Music music = Read(File(0, 480, Track(Ev(0, 0xFF, 0x03, 1, 'T'), Ev(0, 0xFF, 0x03, 1, 'A'), Ev(0, 0xFF, 0x03, 1, 'B'),
                                                  On(0, 0, 60), On(10, 1, 40), Off(20, 0, 60), Off(30, 1, 40))));

            Assert.Equal(2, music.MusicTracks.Count);
            // Names are handed out in order, T then A, and B is used by neither track.
            Assert.Equal(new[] { "T", "A" }, music.MusicTracks.Select(t => t.Name));
            Assert.Equal(new[] { 0, 1 }, music.MusicTracks.Select(t => t.Channel));
            // each channel's deltas are counted from that channel's previous event
            Assert.Equal(new[] { 0, 30 }, music.MusicTracks[0].Events.Where(e => e.Event != Music.EventType.typeMeta).Select(e => e.Delta).Take(2));
            // Channel 1's events fall at ticks 10 and 60 (30 + 30), giving deltas 10 and 50.
            Assert.Equal(new[] { 10, 50 }, music.MusicTracks[1].Events.Select(e => e.Delta).Take(2));
        }

        [Fact]
        public void BadHeaderAndFormat2AreRefused()
        {
            byte[] file = File(1, 480, Track());
            // Overwriting the first byte breaks the header's chunk tag.
            file[0] = (byte)'X';
            Assert.Throws<MusicReaderFormatException>(() => Read(file));
            Assert.Throws<MusicReaderNotSupportException>(() => Read(File(2, 480, Track())));
        }

        [Fact]
        public void TickToTimeAndBackAcrossATempoChange()
        {
            Music music = Read(File(1, 480, Track(Tempo(0, 500000), Tempo(960, 250000))));

            // At 500000 µs per quarter, 480 ticks take 500 ms and 960 ticks take 1000 ms.
            Assert.Equal(500.0, music.TickToTime(480), 3);
            Assert.Equal(1000.0, music.TickToTime(960), 3);
            // After tick 960 a quarter lasts 250 ms, so 1920 ticks take 1000 + 2 × 250 = 1500 ms.
            Assert.Equal(1500.0, music.TickToTime(1920), 3);
            Assert.Equal(480, music.TimeToTick(500));
            // 1250 ms is 250 ms past the change, which is one quarter: 960 + 480 = 1440. The range
            // allows for rounding down.
            Assert.InRange(music.TimeToTick(1250), 1439, 1440);
        }

        [Fact]
        public void ConfigWrittenAsXmlReadsBack()
        {
            var config = new Config();
            config.SetInt("A", "int", -7);
            config.SetBool("A", "bool", true);
            config.SetDouble("B", "double", 0.25);
            // The < checks that text is escaped in the XML.
            config.SetString("B", "string", "a < b");
            var writer = new StringWriter();
            new ConfigWriterXML().Write(config, writer);

            var read = new Config();
            new ConfigReaderXML().Read(read, new StringReader(writer.ToString()));

            Assert.Equal(-7, read.GetInt("A", "int"));
            Assert.True(read.GetBool("A", "bool"));
            Assert.Equal(0.25, read.GetDouble("B", "double"));
            Assert.Equal("a < b", read.GetString("B", "string"));
            // A missing key in an existing section and a missing section both give back the
            // default passed in.
            Assert.Equal(5, read.GetInt("A", "missing", 5));
            Assert.Equal("x", read.GetString("C", "missing", "x"));
        }

        /// <summary>
        /// A struct's default Equals compares fields, so Assert.Equal matches pairs by value.
        /// </summary>
        private struct KV
        {
            public KV(int a, int b) { A = a; B = b; }
            public int A;
            public int B;
        }
    }
}
