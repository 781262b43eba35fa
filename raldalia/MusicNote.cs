/*
 * Extends a component with stem data and a set of note heads kept in ascending step order. Each
 * head's step, direction and y position live in Head objects. The sharp, flat, natural and
 * drum-type flags live in four parallel lists that AddStep and RemoveStep keep aligned by index,
 * and every per-head accessor takes that shared index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace raldalia
{
    public class MusicNote : MusicComponent
    {
        public enum HeadDirection
        {
            dirInvalid,
            dirRight,
            dirLeft
        }

        public enum NoteDirection
        {
            dirInvalid,
            dirUp,
            dirDown
        }

        public MusicNote()
        {
            Direction = NoteDirection.dirInvalid;
            StemLength = 0.0;
            UpperLine = 0;
            LowerLine = 0;
            Sequence = 0;
        }

        /// <summary>
        /// Copies the stem data and every head with its flags. Sequence is reset to 0 instead of
        /// being copied.
        /// </summary>
        public MusicNote(MusicNote copy_from)
            : base(copy_from)
        {
            Direction = copy_from.Direction;
            StemLength = copy_from.StemLength;
            UpperLine = copy_from.UpperLine;
            LowerLine = copy_from.LowerLine;
            Sequence = 0;
            // The source heads are already ascending, so with distinct step values each AddStep
            // puts the new head at index f and the setters below reach it.
            for (int f = 0; f < copy_from.GetSteps(); f++)
            {
                AddStep(copy_from.GetStep(f));
                SetYPos(f, copy_from.GetYPos(f));
                SetHeadDir(f, copy_from.GetHeadDir(f));
                SetSharp(f, copy_from.IsSharp(f));
                SetFlat(f, copy_from.IsFlat(f));
                SetNatural(f, copy_from.IsNatural(f));
                SetDrumType(f, copy_from.GetDrumType(f));
            }
        }

        #region Steps
        public NoteDirection Direction { get; set; }

        public double StemLength { get; set; }

        public int UpperLine { get; set; }

        public int LowerLine { get; set; }

        public int Sequence { get; set; }
                
        private class Head
        {
            public Head()
            {
                Step = 0;
                Dir = HeadDirection.dirInvalid;
                YPos = 0;
            }

            public int Step { get; set; }

            public HeadDirection Dir { get; set; }

            public int YPos { get; set; }
        }        

        /// <summary>
        /// Kept sorted by Step. Index i here matches index i in the four flag lists below.
        /// </summary>
        private List<Head> _steps = new List<Head>();
        private List<bool> _sharp = new List<bool>();
        private List<bool> _flat = new List<bool>();
        private List<bool> _natural = new List<bool>();
        private List<DrumType> _drumtype = new List<DrumType>();


        /// <summary>
        /// Sorts after adding, then finds the new head by reference to insert its default flags at
        /// the same index. Example: steps 2 and 5 plus AddStep(3) give 2, 3, 5 with the new head at
        /// index 1, and the flags of step 5 move to index 2.
        /// </summary>
        public void AddStep(int step)
        {
            Head head = new Head() { Step = step };
            _steps.Add(head);
            _steps.Sort((x, y) => x.Step - y.Step);
            int no = _steps.IndexOf(head);
            _sharp.Insert(no, false);
            _flat.Insert(no, false);
            _natural.Insert(no, false);
            _drumtype.Insert(no, DrumType.Circle);
        }

        public int GetSteps()
        {
            return _steps.Count();
        }

        public int GetStep(int no)
        {
            return _steps[no].Step;
        }

        /// <summary>
        /// Changes the value in place without re-sorting, so the caller must keep the ascending
        /// order.
        /// </summary>
        public void SetStep(int no, int step)
        {
            _steps[no].Step = step;
        }

        /// <summary>
        /// Removes the head and its flags at the same index, so the lists stay aligned.
        /// </summary>
        public void RemoveStep(int no)
        {
            _steps.RemoveAt(no);
            _sharp.RemoveAt(no);
            _flat.RemoveAt(no);
            _natural.RemoveAt(no);
            _drumtype.RemoveAt(no);
        }

        public int GetYPos(int no)
        {
            return _steps[no].YPos;
        }

        public void SetYPos(int no, int ypos)
        {
            _steps[no].YPos = ypos;
        }

        public HeadDirection GetHeadDir(int no)
        {
            return _steps[no].Dir;
        }

        public void SetHeadDir(int no, HeadDirection dir)
        {
            _steps[no].Dir = dir;
        }

        /// <summary>
        /// The index must be below GetSteps, or every accessor throws ArgumentOutOfRangeException.
        /// </summary>
        public bool IsSharp(int no)
        {
            return _sharp[no];
        }

        public void SetSharp(int no, bool sharp)
        {
            _sharp[no] = sharp;
        }

        public bool IsFlat(int no)
        {
            return _flat[no];
        }

        public void SetFlat(int no, bool flat)
        {
            _flat[no] = flat;
        }

        public bool IsNatural(int no)
        {
            return _natural[no];
        }

        public void SetNatural(int no, bool natural)
        {
            _natural[no] = natural;
        }

        public DrumType GetDrumType(int no)
        {
            return _drumtype[no];
        }

        public void SetDrumType(int no, DrumType drumtype)
        {
            _drumtype[no] = drumtype;
        }
        #endregion
    }
}
