using System.Collections.Generic;

namespace raldalia
{
    public class MusicScore
    {
        public MusicScore()
        {
            this.Staffs = new List<MusicStaff>();
        }

        public string Title { get; set; }
        public string Copyright { get; set; }
        public List<MusicStaff> Staffs { get; set; }
        public int MaxKey { get; set; }
    }
}
