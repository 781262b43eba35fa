/*
 * Plays a loaded Music through Windows MIDI devices on a background worker, using a millisecond
 * clock taken from Environment.TickCount and scaled by Speed. Start, Pause, Stop and setting
 * RealTime move between three states. Each start opens the devices and launches PlayThread; each
 * stop signals a shared reset event and spins until the thread clears the worker field. The thread
 * walks each track's events in order, sends those that are due, routes recording tracks to the
 * input player and the rest to the output player, and sleeps until the next event. Before a seek
 * point, state events are replayed silently, and a buffer of held notes lets seek, mute and unmute
 * sound or silence them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;
using System.Collections.ObjectModel;

using PrilaLor;
using MusicEvent = PrilaLor.Music.MusicEvent;
using EventType = PrilaLor.Music.EventType;
using MusicTrack = PrilaLor.Music.MusicTrack;

namespace raldalia
{
    class MusicPlayer : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// NotPlay is idle and Playing has a live worker. Pausing keeps RealTime, so the next Start
        /// resumes from it.
        /// </summary>
        public enum PlayingState
        {
            NotPlay,
            Playing,
            Pausing
        };
        public PlayingState State
        {
            get { return this._state; }
        }
        private PlayingState _state;
        public uint DeviceIn
        {
            get { return this._device_in; }
            set
            {
                // An index at or beyond the device count falls back to device 0; for example, 3
                // with two devices gives 0.
                if (Win32MIDI.midiInGetNumDevs() <= value)
                    this._device_in = 0;
                else
                    this._device_in = value;
            }
        }
        private uint _device_in;

        public uint DeviceOut
        {
            get { return this._device_out; }
            set
            {
                if (Win32MIDI.midiOutGetNumDevs() <= value)
                    this._device_out = 0;
                else
                    this._device_out = value;

                // IsVolumeChangable reads the capabilities of the current output device, so a new
                // device means listeners must read it again.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsVolumeChangable"));
            }
        }
        private uint _device_out;

        public int RealTime
        {
            get { return this._realtime; }
            set
            {
                // Setting the position while playing acts as a seek: the worker is stopped, the
                // value is stored, and Start launches a new worker whose clock begins here.
                bool playing = false;
                if (State == PlayingState.Playing)
                {
                    playing = true;
                    this.Pause();
                }
                this._realtime = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("RealTime"));
                if (playing)
                    this.Start();
            }
        }
        private int _realtime;

        public int TotalTime
        {
            get { return this._totaltime; }
            set { this._totaltime = value; if (PropertyChanged != null)PropertyChanged(this, new PropertyChangedEventArgs("TotalTime")); }
        }
        private int _totaltime;

        public double Speed { get; set; }

        private double _volume = 1.0;
        public double Volume
        {
            get { return this._volume; }
            set
            {
                // Applied at once to an open device; the stored value is also applied when
                // StartInternal opens the next device.
                if (this._midiout != null)
                    this._midiout.SetVolume(value, value);
                this._volume = value;
            }
        }
        public bool IsVolumeChangable
        {
            get
            {
                // The driver is queried on every read, so the answer follows the current
                // DeviceOut.
                Win32MIDI.MIDIOUTCAPS caps = new Win32MIDI.MIDIOUTCAPS();
                Win32MIDI.midiOutGetDevCapsW(this._device_out, ref caps, (uint)Marshal.SizeOf(typeof(Win32MIDI.MIDIOUTCAPS)));
                return (caps.dwSupport & Win32MIDI.MIDICAPS_VOLUME) != 0;
            }
        }

        public event EndEventHandler OnEnd;
        public delegate void EndEventHandler(object sender, EndEventArgs e);
        public class EndEventArgs : EventArgs { }

        public event ErrorEventHandler OnError;
        public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
        public class ErrorEventArgs : EventArgs
        {
            public string Message { get; set; }
        }

        private Music _music;
        /// <summary>
        /// Copy of the track settings sorted by No. The worker indexes it both by track position
        /// and by No, so these must agree with the Music's track order.
        /// </summary>
        private List<MusicTrackInfo> _trackinfo;

        private MusicPlayerMIDIOut _player_output;
        private MusicPlayerMIDIInput _player_input;

        private MIDIIn _midiin;
        private MIDIOut _midiout;

        /// <summary>
        /// Cleared by the worker thread itself as it leaves; volatile so that the wait loop in
        /// StopInternal sees the change.
        /// </summary>
        private volatile BackgroundWorker _play_worker;
        /// <summary>
        /// Signalled to ask the worker to exit, and reset before each start and after each stop.
        /// </summary>
        private ManualResetEvent _end_event = new ManualResetEvent(false);

        /// <summary>
        /// _pos holds the index of the next event per track and _playtick the ticks already passed
        /// on that track; both rewind to zero on every start.
        /// </summary>
        private List<int> _pos;
        private List<int> _playtick;

        public MusicPlayer()
        {
            // State is still NotPlay here, so the RealTime setter only stores the value and starts
            // nothing.
            this.RealTime = 0;

            this.DeviceIn = 0;
            this.DeviceOut = 0;
            this.Speed = 1.0;
        }
        public void SetMusic(Music music)
        {
            // The worker indexes the current Music's tracks, so playback ends before the reference
            // changes.
            this.Stop();
            this._music = music;

            this.CalcTotalTime();
        }
        public void SetTrackInfo(ObservableCollection<MusicTrackInfo> trackinfo)
        {
            if (trackinfo == null)
            {
                this._trackinfo = null;
                return;
            }

            this._trackinfo = new List<MusicTrackInfo>();
            foreach (MusicTrackInfo item in trackinfo)
            {
                this._trackinfo.Add(item);
            }

            // Sorts ascending by No; for example, Nos 2, 0, 1 become 0, 1, 2, so list position
            // matches track number.
            this._trackinfo.Sort(delegate(MusicTrackInfo x, MusicTrackInfo y)
            {
                return x.No - y.No;
            });
        }
        public void Start()
        {
            if (this.State == PlayingState.NotPlay)
            {
                // Clears any leftover worker, devices and players before a fresh start.
                this.StopInternal();
                this._state = PlayingState.Playing;
            }
            else if (this.State == PlayingState.Playing)
            {
                return;
            }
            else if (this.State == PlayingState.Pausing)
            {
                this._state = PlayingState.Playing;
            }
            // A fresh start and a resume both come here; a resume starts a new worker whose clock
            // begins at the kept RealTime.
            this.StartInternal();
        }
        public void Stop()
        {
            if (this.State == PlayingState.Playing || this.State == PlayingState.Pausing)
            {
                this.StopInternal();
                this._state = PlayingState.NotPlay;
            }
            // State is already NotPlay at this point, so this rewinds the position without
            // restarting.
            this.RealTime = 0;
        }
        public void Pause()
        {
            if (this.State == PlayingState.NotPlay || this.State == PlayingState.Pausing)
                return;
            else if (this.State == PlayingState.Playing)
            {
                // Only the worker and the devices go away; RealTime keeps the last value the
                // worker computed.
                this.StopInternal();
                this._state = PlayingState.Pausing;
            }
        }
        private void CalcTotalTime()
        {
            int totaltime = 0;
            if (this._music != null)
            {
                for (int i = 0; i < this._music.MusicTracks.Count; i++)
                {
                    // Delta is the tick gap before each event, so the sum is the track's end tick.
                    // The longest track gives the total; for example, tracks ending at 2000 and
                    // 3500 ms give 3500.
                    int deltatotal = this._music.MusicTracks[i].Events.Sum(j => j.Delta);
                    int tracktime = (int)this._music.TickToTime(deltatotal);
                    totaltime = Math.Max(totaltime, tracktime);
                }
            }
            this.TotalTime = totaltime;
        }
        private void StartInternal()
        {
            // Positions rewind on each start: a resumed or seeked play replays from the top and
            // skips forward inside PlayThread.
            this._pos = new List<int>();
            this._playtick = new List<int>();
            for (int i = 0; i < this._music.MusicTracks.Count; i++)
            {
                this._pos.Add(0);
                this._playtick.Add(0);
            }

            uint count_midiout = Win32MIDI.midiOutGetNumDevs();
            if (count_midiout <= this.DeviceOut)
                this.DeviceOut = 0;
            // With no output device present, _midiout stays null.
            if (count_midiout > 0)
            {
                this._midiout = new MIDIOut(this.DeviceOut);
                this._midiout.Open();
                this._midiout.SetVolume(this._volume, this._volume);
            }

            uint count_midiin = Win32MIDI.midiInGetNumDevs();
            if (count_midiin <= this.DeviceIn)
                this.DeviceIn = 0;
            if (count_midiin > 0)
            {
                this._midiin = new MIDIIn(this.DeviceIn);
                this._midiin.Open();
            }

            // All recording tracks share one input player and the other tracks share one output
            // player; each player is created once, however many such tracks exist.
            foreach (MusicTrackInfo item in this._trackinfo)
            {
                if (item.IsRecord)
                {
                    if (this._player_input == null)
                    {
                        this._player_input = new MusicPlayerMIDIInput(this._midiin, this._end_event);
                        this._player_input.Init();
                    }
                }
                else
                {
                    if (this._player_output == null)
                    {
                        this._player_output = new MusicPlayerMIDIOut(this._midiout);
                    }
                }
            }

            // Reset before the worker starts, or a leftover signal would make it exit at its first
            // check.
            this._end_event.Reset();
            this._play_worker = new BackgroundWorker();
            this._play_worker.WorkerReportsProgress = false;
            this._play_worker.DoWork += new DoWorkEventHandler(this.PlayThread);
            this._play_worker.RunWorkerAsync();
        }
        private void StopInternal()
        {
            // Skipped when the worker calls Stop itself, because it nulls _play_worker first;
            // otherwise the thread would wait on its own exit.
            if (this._play_worker != null)
            {
                BackgroundWorker worker = this._play_worker;
                this._end_event.Set();

                // Spins until the worker sees the signal and clears the field on its way out.
                while (this._play_worker != null)
                {
                }
                worker.DoWork -= new DoWorkEventHandler(this.PlayThread);
            }

            // Devices close only after the worker has left, so no send runs against a closed
            // device.
            if (this._midiout != null)
            {
                this._midiout.Close();
                this._midiout = null;
            }
            if (this._player_output != null)
            {
                this._player_output = null;
            }

            if (this._midiin != null)
            {
                this._midiin.Close();
                this._midiin = null;
            }
            if (this._player_input != null)
            {
                this._player_input.Free();
                this._player_input = null;
            }

            // Leaves the event unsignalled for the next start.
            this._end_event.Reset();
        }

        //演奏スレッド
        private void PlayThread(object sender, DoWorkEventArgs e)
        {
            LogWriter.Instance.Out("MusicPlayer:PlayThread:Start", LogWriter.LogLevel.levelMore);
            try
            {
                PlayInfo playinfo = new PlayInfo();
                for (int i = 0; i < this._music.MusicTracks.Count; i++)
                {
                    playinfo.NextTime.Add(0);
                }
                // Clock origin: RealTime equals RealtimeBase plus the milliseconds elapsed since
                // StartTime, multiplied by Speed.
                playinfo.StartTime = Environment.TickCount;
                playinfo.RealtimeBase = this.RealTime;
                // A non-zero start point means a seek: events before it are replayed silently, and
                // held notes are sounded at the first real wait.
                playinfo.Seeking = playinfo.RealtimeBase != 0;
                playinfo.EventBuffer = new MusicEventBuffer();
                playinfo.SpeedLast = this.Speed;
                foreach (MusicTrackInfo item in this._trackinfo)
                {
                    playinfo.IsmuteLast.Add(item.IsMute);
                    playinfo.VolumeLast.Add(item.Volume);
                }

                foreach (MusicTrackInfo item in this._trackinfo)
                {
                    // Each track's channel-volume level starts at 100 until the file sets one.
                    playinfo.TrackVolume.Add(100);
                }

                while (true)
                {
                    // Refreshes RealTime and applies any speed, mute or volume changes made since
                    // the last pass.
                    this.PlayInfoUpdate(playinfo);

                    bool finished = true;
                    int next_realtime = -1;
                    for (int t = 0; t < this._music.MusicTracks.Count; t++)
                    {
                        // Checked for each track, so a stop request is seen quickly even during a
                        // long pass.
                        if (this._end_event.WaitOne(0))
                        {
                            this._play_worker = null;
                            return;
                        }
                        if (this._music.MusicTracks[t].Events.Count > this._pos[t])
                        {
                            finished = false;

                            MusicEvent midiinfo = this._music.MusicTracks[t].Events[this._pos[t]];
                            // Time of the next event: the ticks already played plus its delta,
                            // converted to milliseconds.
                            playinfo.NextTime[t] = (int)this._music.TickToTime(this._playtick[t] + midiinfo.Delta);
                            // If the event is not due yet, the loop keeps the earliest pending
                            // time across tracks and moves on to the next track.
                            if (this.RealTime < playinfo.NextTime[t])
                            {
                                if (next_realtime == -1 || playinfo.NextTime[t] < next_realtime)
                                    next_realtime = playinfo.NextTime[t];
                                continue;
                            }

                            this._playtick[t] += midiinfo.Delta;
                            if (midiinfo.Event == EventType.typeSysEx)
                            {//SysExeならHDRバッファを準備して送信
                                Win32MIDI.MIDIHDR hdr = new Win32MIDI.MIDIHDR();
                                // A status of 0xF0 is put back in front of the data; other SysEx
                                // events send their data as is. The unmanaged copy exists only for
                                // this send call.
                                byte[] sysex = (midiinfo.State == 0xF0 ? new byte[] { 0xF0 } : new byte[0]).Concat(midiinfo.Data).ToArray();
                                IntPtr ptr = Marshal.AllocCoTaskMem(sysex.Count());
                                Marshal.Copy(sysex, 0, ptr, sysex.Count());
                                hdr.lpData = ptr;
                                hdr.dwFlags = 0;
                                hdr.dwBufferLength = (uint)sysex.Count();
                                hdr.dwBytesRecorded = (uint)sysex.Count();
                                this._midiout.SendLongMessage(hdr);
                                Marshal.FreeCoTaskMem(ptr);
                            }
                            else if (midiinfo.Event != EventType.typeMeta)
                            {
                                // Before the seek point, everything except note-ons is replayed,
                                // so controllers and programs reach their state at that point
                                // without sounding old notes.
                                if (playinfo.NextTime[t] < playinfo.RealtimeBase)
                                {
                                    if (midiinfo.Event != EventType.typeNoteOn)
                                    {
                                        this._midiout.SendShortMessage(
                                            midiinfo.State, midiinfo.Channel,
                                            midiinfo.Data[0], midiinfo.Data.Count() <= 1 ? 0 : midiinfo.Data[1]);
                                    }
                                }
                                else if (!playinfo.IsmuteLast[t] && !(midiinfo.Event == EventType.typeCtrlChange && midiinfo.Data[0] == 0x07))
                                {
                                    // Due, unmuted events go to the player for this track's kind.
                                    // Channel volume (CC7) is held back here because it is
                                    // rescaled below.
                                    if (this._trackinfo[t].IsRecord)
                                        this._player_input.ProcTrack(midiinfo);
                                    else
                                        this._player_output.ProcTrack(midiinfo);
                                }

                                // Note events are tracked even when muted or seeking, so held
                                // notes can be sounded or silenced later.
                                if (midiinfo.Event == EventType.typeNoteOn || midiinfo.Event == EventType.typeNoteOff)
                                    playinfo.EventBuffer.AddEvent(t, midiinfo);


                                // Channel volume is shared by every track on that channel. The
                                // sent value is the file's level times the track's Volume percent;
                                // for example, 100 × 50 / 100 = 50.
                                if (midiinfo.Event == EventType.typeCtrlChange && midiinfo.Data[0] == 0x07)
                                {
                                    foreach (MusicTrack item in this._music.MusicTracks)
                                    {
                                        if (item.Channel == this._music.MusicTracks[t].Channel)
                                            playinfo.TrackVolume[this._music.MusicTracks.IndexOf(item)] = midiinfo.Data[1];
                                    }
                                    if (this._music.MusicTracks[t].Channel != MusicTrack.INVALID_CHANNEL)
                                        this._midiout.SendShortMessage(0xB0, this._music.MusicTracks[t].Channel,
                                            0x07, (int)((double)playinfo.TrackVolume[t] * this._trackinfo[t].Volume / 100.0) & 0xff);
                                }
                            }
                            // With t--, the loop revisits this track, so all of its events due now
                            // go out in one pass.
                            this._pos[t]++;
                            t--;
                        }
                    }

                    if (this._player_input != null)
                    {
                        // The player returns milliseconds to add to StartTime; a larger StartTime
                        // lowers the computed RealTime.
                        int timedelta = this._player_input.ProcFinal();
                        playinfo.StartTime += timedelta;
                    }
                    if (this._player_output != null)
                    {
                        int timedelta = this._player_output.ProcFinal();
                        playinfo.StartTime += timedelta;
                    }

                    // finished stays true only when no track had an event left during this pass,
                    // so the last events are followed by one more pass.
                    if (finished)
                        break;

                    // A next_realtime of -1 means no event is waiting after this pass. It is below
                    // any base of zero or more, so the loop only sleeps 1 ms and checks again.
                    if (next_realtime < playinfo.RealtimeBase)
                    {
                        Thread.Sleep(1);
                    }
                    else
                    {
                        // At the first real wait after a seek, the note-ons held across the seek
                        // point are sounded.
                        if (playinfo.Seeking)
                        {
                            playinfo.EventBuffer.SendToMIDIOutAll(this._midiout);
                            playinfo.Seeking = false;
                        }

                        // Polls in 1 ms steps, updating the clock and honouring stop requests.
                        while (this.RealTime < next_realtime)
                        {
                            if (this._end_event.WaitOne(0))
                            {
                                this._play_worker = null;
                                return;
                            }
                            Thread.Sleep(1);
                            this.PlayInfoUpdate(playinfo);
                        }
                    }
                }

                // The field is nulled before Stop so that StopInternal does not wait on this
                // thread. OnEnd is raised on the worker thread.
                this._play_worker = null;
                this.Stop();

                if (this.OnEnd != null)
                    this.OnEnd(this, new EndEventArgs());
            }
            catch (Exception ex)
            {
                // Does the same cleanup as a normal end, then passes the message to the log and to
                // OnError.
                this._play_worker = null;
                this.Stop();
                LogWriter.Instance.Out("MusicPlayer:PlayThread:" + ex.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(ex.ToString(), LogWriter.LogLevel.levelError);

                if (this.OnError != null)
                    this.OnError(this, new ErrorEventArgs() { Message = ex.Message });
            }
            LogWriter.Instance.Out("MusicPlayer:PlayThread:End", LogWriter.LogLevel.levelMore);

        }

        private void PlayInfoUpdate(PlayInfo playinfo)
        {
            if (this.Speed != playinfo.SpeedLast)
            {
                // On a speed change, StartTime moves so the clock keeps its current value and then
                // runs at the new rate. For example, with base 0, RealTime 1000 and Speed 2,
                // StartTime becomes now − 500, and 0 + 500 × 2 = 1000.
                playinfo.StartTime = (int)(Environment.TickCount - (this.RealTime - playinfo.RealtimeBase) / this.Speed);
                playinfo.SpeedLast = this.Speed;
            }

            foreach (MusicTrackInfo item in this._trackinfo)
            {
                // Muting sends note-offs for the notes held on that track, and unmuting sounds
                // them again. The lists were filled in _trackinfo order and are indexed here by
                // No.
                if (!playinfo.IsmuteLast[item.No] && item.IsMute)
                {
                    playinfo.EventBuffer.SendToMIDIOutInv(item.No, this._midiout);
                    playinfo.IsmuteLast[item.No] = item.IsMute;
                }
                else if (playinfo.IsmuteLast[item.No] && !item.IsMute)
                {
                    playinfo.EventBuffer.SendToMIDIOut(item.No, this._midiout);
                    playinfo.IsmuteLast[item.No] = item.IsMute;
                }
            }

            foreach (MusicTrackInfo item in this._trackinfo)
            {
                // A changed track Volume resends channel volume, using the level last seen in the
                // file for that track.
                if (playinfo.VolumeLast[item.No] != item.Volume)
                {
                    if (this._music.MusicTracks[item.No].Channel != MusicTrack.INVALID_CHANNEL)
                        this._midiout.SendShortMessage(0xB0, this._music.MusicTracks[item.No].Channel,
                            0x07, (int)((double)playinfo.TrackVolume[item.No] * this._trackinfo[item.No].Volume / 100.0) & 0xff);
                    playinfo.VolumeLast[item.No] = item.Volume;
                }
            }

            // Written to the field rather than the property, because the setter would pause and
            // restart playback.
            this._realtime = playinfo.RealtimeBase + (int)((Environment.TickCount - playinfo.StartTime) * playinfo.SpeedLast);
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("RealTime"));
        }

        //演奏スレッド用情報クラス
        private class PlayInfo
        {
            /// <summary>
            /// Time in milliseconds of each track's next event, indexed by track position.
            /// </summary>
            public List<int> NextTime { get; set; }
            /// <summary>
            /// TickCount at which RealTime equalled RealtimeBase at the SpeedLast rate.
            /// </summary>
            public int StartTime { get; set; }
            public int RealtimeBase { get; set; }
            public bool Seeking { get; set; }
            public MusicEventBuffer EventBuffer { get; set; }
            public double SpeedLast { get; set; }
            /// <summary>
            /// Last applied mute state and volume per track, compared on each pass to spot changes.
            /// </summary>
            public List<bool> IsmuteLast { get; set; }
            public List<int> VolumeLast { get; set; }

            /// <summary>
            /// Latest channel volume seen in the file per track, before scaling by the track's
            /// Volume.
            /// </summary>
            public List<int> TrackVolume { get; set; }

            public PlayInfo()
            {
                this.NextTime = new List<int>();
                this.StartTime = Environment.TickCount;
                this.RealtimeBase = 0;
                this.Seeking = false;
                this.EventBuffer = new MusicEventBuffer();
                this.SpeedLast = 0;
                this.IsmuteLast = new List<bool>();
                this.VolumeLast = new List<int>();
                this.TrackVolume = new List<int>();
            }
        }

        //ノートオン→オフの中間のように中断した際に、中断前の状態に戻すためのバッファ
        public class MusicEventBuffer
        {
            /// <summary>
            /// Maps track to note number to the note-on event that is still held.
            /// </summary>
            Dictionary<int, Dictionary<int, MusicEvent>> _note =
                new Dictionary<int, Dictionary<int, MusicEvent>>();

            public MusicEventBuffer()
            {
            }

            public void AddEvent(int track, MusicEvent musicevent)
            {
                //戻らなければならないイベントは、
                //後で訂正されるべきノートオン・オフ
                //それ以外のイベントは戻らなくて良い

                if (musicevent.Event == EventType.typeNoteOn &&
                    musicevent.Data[1] != 0)
                {
                    //NoteOn
                    if (!this._note.ContainsKey(track))
                        this._note.Add(track, new Dictionary<int, MusicEvent>());
                    // A repeated note-on for a note already held keeps the first event.
                    if (!this._note[track].ContainsKey(musicevent.Data[0]))
                        this._note[track].Add(musicevent.Data[0], musicevent);
                }
                else if (musicevent.Event == EventType.typeNoteOff ||
                    (musicevent.Event == EventType.typeNoteOn && musicevent.Data[1] == 0))
                {
                    //NoteOff
                    if (this._note.ContainsKey(track) &&
                        this._note[track].ContainsKey(musicevent.Data[0]))
                        this._note[track].Remove(musicevent.Data[0]);
                }
                return;
            }
            /// <summary>
            /// Sounds every held note on every track.
            /// </summary>
            public void SendToMIDIOutAll(MIDIOut midiout)
            {
                foreach (int i in this._note.Keys)
                {
                    this.SendToMIDIOut(i, midiout);
                }
                return;
            }
            /// <summary>
            /// Resends the stored note-on events for one track.
            /// </summary>
            public void SendToMIDIOut(int track, MIDIOut midiout)
            {
                if (this._note.ContainsKey(track))
                {
                    foreach (KeyValuePair<int, MusicEvent> ev in this._note[track])
                    {
                        midiout.SendShortMessage(
                            ev.Value.State, ev.Value.Channel,
                            ev.Value.Data[0], ev.Value.Data.Count() <= 1 ? 0 : ev.Value.Data[1]);
                    }
                }
                return;
            }
            public void SendToMIDIOutInvAll(MIDIOut midiout)
            {
                foreach (int i in this._note.Keys)
                {
                    this.SendToMIDIOutInv(i, midiout);
                }
                return;
            }
            public void SendToMIDIOutInv(int track, MIDIOut midiout)
            {
                if (this._note.ContainsKey(track))
                {
                    int state;
                    foreach (KeyValuePair<int, MusicEvent> ev in this._note[track])
                    {
                        // Keeps the low four bits and sets the high nibble to 8, turning a note-on
                        // status into note-off; for example, 0x93 becomes 0x83.
                        state = (ev.Value.State & 0xF) | 0x80;
                        midiout.SendShortMessage(
                            state, ev.Value.Channel,
                            ev.Value.Data[0], ev.Value.Data.Count() <= 1 ? 0 : ev.Value.Data[1]);
                    }
                }
            }
        }
    }
}
