/*
 * Assembles standard MIDI files byte by byte for tests and runs them through the program's reader
 * and analyzer. File wraps track bodies in the header and track chunks. Track, Ev and the event
 * helpers build those bodies, and Notes turns (pitch, start, end) triples into sorted note-on and
 * note-off events. Read feeds the bytes to MusicReaderMIDI, and Score passes its result on to
 * MusicAnalyzer.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PrilaLor;

namespace raldalia.Tests
{
    /// <summary>
    /// Builds standard MIDI files in memory and reads them as the program does.
    /// </summary>
    public abstract class Smf
    {
        /// <summary>
        /// Runs once, before the first use of Smf, and replaces the shared LogWriter.Instance with
        /// a LogWriterDebug at levelNoLog.
        /// </summary>
        static Smf()
        {
            LogWriter.Instance = new LogWriterDebug { Level = LogWriter.LogLevel.levelNoLog };
        }

        public static byte[] File(int format, int division, params byte[][] tracks)
        {
            var bytes = new List<byte>(Encoding.ASCII.GetBytes("MThd"));
            // Header chunk: length 6, then format, track count and division as big-endian 16-bit
            // numbers, with format and count filling only the low byte; division 480 (0x01E0)
            // gives 0x01, 0xE0.
            bytes.AddRange(new byte[] { 0, 0, 0, 6, 0, (byte)format, 0, (byte)tracks.Length, (byte)(division >> 8), (byte)division });
            foreach (byte[] track in tracks)
            {
                bytes.AddRange(Encoding.ASCII.GetBytes("MTrk"));
                // Each track chunk's length is a big-endian 32-bit count of its body bytes.
                bytes.AddRange(new[] { (byte)(track.Length >> 24), (byte)(track.Length >> 16), (byte)(track.Length >> 8), (byte)track.Length });
                bytes.AddRange(track);
            }
            return bytes.ToArray();
        }

        /// <summary>A track of events, closed by an end-of-track event.</summary>
        public static byte[] Track(params byte[][] events)
        {
            // The end-of-track meta event FF 2F 00 at delta 0 is appended after all given events.
            return events.SelectMany(e => e).Concat(Ev(0, 0xFF, 0x2F, 0)).ToArray();
        }

        /// <summary>An event: the delta time as a variable-length number, then the bytes.</summary>
        public static byte[] Ev(int delta, params int[] data)
        {
            // Builds a variable-length number with seven bits per byte, most significant group
            // first, and 0x80 set on every byte but the last; 480 = 3 × 128 + 96 becomes 0x83,
            // 0x60.
            var length = new List<byte> { (byte)(delta & 0x7F) };
            for (delta >>= 7; delta > 0; delta >>= 7)
                length.Insert(0, (byte)(0x80 | (delta & 0x7F)));
            // Each data value is cast to byte, so only its low eight bits are kept.
            return length.Concat(data.Select(d => (byte)d)).ToArray();
        }

        public static byte[] On(int delta, int channel, int note, int velocity = 100)
        {
            return Ev(delta, 0x90 | channel, note, velocity);
        }

        public static byte[] Off(int delta, int channel, int note)
        {
            return Ev(delta, 0x80 | channel, note, 0);
        }

        /// <summary>Notes one after another: (pitch, start, end) in ticks, on one channel.</summary>
        public static byte[] Notes(int channel, params int[] notes)
        {
            var events = new List<KeyValuePair<int, byte[]>>();
            for (int i = 0; i < notes.Length; i += 3)
            {
                // Keys are doubled ticks: a note-off sits at end × 2 and a note-on at start × 2 +
                // 1, so where one note ends and the next starts on the same tick, the off sorts
                // first.
                events.Add(new KeyValuePair<int, byte[]>(notes[i + 2] * 2, new byte[] { (byte)(0x80 | channel), (byte)notes[i], 0 }));
                events.Add(new KeyValuePair<int, byte[]>(notes[i + 1] * 2 + 1, new byte[] { (byte)(0x90 | channel), (byte)notes[i], 100 }));
            }
            int tick = 0;
            var track = new List<byte[]>();
            foreach (var e in events.OrderBy(e => e.Key))
            {
                // Halving the key restores the tick, and the delta is the gap from the previous
                // event; for (60, 0, 480) then (62, 480, 960) the deltas are 0, 480, 0 and 480.
                track.Add(Ev(e.Key / 2 - tick, e.Value.Select(b => (int)b).ToArray()));
                tick = e.Key / 2;
            }
            return Track(track.ToArray());
        }

        /// <summary>
        /// Time-signature meta event FF 58: the numerator, the denominator as a power of two, then
        /// 24 clocks per click and 8 thirty-second notes per quarter.
        /// </summary>
        public static byte[] Meter(int delta, int notes, int power) { return Ev(delta, 0xFF, 0x58, 4, notes, power, 24, 8); }

        /// <summary>
        /// Key-signature meta event FF 59: sf &amp; 0xFF stores a negative count of flats in two's
        /// complement, and the final 0 marks a major key.
        /// </summary>
        public static byte[] Key(int delta, int sf) { return Ev(delta, 0xFF, 0x59, 2, sf & 0xFF, 0); }

        /// <summary>
        /// Tempo meta event FF 51 as 24-bit big-endian microseconds per quarter; 500000 gives 0x07,
        /// 0xA1, 0x20.
        /// </summary>
        public static byte[] Tempo(int delta, int usec) { return Ev(delta, 0xFF, 0x51, 3, usec >> 16, (usec >> 8) & 0xFF, usec & 0xFF); }

        public static Music Read(byte[] file)
        {
            var music = new Music();
            new MusicReaderMIDI().Read(music, new MemoryStream(file));
            return music;
        }

        /// <summary>Reads the file and analyzes it as MainWindow.OpenCallback does.</summary>
        public static MusicScore Score(byte[] file, MusicBarInfo barinfo = null, DrumSettings drums = null)
        {
            Music music = Read(file);
            var score = new MusicScore();
            // A null barinfo or drums falls back to a new default instance, and only the drum
            // settings' Mappings reach the analyzer.
            new MusicAnalyzer().Analyze(music, score, barinfo ?? new MusicBarInfo(), (drums ?? new DrumSettings()).Mappings);
            return score;
        }
    }
}
