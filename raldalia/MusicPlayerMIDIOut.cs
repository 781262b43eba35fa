/*
 * Queues the events passed in during a playback pass and sends them all to the MIDI output as
 * short messages when the pass ends.
 */
using System.Collections.Generic;
using PrilaLor;
using MusicEvent = PrilaLor.Music.MusicEvent;

namespace raldalia
{
    public class MusicPlayerMIDIOut
    {
        MIDIOut _midiout;

        public MusicPlayerMIDIOut(MIDIOut midiout)
        {
            this._midiout = midiout;
        }

        volatile List<MusicEvent> _require = new List<MusicEvent>();
        public void ProcTrack(MusicEvent musicevent)
        {
            this._require.Add(musicevent);
        }

        /// <summary>
        /// Returns 0, so the caller's start time is unchanged; clearing the list makes each event
        /// go out once.
        /// </summary>
        public int ProcFinal()
        {
            foreach (MusicEvent item in this._require)
            {
                this._midiout.SendShortMessage(
                    item.State, item.Channel, item.Data[0], item.Data.Length <= 1 ? 0 : item.Data[1]);
            }
            this._require.Clear();

            return 0;
        }
    }
}
