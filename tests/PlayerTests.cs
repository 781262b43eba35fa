/*
 * Drives MusicPlayer in real time against a winmm library that records what the player sends and
 * accepts injected input, then compares the records with expected MIDI messages. Each test reads a
 * file whose first track sets a quarter of 480 ticks to 100 ms. It hands the file to the player
 * with one MusicTrackInfo per track, starts playback and waits on OnEnd, State or RealTime with
 * polling helpers. Sent drains the record buffer: the constructor empties whatever earlier tests
 * left, and polling tests keep a running list in _sent. Dispose stops the fixture's player, while
 * tests needing a separate player build one with OwnPlayer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using PrilaLor;
using Xunit;
using static raldalia.Tests.Smf;

namespace raldalia.Tests
{
    /// <summary>MusicPlayer driven as MainWindow drives it, through the winmm stand-in (stubs/winmm.c).</summary>
    public class PlayerTests : IDisposable
    {
        [DllImport("winmm.dll")]
        private static extern int winmm_stub_take(uint[] records, int max);

        [DllImport("winmm.dll")]
        private static extern int winmm_stub_receive(uint msg);

        private readonly MusicPlayer _player = new MusicPlayer();
        private readonly ManualResetEvent _ended = new ManualResetEvent(false);
        private readonly List<uint> _sent = new List<uint>();
        /// <summary>
        /// These are kept so a test can change mute and volume on the same infos the player was
        /// given.
        /// </summary>
        private ObservableCollection<MusicTrackInfo> _tracks;

        public PlayerTests()
        {
            _player.OnEnd += (sender, e) => _ended.Set();
            Sent();
        }

        public void Dispose()
        {
            _player.Stop();
        }

        /// <summary>Tempo: a quarter (480 ticks) lasts 100 ms.</summary>
        private void Play(params byte[][] tracks)
        {
            // A tempo of 100000 µs per quarter makes 480 ticks last 100 ms, so tick t plays at t /
            // 4.8 ms.
            Music music = Read(File(1, 480, new[] { Track(Tempo(0, 100000)) }.Concat(tracks).ToArray()));
            _player.SetMusic(music);
            // Indexes follow the file, so index 0 is the tempo track and the first played track is
            // index 1.
            _tracks = new ObservableCollection<MusicTrackInfo>(music.MusicTracks.Select((t, i) => new MusicTrackInfo { No = i, Staff = t }));
            _player.SetTrackInfo(_tracks);
            _player.Start();
        }

        /// <summary>What the output has been sent since the last call, short messages as numbers, a long message as its bytes.</summary>
        private List<uint> Sent()
        {
            var records = new uint[4096];
            // Each record is a kind and a value, so at most half the array's length fits.
            int count = winmm_stub_take(records, records.Length / 2);
            var sent = new List<uint>();
            for (int i = 0; i < count; i++)
            {
                // Kind 1 is a short message and is kept as is. Kind 3 is marked with F0 in the top
                // byte and kind 4 with B7; the SysEx test shows these are the byte count followed
                // by each byte. Other kinds are dropped.
                if (records[i * 2] == 1)
                    sent.Add(records[i * 2 + 1]);
                else if (records[i * 2] == 3)
                    sent.Add(0xF0000000 | records[i * 2 + 1]);
                else if (records[i * 2] == 4)
                    sent.Add(0xB7000000 | records[i * 2 + 1]);
            }
            return sent;
        }

        private static uint Msg(int status, int data1, int data2 = 0)
        {
            // The status goes in the low byte, then the two data bytes: Msg(0x90, 60, 100) is
            // 0x00643C90.
            return (uint)(status | data1 << 8 | data2 << 16);
        }

        private static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Polls once a millisecond and fails after 5 s.
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(1);
            }
        }

        private void WaitEnd()
        {
            Assert.True(_ended.WaitOne(5000), "the player did not end");
            WaitUntil(() => _player.State == MusicPlayer.PlayingState.NotPlay);
        }

        [Fact]
        public void PlaysToTheEndInTimeOrderAcrossTracks()
        {
            // Track 1 has a program change, C4 from 0 to 100 ms and D4 from 200 to 300 ms on
            // channel 0; track 2 has E2 from 100 to 250 ms on channel 1.
            Play(Track(Ev(0, 0xC0, 5), On(0, 0, 60), Off(480, 0, 60), On(480, 0, 62), Off(480, 0, 62)),
                 Track(On(480, 1, 40), Off(720, 1, 40)));
            WaitEnd();

            // At tick 480 track 1's C4 note-off comes before track 2's E2 note-on. Note-offs from
            // the file are expected with velocity 0.
            Assert.Equal(new[] { Msg(0xC0, 5), Msg(0x90, 60, 100), Msg(0x80, 60), Msg(0x91, 40, 100), Msg(0x90, 62, 100), Msg(0x81, 40), Msg(0x80, 62) },
                         Sent());
            // After the end RealTime is back at 0, while TotalTime holds the full length of 300
            // ms.
            Assert.Equal(0, _player.RealTime);
            Assert.Equal(300, _player.TotalTime);
        }

        [Fact]
        public void SeekAndPauseGoOnFromThatPoint()
        {
            // C4 0-100 ms, D4 200-700 ms, E4 800-900 ms
            Play(Track(On(0, 0, 60), Off(480, 0, 60), On(480, 0, 62), Off(2400, 0, 62), On(480, 0, 64), Off(480, 0, 64)));
            WaitUntil(() => Sent().Contains(Msg(0x90, 60, 100)));

            // seek into D4: C4's note-off goes out, D4 (sounding there) is played again, not C4
            _player.RealTime = 300;
            WaitUntil(() => { _sent.AddRange(Sent()); return _sent.Count >= 2; });
            Assert.Equal(new[] { Msg(0x80, 60), Msg(0x90, 62, 100) }, _sent);

            WaitUntil(() => _player.RealTime >= 400);
            _player.Pause();
            // While paused, 400 ms pass with nothing sent.
            Thread.Sleep(400);
            Assert.Empty(Sent());
            Assert.Equal(MusicPlayer.PlayingState.Pausing, _player.State);

            _player.SetTrackInfo(_tracks);
            _player.Start();
            WaitEnd();
            // On resuming, the player sends again the C4 note-off and D4 note-on the seek
            // produced, then the rest of the track.
            Assert.Equal(new[] { Msg(0x80, 60), Msg(0x90, 62, 100), Msg(0x80, 62), Msg(0x90, 64, 100), Msg(0x80, 64) }, Sent());
        }

        [Fact]
        public void MutingATrackStopsItsNotesAndUnmutingPlaysThemAgain()
        {
            // track 1: C4 0-400 ms, D4 600-700 ms; track 2: E2 0-800 ms
            Play(Track(On(0, 0, 60), Off(1920, 0, 60), On(960, 0, 62), Off(480, 0, 62)),
                 Track(On(0, 1, 40), Off(3840, 1, 40)));
            WaitUntil(() => { _sent.AddRange(Sent()); return _sent.Count >= 2; });

            // Index 1 is the first file track, on channel 0; muting sends C4's note-off with
            // velocity 100.
            _tracks[1].IsMute = true;
            WaitUntil(() => { _sent.AddRange(Sent()); return _sent.Count >= 3; });
            _tracks[1].IsMute = false;
            WaitUntil(() => { _sent.AddRange(Sent()); return _sent.Count >= 4; });
            // By 420 ms C4 has ended, so muting again sends nothing, and D4 at 600 ms never goes
            // out.
            WaitUntil(() => _player.RealTime > 420);
            _tracks[1].IsMute = true;
            WaitEnd();
            _sent.AddRange(Sent());

            Assert.Equal(new[] { Msg(0x90, 60, 100), Msg(0x91, 40, 100), Msg(0x80, 60, 100), Msg(0x90, 60, 100), Msg(0x80, 60), Msg(0x81, 40) }, _sent);
        }

        [Fact]
        public void ATracksVolumeScalesItsControlChange7()
        {
            // tracks 1 and 2 share channel 0, whose control change 7 is on track 1; channel 1 (track 3) has none: 100
            Play(Track(Ev(0, 0xB0, 7, 80), On(0, 0, 60), Off(2880, 0, 60)), Track(On(0, 0, 64), Off(2880, 0, 64)),
                 Track(On(0, 1, 67), Off(2880, 1, 67)));
            WaitUntil(() => { _sent.AddRange(Sent()); return _sent.Contains(Msg(0x91, 67, 100)); });

            // Volume 50 on track 1 scales its control change 7: 80 × 50 / 100 = 40.
            _tracks[1].Volume = 50;
            WaitUntil(() => { _sent.AddRange(Sent()); return _sent.Contains(Msg(0xB0, 7, 40)); });
            // Track 2 has no control change 7 of its own but shares channel 0, so 80 × 40 / 100 =
            // 32. Track 3's channel has none, so 100 × 30 / 100 = 30.
            _tracks[2].Volume = 40;
            _tracks[3].Volume = 30;
            WaitEnd();
            _sent.AddRange(Sent());

            Assert.Equal(new[] { Msg(0xB0, 7, 80), Msg(0x90, 60, 100), Msg(0x90, 64, 100), Msg(0x91, 67, 100),
                                 Msg(0xB0, 7, 40), Msg(0xB0, 7, 32), Msg(0xB1, 7, 30), Msg(0x80, 60), Msg(0x80, 64), Msg(0x81, 67) }, _sent);
        }

        [Fact]
        public void ARecordTrackWaitsForItsNoteOnTheInput()
        {
            // track 1 (record): C4 at 100 ms; track 2: E2 0-400 ms
            Music music = Read(File(1, 480, Track(Tempo(0, 100000)), Track(On(480, 0, 60), Off(480, 0, 60)), Track(On(0, 1, 40), Off(1920, 1, 40))));
            _player.SetMusic(music);
            _tracks = new ObservableCollection<MusicTrackInfo>(music.MusicTracks.Select((t, i) => new MusicTrackInfo { No = i, IsRecord = i == 1 }));
            _player.SetTrackInfo(_tracks);
            _player.Start();

            Thread.Sleep(700);
            // After 700 ms only E2's note-on has gone out. Its note-off, due at 400 ms, is held
            // while the player waits at C4's 100 ms, and C4 itself is never sent.
            Assert.Equal(new[] { Msg(0x91, 40, 100) }, Sent());
            Assert.False(_ended.WaitOne(0));

            // Sends a C4 note-on as input; the test requires the call to return 1.
            Assert.Equal(1, winmm_stub_receive(Msg(0x90, 60, 90)));
            WaitEnd();
            Assert.Equal(new[] { Msg(0x81, 40) }, Sent());
        }

        [Fact]
        public void NotesPressedAheadAreKeptForTheirTurn()
        {
            // track 1 (record): C4 at 50 ms, D4 at 100 ms; both pressed at once, D4 first
            Music music = Read(File(1, 480, Track(Tempo(0, 100000)), Track(On(240, 0, 60), Off(240, 0, 60), On(0, 0, 62), Off(240, 0, 62))));
            _player.SetMusic(music);
            _player.SetTrackInfo(new ObservableCollection<MusicTrackInfo>(music.MusicTracks.Select((t, i) => new MusicTrackInfo { No = i, IsRecord = i == 1 })));
            _player.Start();

            // D4, due at 100 ms, is pressed before C4, due at 50 ms, yet the player must still
            // reach the end.
            Assert.Equal(1, winmm_stub_receive(Msg(0x90, 62, 90)));
            Assert.Equal(1, winmm_stub_receive(Msg(0x90, 60, 90)));
            WaitEnd();
        }

        /// <summary>A player apart from the fixture's, with C4 for 1 s.</summary>
        private static MusicPlayer OwnPlayer()
        {
            var player = new MusicPlayer();
            // C4 lasts 4800 ticks, which is 1 s at this tempo.
            Music music = Read(File(1, 480, Track(Tempo(0, 100000)), Track(On(0, 0, 60), Off(4800, 0, 60))));
            player.SetMusic(music);
            player.SetTrackInfo(new ObservableCollection<MusicTrackInfo>(music.MusicTracks.Select((t, i) => new MusicTrackInfo { No = i })));
            return player;
        }

        [Fact]
        public void StopRightAfterStartReturns()
        {
            // a player of its own: without the play thread, its Stop would wait for ever
            MusicPlayer player = OwnPlayer();
            for (int i = 0; i < 20; i++)
            {
                player.Start();
                // Stop runs on a task, so a hang fails this assertion after 5 s instead of
                // blocking the test.
                Assert.True(System.Threading.Tasks.Task.Run(() => player.Stop()).Wait(5000), "Stop did not return");
            }
        }

        [Fact]
        public void AnyErrorInThePlayThreadIsReportedAndEndsPlaying()
        {
            // a player of its own: without the report, its Stop would wait for the play thread for ever
            MusicPlayer player = OwnPlayer();
            string error = null;
            var reported = new ManualResetEvent(false);
            player.OnError += (sender, e) => { error = e.Message; reported.Set(); };
            bool thrown = false;
            // Only the first RealTime change notice throws; the flag keeps later notices from
            // throwing.
            player.PropertyChanged += (sender, e) =>
            {
                if (!thrown && e.PropertyName == "RealTime") { thrown = true; throw new InvalidOperationException("listener failed"); }
            };
            player.Start();

            Assert.True(reported.WaitOne(5000), "the error was not reported");
            Assert.Equal("listener failed", error);
            // After the report the player is back in NotPlay, so the Stop below returns.
            Assert.Equal(MusicPlayer.PlayingState.NotPlay, player.State);
            player.Stop();
        }

        [Fact]
        public void SysExGoesOutAsALongMessage()
        {
            Play(Track(Ev(0, 0xF0, 5, 0x7E, 0x7F, 0x09, 0x01, 0xF7), Ev(0, 0xF7, 1, 0xFA), On(0, 0, 60), Off(240, 0, 60)));
            WaitEnd();

            // an escape (F7) event sends its bytes as they are
            Assert.Equal(new[] { 0xF0000006, 0xB70000F0, 0xB700007E, 0xB700007F, 0xB7000009, 0xB7000001, 0xB70000F7, 0xF0000001, 0xB70000FA,
                                 Msg(0x90, 60, 100), Msg(0x80, 60) }, Sent());
        }
    }
}
