/*
 * Groups cursor-related state: a bar index, three Point positions and InfoWidth, all publicly
 * settable.
 */
using System.Windows;

namespace raldalia
{
    class CursorInfo
    {
        public CursorInfo()
        {
            Init();
        }

        private void Init()
        {
            // LastBar starts at -1, each point at (0,0), and InfoWidth keeps 0.
            LastBar = -1;
            PosArea = new Point();
            PosBar = new Point();
            PosInner = new Point();
        }

        public int LastBar { get; set; }
        public Point PosArea { get; set; }
        public Point PosBar { get; set; }
        public Point PosInner { get; set; }
        public double InfoWidth { get; set; }

    };
};
