using System;
using System.Collections.Generic;

namespace PrilaLor
{
    public class MusicReaderNotSupportException : System.ApplicationException
    {
        /// <summary>
        /// The default message comes from the application's resources.
        /// </summary>
        public MusicReaderNotSupportException()
            : base(Properties.Resources.MusicReader_NotSupport)
        {
        }

        public MusicReaderNotSupportException(String message)
            : base(message)
        {
        }

        public MusicReaderNotSupportException(String message, System.Exception inner_exception)
            : base(message, inner_exception)
        {
        }
    }

    public class MusicReaderFormatException : System.ApplicationException
    {
        public MusicReaderFormatException()
            : base(Properties.Resources.MusicReader_FormatError)
        {
        }

        public MusicReaderFormatException(String message)
            : base(message)
        {
        }

        public MusicReaderFormatException(String message, System.Exception inner_exception)
            : base(message, inner_exception)
        {
        }
    }

    public class Music
    {
        /// <summary>
        /// Tempo used before the first tempo entry; both conversions divide it by 1000 and by
        /// TimeUnit to get the time per tick.
        /// </summary>
        public const Int32 DEFAULT_TEMPO = 500000;
        public const Int32 DEFAULT_NOTES = 4;
        public const Int32 DEFAULT_BASE = 4;
        public class MusicEvent
        {
            public Int32 Delta
            {
                get;
                set;
            }

            public Int32 State
            {
                get;
                set;
            }

            public EventType Event
            {
                get;
                set;
            }

            public MetaType Meta
            {
                get;
                set;
            }

            public Int32 Channel
            {
                get;
                set;
            }

            /// <summary>
            /// Raw payload; for meta events UpdateMusicTrack reads text, meter, key and tempo bytes
            /// from it.
            /// </summary>
            public byte[] Data
            {
                get;
                set;
            }

            public MusicEvent()
            {
                Delta = 0;
                State = 0;
                Event = EventType.typeMeta;
                Meta = MetaType.typeInvalid;
                Channel = 0;
                Data = null;
            }


        }
        public class MusicTrack
        {
            /// <summary>
            /// Marks a track with no channel assigned.
            /// </summary>
            public const Int32 INVALID_CHANNEL = -1;

            public String Name
            {
                get;
                set;
            }

            public Int32 Channel
            {
                get;
                set;
            }

            public List<MusicEvent> Events
            {
                get;
                set;
            }

            public MusicTrack()
            {
                Name = "";
                Channel = INVALID_CHANNEL;
                Events = new List<MusicEvent>();
            }
        }

        public enum EventType
        {
            typeMeta = 0,
            typeSysEx,
            typeNoteOff,
            typeNoteOn,
            typeKeyPressure,
            typeCtrlChange,
            typeProgChange,
            typeChannelPreasure,
            typePitchCange,
        }

        public enum MetaType
        {
            typeSequence = 0,
            typeText,
            typeCopyright,
            typeTrackName,
            typeInstName,
            typeSong,
            typeMarker,
            typeQueue,
            typeChannelPrefix,
            typePort,
            typeEndOfTrack,
            typeSetTempo,
            typeSMPTE,
            typeMeter,
            typeKey,
            typeInvalid,
        }

        public String Title
        {
            get;
            set;
        }

        public String Copyright
        {
            get;
            set;
        }

        /// <summary>
        /// Ticks per beat. It divides the tempo in both conversions, so it must be non-zero before
        /// they are used.
        /// </summary>
        public int TimeUnit
        {
            get;
            set;
        }

        /// <summary>
        /// Meter changes as (tick, (numerator, denominator)).
        /// </summary>
        public List<KeyValuePair<Int32, KeyValuePair<Int32, Int32>>> NotesBases
        {
            get;
            set;
        }

        /// <summary>
        /// Key signatures as (tick, signed value of the first data byte).
        /// </summary>
        public List<KeyValuePair<Int32, Int32>> Keys
        {
            get;
            set;
        }

        /// <summary>
        /// Tempo changes as (tick, tempo), sorted by tick after UpdateMusicTrack.
        /// </summary>
        public List<KeyValuePair<Int32, Int32>> Tempos
        {
            get;
            set;
        }

        public List<MusicTrack> MusicTracks
        {
            get;
            set;
        }


        public Music()
        {
            NotesBases = new List<KeyValuePair<Int32, KeyValuePair<Int32, Int32>>>();
            Keys = new List<KeyValuePair<Int32, Int32>>();
            Tempos = new List<KeyValuePair<Int32, Int32>>();
            MusicTracks = new List<MusicTrack>();
        }

        /// <summary>
        /// Replaces all tracks with size empty ones, each with no name and INVALID_CHANNEL.
        /// </summary>
        public void InitMusicTrack(Int32 size)
        {
            MusicTracks.Clear();
            for (Int32 ii = 0; ii < size; ii++)
            {
                MusicTracks.Add(new MusicTrack());
            }
        }

        /// <summary>
        /// Turns each track's deltas into absolute ticks and collects metadata from its meta
        /// events. The three maps are sorted by tick at the end because they gather entries from
        /// all tracks.
        /// </summary>
        public void UpdateMusicTrack()
        {
            Int32[] tick = new Int32[MusicTracks.Count];
            Int32 ii;
            for (ii = 0; ii < MusicTracks.Count; ii++)
            {
                tick[ii] = 0;
            }

            Int32 namecount = 0;
            for (Int32 jj = 0; jj < MusicTracks.Count; jj++)
            {
                for (Int32 kk = 0; kk < MusicTracks[jj].Events.Count; kk++)
                {
                    MusicEvent evt = MusicTracks[jj].Events[kk];
                    // tick[jj] is the absolute tick of the current event within its own track.
                    tick[jj] += evt.Delta;

                    // Text payloads are decoded as Shift_JIS.
                    System.Text.Encoding sjisenc = System.Text.Encoding.GetEncoding("Shift_JIS");
                    if (evt.Event == EventType.typeMeta && evt.Meta == MetaType.typeTrackName)
                    {
                        // Handles names in the first track. The first is taken as the song title.
                        // A second one means the first track lists names for several tracks, so
                        // the first name moves to track 0, the title is cleared, and the n-th name
                        // goes to track n while such a track exists.
                        if (jj == 0)
                        {
                            if (namecount == 0)
                            {
                                Title = sjisenc.GetString(evt.Data);
                            }
                            else
                            {
                                if (namecount == 1)
                                {
                                    MusicTracks[0].Name = Title;
                                    Title = null;
                                }
                                if (namecount < MusicTracks.Count)
                                {
                                    MusicTracks[namecount].Name = sjisenc.GetString(evt.Data);
                                }
                            }
                            namecount += 1;
                        }
                        else
                        {
                            MusicTracks[jj].Name = sjisenc.GetString(evt.Data);
                        }
                    }

                    if (evt.Event == EventType.typeMeta && evt.Meta == MetaType.typeCopyright)
                    {
                        Copyright = sjisenc.GetString(evt.Data);
                    }

                    if (evt.Event == EventType.typeMeta && evt.Meta == MetaType.typeMeter)
                    {
                        // Stores the numerator and 2 raised to the second byte, so bytes 6 and 3
                        // give 6/8.
                        NotesBases.Add(new KeyValuePair<Int32, KeyValuePair<Int32, Int32>>(tick[jj], new KeyValuePair<Int32, Int32>(evt.Data[0], (Int32)Math.Pow(2, evt.Data[1]))));
                    }

                    if (evt.Event == EventType.typeMeta && evt.Meta == MetaType.typeKey)
                    {
                        // The SByte cast makes bytes above 127 negative, so 0xFD becomes -3.
                        Keys.Add(new KeyValuePair<Int32, Int32>(tick[jj], (SByte)evt.Data[0]));
                    }

                    if (evt.Event == EventType.typeMeta && evt.Meta == MetaType.typeSetTempo)
                    {
                        // Three big-endian bytes form the tempo: 0x07, 0xA1 and 0x20 give
                        // 0x07A120, which is 500000, the DEFAULT_TEMPO value.
                        Tempos.Add(new KeyValuePair<Int32, Int32>(tick[jj], evt.Data[2] + (evt.Data[1] << 8) + (evt.Data[0] << 16)));
                    }
                }
            }

            // A missing or cleared title falls back to a resource string.
            if (Title == null || Title == "")
            {
                Title = Properties.Resources.MusicNo_Title;
            }

            NotesBases.Sort((x, y) => (x.Key - y.Key));
            Keys.Sort((x, y) => (x.Key - y.Key));
            Tempos.Sort((x, y) => (x.Key - y.Key));
        }

        /// <summary>
        /// Sums time over tempo segments, where each span between tempo changes adds tempo / 1000 /
        /// TimeUnit per tick. With TimeUnit 480 and one change to 250000 at tick 960, tick 1440
        /// gives 500 / 480 × 960 = 1000 plus 250 / 480 × 480 = 250, so 1250.
        /// </summary>
        public Double TickToTime(Int32 tick)
        {
            Double time = 0;
            Int32 prvtick = 0;
            Int32 prvtempo = DEFAULT_TEMPO;
            Boolean bsettime = false;
            foreach (KeyValuePair<int, int> tempoline in Tempos)
            {
                if (tempoline.Key < tick)
                {
                    time += (((Double)prvtempo / 1000) / TimeUnit * (tempoline.Key - prvtick));
                    prvtempo = tempoline.Value;
                    prvtick = tempoline.Key;
                }
                else
                {
                    time += (((Double)prvtempo / 1000) / TimeUnit * (tick - prvtick));
                    bsettime = true;
                    break;
                }
            }

            // With no tempo change at or after the tick, the last span runs to the tick at the
            // last tempo.
            if (bsettime == false)
            {
                time += (((Double)prvtempo / 1000) / TimeUnit * (tick - prvtick));
            }

            return time;
        }

        /// <summary>
        /// Inverse of TickToTime: it advances through tempo changes while their time stays below
        /// the target, then converts the remaining time at the current tempo. With the same map,
        /// time 1250 passes the change at 960 (time 1000) and adds 480 / 250 × 250 = 480 ticks,
        /// giving 1440.
        /// </summary>
        public Int32 TimeToTick(Double time)
        {
            Int32 tick = 0;
            Int32 prvtempo = DEFAULT_TEMPO;
            Double tickingtime = 0;
            Boolean bsettick = false;
            foreach (KeyValuePair<int, int> tempoline in Tempos)
            {
                Double tmptickingtime = tickingtime + (((Double)prvtempo / 1000) / TimeUnit * (tempoline.Key - tick));
                if (tmptickingtime < time)
                {
                    tick = tempoline.Key;
                    tickingtime = tmptickingtime;
                    prvtempo = tempoline.Value;
                }
                else
                {
                    // The cast truncates toward zero, so fractional ticks are dropped.
                    tick += (Int32)((TimeUnit / ((Double)prvtempo /1000)) * (time - tickingtime));
                    bsettick = true;
                    break;
                }
            }

            if (bsettick == false)
            {
                tick += (Int32)((TimeUnit / ((Double)prvtempo /1000)) * (time - tickingtime));
            }

            return tick;
        }
    }
}
