/*
 * Lays out a score for a fixed pixel area: how many staffs and lines fit, which bars share a line,
 * and how wide each bar is. The constructor and Update size lines from the ParenUpper and
 * ParenLower image resources. CalcColumn then rebuilds Info, with one BarInfo per bar in order,
 * and BarsPerLine, with one count per line. The page and position helpers read only BarsPerLine
 * and DisplayLines, so their results reflect the last Update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PrilaLor;

namespace raldalia
{
    class MusicScoreDrawerInfo
    {
        public MusicScore Score { get; set; }

        public int Width { get; set; }
        
        public int Height { get; set; }

        public int MaxDisplayStaffs { get; set; }
                
        public int DisplayLines { get; set; }
        
        public int HeightPerLine { get; set; }
        
        public int Bars { get; set; }

        public List<BarInfo> Info { get; set; }

        public List<int> BarsPerLine { get; set; }

        public ObservableCollection<MusicTrackInfo> TrackInfo { get; set; }

        public int DisplayStaffs { get; set; }

        public delegate void GetContextMenuEventHandler(object sender, GetContextMenuEventArgs e);
        public event GetContextMenuEventHandler OnGetContextMenu;

        public MusicScoreDrawerInfo(MusicScore score, ObservableCollection<MusicTrackInfo> trackinfo, int width, int height)
        {
            Info = new List<BarInfo>();
            BarsPerLine = new List<int>();

            Score = score;
            Width = width;
            Height = height;
            TrackInfo = trackinfo;

            // Example: Height 600 with both bracket images 40 high leaves 520, and (520 - 33) /
            // 103 truncates to 4.
            double staffs_height = (this.Height - this.GetImageInfo("ParenUpper").Height - this.GetImageInfo("ParenLower").Height);
            this.MaxDisplayStaffs = (int)((staffs_height - 33d) / 103d);

            this.Update();
        }

        public void Update()
        {
            this.DisplayStaffs = TrackInfo.Where(n => n.IsDisplay).Count();

            // Example: images 40 high and 3 displayed staffs give 40 + 103 * 2 + 40 = 286.
            double height = this.GetImageInfo("ParenUpper").Height;
            height += 103 * (this.DisplayStaffs - 1);
            height += this.GetImageInfo("ParenLower").Height;
            this.HeightPerLine = (int)height;

            // The result is truncated. The paging methods divide by it, so at least one line must
            // fit.
            this.DisplayLines = (int)((this.Height
                                       - this.GetImageInfo("ParenUpper").Height - this.GetImageInfo("ParenLower").Height)
                                       / (this.HeightPerLine + MusicScoreDrawer.MARGIN_STAFFS));

            // CalcColumn indexes the TrackInfo[0] staff and every displayed staff with these bar
            // numbers, so each of those staffs needs at least this many bars.
            this.Bars = this.Score.Staffs[0].Bars.Count;

            this.CalcColumn();
        }

        public ImageInfo GetImageInfo(string key)
        {
            return Application.Current.FindResource(key) as ImageInfo;
        }

        public void Free()
        {
            this.Score = null;

            this.Width = 0;

            this.Height = 0;

            this.DisplayLines = 0;

            this.HeightPerLine = 0;

            this.Bars = 0;

            this.Info = new List<BarInfo>();

            this.BarsPerLine = new List<int>();

            this.TrackInfo = null;
        }

        public int GetPageFromBar(int bar)
        {
            int sum = 0;
            int i = 0;
            for (i = 0; i < this.BarsPerLine.Count; i++)
            {
                sum += this.BarsPerLine[i];
                if (bar < sum)
                    break;
            }
            return i / this.DisplayLines;
        }

        public int GetBarFromPage(int page)
        {
            // Sums the bars of all earlier pages, which gives the first bar of the page. With the
            // example above, page 1 starts at bar 7.
            int sum = 0;
            int lines = page * this.DisplayLines;
            for (int i = 0; i < lines; i++)
            {
                sum += this.BarsPerLine[i];
            }
            return sum;
        }

        public int GetLineFromPage(int page)
        {
            return page * this.DisplayLines;
        }

        public int GetPages()
        {
            // Ceiling division: 3 lines at 2 per page give (3 + 1) / 2 = 2 pages.
            return (this.BarsPerLine.Count + this.DisplayLines - 1) / this.DisplayLines;
        }

        public void GetPosFromBar(int bar, ref int page, ref int line, ref int column)
        {
            int sum = 0;
            for (int i = 0; i < this.BarsPerLine.Count; i++)
            {
                if (bar < sum + this.BarsPerLine[i])
                {
                    page = i / this.DisplayLines;
                    line = i % this.DisplayLines;
                    column = bar - sum;
                    return;
                }
                sum += this.BarsPerLine[i];
            }
        }

        /// <summary>
        /// Breaks the bars into lines greedily. For each line it tries 2 bars, then 3 and so on,
        /// costing each bar in component slots. It stops when the free space per bar would fall
        /// below BAR_MARGIN_MIN or when the bars run out.
        /// </summary>
        private void CalcColumn()
        {
            this.Info.Clear();
            this.BarsPerLine.Clear();

            int bars_sum = 0;

            // Time signature of the previous line's last bar. The value -1 forces a time header on
            // the very first bar.
            int tn = -1;
            int tb = -1;

            while (bars_sum < this.Bars)
            {
                int minimum = 2;
                int step = minimum;

                // Results are kept per tried step count, so after backing off one step the
                // previous attempt's counts are still available.
                var info = new Dictionary<int, int>();
                var list_cnt = new Dictionary<int, List<int>>();
                var list_clef = new Dictionary<int, List<bool>>();
                var list_time = new Dictionary<int, List<bool>>();

                while (true)
                {
                    if (this.Bars - bars_sum < step)
                    {
                        step = this.Bars - bars_sum;
                    }

                    int sum_cnts = 0;
                    var cnts = new List<int>();
                    var list_clefs = new List<bool>();
                    var list_times = new List<bool>();
                    int line_tn = tn;
                    int line_tb = tb;
                    for (int j = 0; j < step; j++)
                    {
                        bool clefkey_header = (j == 0);
                        bool time_header = false;
                        // Time changes are judged on the staff of the first TrackInfo entry,
                        // whether or not that staff is displayed.
                        if (this.Score.Staffs[this.TrackInfo[0].No].Bars[bars_sum + j].TimeNotes != line_tn
                            || this.Score.Staffs[this.TrackInfo[0].No].Bars[bars_sum + j].TimeBase != line_tb)
                        {
                            time_header = true;
                            line_tn = this.Score.Staffs[this.TrackInfo[0].No].Bars[bars_sum + j].TimeNotes;
                            line_tb = this.Score.Staffs[this.TrackInfo[0].No].Bars[bars_sum + j].TimeBase;
                        }

                        int count = 0;
                        var display_tracks = this.TrackInfo.Where(n => n.IsDisplay);
                        foreach (var n in display_tracks)
                        {
                            if (count < this.Score.Staffs[n.No].Bars[bars_sum + j].Components.Count)
                            {
                                count = this.Score.Staffs[n.No].Bars[bars_sum + j].Components.Count;
                            }
                        }

                        // The first bar on a line adds 4 slots, a bar where the time changes adds
                        // 1, and a bar costing exactly 1 is raised to 2. Example: 3 components,
                        // first on the line with a new time, give 3 + 4 + 1 = 8. A single
                        // component gives 2, and an empty bar stays 0.
                        if (clefkey_header)
                        {
                            count += 4;
                            list_clefs.Add(true);
                        }
                        else
                        {
                            list_clefs.Add(false);
                        }

                        if (time_header)
                        {
                            count += 1;
                            list_times.Add(true);
                        }
                        else
                        {
                            list_times.Add(false);
                        }

                        if (count == 1)
                            count++;
                        sum_cnts += count;
                        cnts.Add(count);
                    }
                    info.Add(step, sum_cnts);
                    list_cnt.Add(step, cnts);
                    list_clef.Add(step, list_clefs);
                    list_time.Add(step, list_times);

                    if (this.Bars <= bars_sum + step)
                        break;

                    // Free width per bar after the bracket image and all component slots. If it is
                    // too small, the line uses one bar fewer, or keeps the minimum of 2 bars even
                    // when they overflow.
                    double minileng = ((this.Width - this.GetImageInfo("ParenUpper").Width) - (sum_cnts * MusicScoreDrawer.COMPONENT_WIDTH)) / step;
                    if (minileng < MusicScoreDrawer.BAR_MARGIN_MIN)
                    {
                        if (step <= minimum)
                            break;
                        step--;
                        break;
                    }
                    step++;
                }

                for (int j = 0; j < step; j++)
                {
                    var li = new BarInfo();
                    // Each bar gets an equal share of the line's free width plus its own slots.
                    // Example: Width 1000, bracket 20, 3 bars, 20 slots and COMPONENT_WIDTH 10
                    // give (980 - 200) / 3 = 260, so a bar of 8 slots is 340 wide.
                    li.Width = ((this.Width - this.GetImageInfo("ParenUpper").Width) - info[step] * MusicScoreDrawer.COMPONENT_WIDTH) / step
                                + list_cnt[step][j] * MusicScoreDrawer.COMPONENT_WIDTH;
                    li.Clef = list_clef[step][j];
                    li.Key = list_clef[step][j];
                    li.Time = list_time[step][j];
                    this.Info.Add(li);
                }
                this.BarsPerLine.Add(step);
                bars_sum += step;
                // Carries the last bar's time forward, so the next line shows a time header only
                // where the time changes.
                tn = this.Score.Staffs[this.TrackInfo[0].No].Bars[bars_sum - 1].TimeNotes;
                tb = this.Score.Staffs[this.TrackInfo[0].No].Bars[bars_sum - 1].TimeBase;
            }
        }

        public ContextMenu GetContextMenu(int track)
        {
            // Needs at least one subscriber. The result is whatever the handler set on the
            // arguments, or null if it set none.
            var e = new GetContextMenuEventArgs(track);
            this.OnGetContextMenu(this, e);
            return e.Result;
        }

        public class BarInfo
        {
            public double Width { get; set; }

            public bool Clef { get; set; }

            public bool Key { get; set; }

            public bool Time { get; set; }
        }

        public class GetContextMenuEventArgs : EventArgs
        {
            public int Track { get; set; }
            public ContextMenu Result { get; set; }

            public GetContextMenuEventArgs(int track)
            {
                this.Track = track;
            }
        }
    }
}
