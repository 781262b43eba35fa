/*
 * Builds, once, the list of drum note names: entry 0 is the "no mapping" resource text, and entry
 * n + 1 names MIDI note n, so 60 is "C4". NoToNote turns out-of-range numbers into entry 0, and
 * NoteToNo returns -1 for an unknown name or for entry 0, the value ReadNotes drops as unmapped.
 */
using System.Collections.Generic;

namespace raldalia
{
    public class NoteMap
    {
        private static readonly string[] NAMES = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        private static List<string> _map;

        static NoteMap()
        {
            // 先頭は「割り当てなし」、以降は MIDI ノート番号 0 (C-1) ～ 127 (G9)
            _map = new List<string> { Properties.Resources.DrumNotMap };
            for (int no = 0; no < 128; no++)
            {
                _map.Add(NAMES[no % 12] + (no / 12 - 1));
            }
        }

        public static List<string> Map
        {
            get { return _map; }
        }

        public static string NoToNote(int no)
        {
            if (no < 0 || no + 1 >= _map.Count)
                return _map[0];
            return _map[no + 1];
        }

        public static int NoteToNo(string note)
        {
            int index = _map.IndexOf(note);
            return (index <= 0) ? -1 : index - 1;
        }
    }
}
