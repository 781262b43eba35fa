using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PrilaLor;
using raldalia.Properties;

namespace raldalia {
	/// <summary>
	/// 音楽を譜面上に描画するクラス
	/// </summary>
	internal class MusicScoreDrawer : INotifyPropertyChanged {
		public const int BAR_LINETHICKNESS = 1;
		public const int BAR_LINEMARGIN = 7;
		public const int MARGIN_LINE2 = 4;
		public const int MARGIN_NOTE = 15;
		public const int MARGIN_STAFFS = 100;
		public const int MARGIN_STAFF = 70;
		public const int UPLINE_TUPLET = 10;
		public const int UPLINE_VA = 15;
		public const int MARGIN_TIE = 6;
		public const int MARGIN_DOT = 4;
		public const int MARGIN_CLEF = 4;
		public const int COMPONENT_WIDTH = 17;
		public const int BAR_MARGIN_MIN = 80;
		public const int BEAM_LINETHICKNESS = 3;
		/// <summary>
		/// BEAM_HALFLINE is the pixel gap between staff lines (DrawBarLine spaces its five lines by
		/// it), and half of it, 4 px, is one pitch step in GetYPos; the staff itself is 4 * 8 + 1 =
		/// 33 px tall, the figure used for every staff span below.
		/// </summary>
		public const int BEAM_HALFLINE = 8;
		public const int NUMM_WIDTH = 10;
		public const int NUMM_HEIGHT = 10;
		public const int NUML_WIDTH = 14;
		public const int NUML_HEIGHT = 15;
		/// <summary>
		/// Layout and score source; most members dereference it without a null check.
		/// </summary>
		private MusicScoreDrawerInfo _info;
		private Panel _parent;

		/// <summary>
		/// Zero-based page index into the layout held by Info.
		/// </summary>
		private int _page;

		public MusicScoreDrawerInfo Info {
			get {
				return _info;
			}
			set {
				_info = value;
				if(PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Title"));
					PropertyChanged(this, new PropertyChangedEventArgs("Copyright"));
					PropertyChanged(this, new PropertyChangedEventArgs("PageDisplay"));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised from Draw's catch block with the exception message, after the error has been
		/// logged.
		/// </summary>
		public event ErrorEventHandler OnError;

		/// <summary>
		/// Shown only on the first page; any other page, or no Info, yields an empty string.
		/// </summary>
		public string Title {
			get {
				if((Info != null) && (Page == 0)) {
					return Info.Score.Title;
				}
				return "";
			}
		}

		public string Copyright {
			get {
				if((Info != null) && (Page == 0)) {
					return Info.Score.Copyright;
				}
				return "";
			}
		}

		/// <summary>
		/// One-based "current/total" text, e.g. Page 0 of a 3-page layout gives "1/3"; a page at or
		/// past the end gives an empty string.
		/// </summary>
		public string PageDisplay {
			get {
				if((Info != null) && (Page < Info.GetPages())) {
					return (Page + 1).ToString() + "/" + Info.GetPages();
				}
				return "";
			}
		}

		/// <summary>
		/// Setting the page only raises notifications; the caller must call Draw to render the new
		/// page.
		/// </summary>
		public int Page {
			get {
				return _page;
			}
			set {
				_page = value;
				if(PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Title"));
					PropertyChanged(this, new PropertyChangedEventArgs("Copyright"));
					PropertyChanged(this, new PropertyChangedEventArgs("PageDisplay"));
				}
			}
		}

		/// <summary>
		/// Octave-shift line still open while bars are drawn: Surface is the displayed-track index
		/// within the line, X where the horizontal line starts, Y its height.
		/// </summary>
		private class VaInfo {
			public VaInfo() {
				Surface = 0;
				X = 0.0;
				Y = 0.0;
			}

			public int Surface
			{ get; set; }

			public double X
			{ get; set; }

			public double Y
			{ get; set; }
		}

		/// <summary>
		/// Tie started by Note whose closing note has not been drawn yet; X is the start, and Y and
		/// Surface hold one entry per note step so chords get one arc each.
		/// </summary>
		private class TieInfo {
			public TieInfo() {
				Note = null;
				X = 0.0;
				Y = new List<double>();
				Surface = new List<int>();
			}

			public MusicNote Note
			{ get; set; }

			public double X
			{ get; set; }

			public List<double> Y
			{ get; set; }

			public List<int> Surface
			{ get; set; }
		}

		/// <summary>
		/// Stem tip of one beamed note and its beam count, 1 for an eighth up to 4 for a
		/// sixty-fourth.
		/// </summary>
		private class BeamDraw {
			public BeamDraw(double x, double y, int beam) {
				X = x;
				Y = y;
				Beam = beam;
			}

			public double X
			{ get; set; }

			public double Y
			{ get; set; }

			public int Beam
			{ get; set; }
		}

		/// <summary>
		/// Key of _canvas_map; value equality of the struct lets line/track pairs be looked up.
		/// </summary>
		private struct CanvasPos {
			public int Line {
				get; set;
			}

			public int Track {
				get; set;
			}
		}

		public class ErrorEventArgs : EventArgs {
			public string Message {
				get; set;
			}
		}

		public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

		/// <summary>
		/// Filled during Draw with the canvas of each staff surface; emptied at the start of every
		/// Draw and by Clear.
		/// </summary>
		private Dictionary<CanvasPos, Canvas> _canvas_map = new Dictionary<CanvasPos, Canvas>();

		/// <summary>
		/// Setting Page and Info through their properties runs the notifying setters, which do
		/// nothing before anyone subscribes.
		/// </summary>
		public MusicScoreDrawer(Panel parent) {
			Page = 0;
			Info = null;
			_parent = parent;
		}

		/// <summary>
		/// Any ApplicationException thrown while drawing is logged and reported through OnError;
		/// other exceptions propagate to the caller. The parent's children are replaced only once
		/// the whole page has been built, so a failure leaves the previous page on screen.
		/// </summary>
		public void Draw() {
			try {
				double x = 0;
				double y = 0;
				_canvas_map.Clear();

				// A page beyond the layout blanks the panel instead of drawing.
				if(Info.GetPages() <= Page) {
					_parent.Children.Clear();
					return;
				}

				int lineno = Info.GetLineFromPage(Page);
				int barno = Info.GetBarFromPage(Page);
				// Page-sized container; the per-track surfaces are added into it at their offsets.
				Surface panel = new Surface((int)_parent.ActualWidth, (int)_parent.ActualHeight);

				// The time signature of the bar just before the page, read from the first track in
				// TrackInfo; on the first page -1 guarantees the first bar shows its time
				// signature.
				int timenotes = (barno == 0) ? -1 : Info.Score.Staffs[Info.TrackInfo[0].No].Bars[barno - 1].TimeNotes;
				int timebase = (barno == 0) ? -1 : Info.Score.Staffs[Info.TrackInfo[0].No].Bars[barno - 1].TimeBase;
				List<TieInfo> tieinfo = new List<TieInfo>();
				List<VaInfo> vainfo = new List<VaInfo>();
				// Each pass draws one system of Info.DisplayStaffs staffs, up to Info.DisplayLines
				// systems per page.
				for(int l = 0; l < Info.DisplayLines; ++l) {
					Surface[] surface = new Surface[Info.DisplayStaffs];
					// A deferred query that is enumerated again by the inner loop below; both
					// loops visit the displayed tracks in the same order, so index i always
					// addresses the same surface.
					var tracks = from n in
								 Info.TrackInfo
								 where
									 n.IsDisplay
								 select
									 n;
					int i = 0;

					foreach(MusicTrackInfo trackinfo in tracks) {
						surface[i] = CreateSurface(trackinfo.No);
						_canvas_map.Add(new CanvasPos { Line = l, Track = i }, surface[i].Containts);
						// Staffs are shifted right by the bracket width and stacked 33 +
						// MARGIN_STAFF = 103 px apart, the same height CreateSurface and
						// GetLineHeight use.
						panel.AddSurface(x + Info.GetImageInfo("ParenUpper").Width, y + i * (33 + MARGIN_STAFF), surface[i]);
						++i;
					}
					// Staff lines start 35 px into each surface, so the bracket image is raised by
					// its own height to end where the first staff begins.
					DrawParen(panel, 0, y + 35 - Info.GetImageInfo("ParenUpper").Height);
					double right = 0;
					for(int n = 0; n < Info.BarsPerLine[lineno]; ++n) {
						// The clef flag is also passed as the key flag, so clef and key signature
						// appear only in the first bar of each line.
						bool clef = (n == 0);
						bool time = false;
						// A time signature is shown only where it differs from the previous bar's,
						// tracked across lines and pages through timenotes/timebase.
						if((Info.Score.Staffs[Info.TrackInfo[0].No].Bars[barno].TimeNotes != timenotes) || (Info.Score.Staffs[Info.TrackInfo[0].No].Bars[barno].TimeBase != timebase)) {
							time = true;
							timenotes = Info.Score.Staffs[Info.TrackInfo[0].No].Bars[barno].TimeNotes;
							timebase = Info.Score.Staffs[Info.TrackInfo[0].No].Bars[barno].TimeBase;
						}
						// term marks the score's final bar, which gets the closing double bar
						// line.
						bool term = (barno == Info.Bars - 1);
						bool drawleft = (n == 0);
						// A double left line opens a line whose first bar changes the time
						// signature, except at the very first bar.
						bool left2 = (time && (barno != 0));
						if(drawleft) {
							DrawLeftLine(panel, Info.GetImageInfo("ParenUpper").Width, y + 35, left2);
						}
						i = 0;
						foreach(MusicTrackInfo trackinfo in tracks) {
							// Every track's bar gets the same width, so bar lines align vertically
							// across staffs.
							DrawBar(surface[i], right, 35, Info.Info[barno].Width, clef, clef, time, drawleft, left2, term, Info.Score.Staffs[trackinfo.No].Bars[barno], tieinfo, vainfo, i);
							++i;
						}
						right += Info.Info[barno].Width;
						if(n == Info.BarsPerLine[lineno] - 1) {
							DrawRightLine(panel, Info.GetImageInfo("ParenUpper").Width + right, y + 35, term);
						}
						++barno;
						// Stops at the last bar of the score even if the line has room for more.
						if(barno == Info.Bars) {
							break;
						}
					}
					// Ties still open at the line end are drawn up to its right edge and then
					// dropped; DrawBarTie draws their continuation from the bar start on the next
					// line. With more than one step, the first (n+1)/2 arcs curve up and the rest
					// down, e.g. 3 steps give indices 0 and 1 up and 2 down.
					if(tieinfo.Count > 0) {
						foreach(TieInfo info in tieinfo) {
							for(int j = 0; j < info.Note.GetSteps(); ++j) {
								MusicNote.NoteDirection direction = info.Note.Direction;
								if(info.Note.GetSteps() > 1) {
									if(j < (info.Note.GetSteps() + 1) / 2) {
										direction = MusicNote.NoteDirection.dirUp;
									} else {
										direction = MusicNote.NoteDirection.dirDown;
									}
								}
								surface[info.Surface[j]].DrawArc(info.X, info.Y[j], right, info.Y[j], direction == MusicNote.NoteDirection.dirUp ? Surface.Direction.dirUp : Surface.Direction.dirDown);
							}
						}
						tieinfo.Clear();
					}
					// Open octave lines are drawn to just short of the right edge but stay in
					// vainfo; on the next line DrawBarVa finds their X right of the new bar's
					// start and restarts them there.
					if(vainfo.Count > 0) {
						foreach(VaInfo info in vainfo) {
							surface[info.Surface].DrawLine(info.X, info.Y, right - UPLINE_VA, info.Y, BAR_LINETHICKNESS, true);
						}
					}
					// Next system begins one line height plus MARGIN_STAFFS lower.
					y += Info.HeightPerLine;
					y += MARGIN_STAFFS;
					++lineno;
					if(barno == Info.Bars) {
						break;
					}
				}

				_parent.Children.Clear();
				_parent.Children.Add(panel.Containts);
			}
			catch(ApplicationException ex) {
				LogWriter.Instance.Out("MusicScoreDrawer:Draw:" + ex.Message, LogWriter.LogLevel.levelError);
				LogWriter.Instance.Out(ex.ToString(), LogWriter.LogLevel.levelError);

				if(OnError != null) {
					OnError(this, new ErrorEventArgs { Message = ex.Message });
				}
			}
		}

		/// <summary>
		/// Empties the panel without touching Info or Page.
		/// </summary>
		public void Clear() {
			_canvas_map.Clear();
			_parent.Children.Clear();
		}

		/// <summary>
		/// A staff surface is the layout width minus the bracket, and 103 px tall (33 px staff plus
		/// MARGIN_STAFF); its tooltip shows the one-based track number and the staff name.
		/// </summary>
		private Surface CreateSurface(int track) {
			return new Surface(Info.Width - Info.GetImageInfo("ParenUpper").Width, 103) {
				Containts = {
					ToolTip = Resources.ToolTipTrack + (track + 1).ToString() + "\r\n" + Resources.ToolTipName + Info.Score.Staffs[track].Name + "\r\n",
					ContextMenu = Info.GetContextMenu(track)
				}
			};
		}

		/// <summary>
		/// Total width of bar n: its header (clef, key, time) plus the stored width in
		/// Info.Info[n].
		/// </summary>
		public double CalcBarWidth(bool clef, bool key, bool time, int keyno, int n) {
			double ret = 0;

			ret += CalcBarInfoWidth(clef, key, time, keyno);
			ret += Info.Info[n].Width;

			return ret;
		}

		/// <summary>
		/// Header width using the same steps DrawBarInfo advances by. Clef: 4 + int(clef width *
		/// 1.2) + 4. Key: |Score.MaxKey| sharp widths, so every key-signature slot is the width of
		/// the largest key in the score, e.g. MaxKey -3 reserves three sharp widths. Time: a fixed
		/// 28 px slot, or else a quarter of the common-time image width as spacing.
		/// </summary>
		public double CalcBarInfoWidth(bool clef, bool key, bool time, int keyno) {
			double ret = 0;

			if(clef) {
				ret += MARGIN_CLEF;
				ret += (int)(Info.GetImageInfo("GClef").Width * 1.2);
				ret += MARGIN_CLEF;
			}

			if(key) {
				int i;
				for(i = 0; i < ((Info.Score.MaxKey > 0) ? Info.Score.MaxKey : -Info.Score.MaxKey); ++i) {
					ret += Info.GetImageInfo("Sharp").Width;
				}
			}

			if(time) {
				ret += 28;
			} else {
				ret += Info.GetImageInfo("Common").Width / 4;
			}

			return ret;
		}

		/// <summary>
		/// Brace to the left of the system: the upper image, then a vertical line down to the lower
		/// image. For n staffs the line spans 33n + 70(n - 1) px, e.g. 136 px for two staffs.
		/// </summary>
		private void DrawParen(Surface surface, double left, double top) {
			ImageInfo upper = Info.GetImageInfo("ParenUpper");
			ImageInfo lower = Info.GetImageInfo("ParenLower");
			double from = top + upper.Height;
			double to = from + 33 * Info.DisplayStaffs + MARGIN_STAFF * (Info.DisplayStaffs - 1);
			surface.DrawImage(left, top, upper, 0, 0, AlignmentX.Left, AlignmentY.Top);
			surface.DrawLine(left + upper.Width / 2, from, left + upper.Width / 2, to, BAR_LINETHICKNESS * 2, false);
			surface.DrawImage(left, to, lower, 0, 0, AlignmentX.Left, AlignmentY.Top);
		}

		private void DrawLeftLine(Surface surface, double left, double top, bool doubleline) {
			surface.DrawLine(left, top, left, top + 33 * Info.DisplayStaffs + MARGIN_STAFF * (Info.DisplayStaffs - 1), BAR_LINETHICKNESS * 2, false);
			if(doubleline) {
				surface.DrawLine(left + MARGIN_LINE2, top, left + MARGIN_LINE2, top + 33 * Info.DisplayStaffs + MARGIN_STAFF * (Info.DisplayStaffs - 1), BAR_LINETHICKNESS * 2, false);
			}
		}

		/// <summary>
		/// System-wide closing line; for the final bar a thin line at left - 6 and a 4 px thick
		/// line at left - 2 are added.
		/// </summary>
		private void DrawRightLine(Surface surface, double left, double top, bool term) {
			surface.DrawLine(left, top, left, top + 33 * Info.DisplayStaffs + MARGIN_STAFF * (Info.DisplayStaffs - 1), BAR_LINETHICKNESS * 2, false);
			if(term) {
				const int T_MEDIUM = 4;
				surface.DrawLine(left - 4 - (T_MEDIUM / 2), top, left - 4 - (T_MEDIUM / 2), top + 33 * Info.DisplayStaffs + MARGIN_STAFF * (Info.DisplayStaffs - 1), BAR_LINETHICKNESS * 2, false);
				surface.DrawLine(left - (T_MEDIUM / 2), top, left - (T_MEDIUM / 2), top + 33 * Info.DisplayStaffs + MARGIN_STAFF * (Info.DisplayStaffs - 1), T_MEDIUM, false);
			}
		}

		/// <summary>
		/// The header occupies the first CalcBarInfoWidth pixels; notes and octave lines are laid
		/// out only in the remaining width to its right.
		/// </summary>
		private void DrawBar(Surface surface, double left, double top, double width, bool clef, bool key, bool time, bool drawleft, bool left2, bool term, MusicBar bar, List<TieInfo> tieinfo, List<VaInfo> vainfo, int index) {
			DrawBarInfo(surface, left, top, width, clef, key, time, bar);
			double margin = CalcBarInfoWidth(clef, key, time, bar.Key);
			DrawBarComponents(surface, left + margin, top, width - margin, bar, tieinfo, index);
			DrawBarLine(surface, left, top, drawleft, left2, term, width);
			DrawBarVa(surface, left + margin, top, width - margin, bar, vainfo, index);
		}

		private void DrawBarInfo(Surface surface, double left, double top, double width, bool clef, bool key, bool time, MusicBar bar) {
			// Each row lists the GetYPos step for each successive sharp (yshp) or flat (yfla); the
			// row is picked by the clef's integer value.
			int[][] yshp = {
				new [] {0, 3, -1, 2, 5, 1, 4},
				new [] {2, 5, 1, 4, 7, 3, 6},
			};
			int[][] yfla = {
				new [] {4, 1, 5, 2, 6, 3, 7},
				new [] {6, 3, 7, 4, 8, 5, 9},
			};
			double pos = left;
			double y = 0;
			if(clef) {
				pos += MARGIN_CLEF;
				ImageInfo imginfo = Info.GetImageInfo("Invalid");
				// A clef other than G or F keeps the "Invalid" image and y 0.
				switch(bar.Clef) {
					case MusicClef.clefG:
						y = GetYPos(6, top);
						imginfo = Info.GetImageInfo("GClef");
						break;
					case MusicClef.clefF:
						y = GetYPos(2, top);
						imginfo = Info.GetImageInfo("FClef");
						break;
				}
				// The clef image is centred vertically on its anchor line: step 6 (top + 24) for
				// G, step 2 (top + 8) for F.
				surface.DrawImage(pos, y - imginfo.Height / 2, imginfo, 0, 0, AlignmentX.Left, AlignmentY.Top);
				pos += (int)(imginfo.Width * 1.2);
				pos += MARGIN_CLEF;
			}
			if(key) {
				double x = pos;
				for(int i = 0; i < ((bar.Key > 0) ? bar.Key : -bar.Key); ++i) {
					if(bar.Key > 0) {
						y = GetYPos(yshp[(int)bar.Clef][i], top);
						DrawAccidental(surface, x, y, MusicAccidental.accidentalSharp);
						x += Info.GetImageInfo("Sharp").Width;
					}
					if(bar.Key < 0) {
						y = GetYPos(yfla[(int)bar.Clef][i], top);
						DrawAccidental(surface, x, y, MusicAccidental.accidentalFlat);
						x += Info.GetImageInfo("Flat").Width;
					}
				}
				// Advances by the reserved width for the score's largest key, not by this bar's
				// accidental count, so notes line up across bars and staffs.
				pos += ((Info.Score.MaxKey > 0) ? Info.Score.MaxKey : -Info.Score.MaxKey) * Info.GetImageInfo("Sharp").Width;
			}
			if(time) {
				// 4/4 uses the common-time image centred in the 28 px slot; any other signature
				// stacks numerator at step 2 and denominator at step 6, both centred on the slot's
				// middle (pos + 14).
				if((bar.TimeBase == 4) && (bar.TimeNotes == 4)) {
					y = GetYPos(4, top);
					ImageInfo imginfo = Info.GetImageInfo("Common");
					surface.DrawImage(pos + ((28 - imginfo.Width) / 2), y - imginfo.Height / 2, imginfo, 0, 0, AlignmentX.Left, AlignmentY.Top);
				} else {
					double y1 = GetYPos(2, top);
					double y2 = GetYPos(6, top);
					DrawNumber(surface, pos + 14, y1, bar.TimeNotes, FontSize.fontL);
					DrawNumber(surface, pos + 14, y2, bar.TimeBase, FontSize.fontL);
				}
			}
		}

		/// <summary>
		/// Walks every component once. A component whose TupletFrom or BeamFrom is TERMINATE starts
		/// a chain, and the chain is built by following TupletTo/BeamTo until TERMINATE. The tuplet
		/// and beam are then drawn before the component's own symbol.
		/// </summary>
		private void DrawBarComponents(Surface surface, double left, double top, double width, MusicBar bar, List<TieInfo> tieinfo, int index) {
			foreach(MusicBar.PosComponent component in bar.Components) {
				if(component.Component.TupletFrom == MusicComponent.TERMINATE) {
					List<MusicBar.PosComponent> pcomps = new List<MusicBar.PosComponent>();
					MusicBar.PosComponent pcomp = component;
					do {
						pcomps.Add(pcomp);
						pcomp = pcomp.Component.TupletTo;
					} while(pcomp != MusicComponent.TERMINATE);
					DrawBarTuplet(surface, left, top, width, bar, pcomps);
				}
				if(component.Component.BeamFrom == MusicComponent.TERMINATE) {
					List<MusicBar.PosComponent> pcomps = new List<MusicBar.PosComponent>();
					MusicBar.PosComponent pcomp = component;
					do {
						pcomps.Add(pcomp);
						pcomp = pcomp.Component.BeamTo;
					} while(pcomp != MusicComponent.TERMINATE);
					DrawBarBeam(surface, left, top, width, bar, pcomps);
				}

				if(component.Component.TieFrom != null)
				{ DrawBarTie(surface, left, top, width, bar, component, tieinfo, index); }

				// Flags are drawn only for notes with no BeamTo link. Every component that is not
				// a MusicNote is cast to MusicRest, so any other type would make the cast throw.
				if(component.Component is MusicNote) {
					bool flag = true;
					if(component.Component.BeamTo != null) {
						flag = false;
					}
					DrawBarNote(surface, left, top, width, bar, component.Pos, (MusicNote)component.Component, flag);
				} else {
					DrawBarRest(surface, left, top, width, bar, component.Pos, (MusicRest)component.Component);
				}
			}
		}

		/// <summary>
		/// Horizontal position is linear in the tick position: left + 15 + (width - 30) * pos /
		/// resolution. For example, width 230 and pos at half the resolution gives left + 115. Each
		/// step gets its accidental 7 px to the left, its dots, and a head chosen by type. One stem
		/// and an optional flag are then added for the whole chord, followed by ledger lines.
		/// </summary>
		private void DrawBarNote(Surface surface, double left, double top, double width, MusicBar bar, int pos, MusicNote note, bool flag) {
			double x = left + MARGIN_NOTE + (width - MARGIN_NOTE * 2) * pos / GetResolution(bar);
			double y = 0;
			double up = -1;
			double down = -1;

			ImageInfo imginfo = Info.GetImageInfo("Invalid");
			for(int i = 0; i < note.GetSteps(); ++i) {
				y = GetYPos(note.GetYPos(i), top);
				if(note.IsSharp(i)) {
					DrawAccidental(surface, x - 7, y, MusicAccidental.accidentalSharp);
				} else if(note.IsFlat(i)) {
					DrawAccidental(surface, x - 7, y, MusicAccidental.accidentalFlat);
				} else if(note.IsNatural(i)) {
					DrawAccidental(surface, x - 7, y, MusicAccidental.accidentalNatural);
				}
				DrawDot(surface, x + BEAM_LINETHICKNESS * 2 - 2, y, note.Dot);

				imginfo = Info.GetImageInfo("Invalid");
				switch(note.Type) {
					case MusicType.length1:
						imginfo = Info.GetImageInfo("Head1");
						break;
					case MusicType.length2:
						imginfo = Info.GetImageInfo("Head2");
						break;
					case MusicType.length4:
					case MusicType.length8:
					case MusicType.length16:
					case MusicType.length32:
					case MusicType.length64:
						imginfo = Info.GetImageInfo("Head4");
						break;
				}
				// A cross drum head replaces the type-based head image.
				if(note.GetDrumType(i) == DrumType.Cross) {
					imginfo = Info.GetImageInfo("HeadCross");
				}

				// A head placed on the opposite side of the stem is shifted one head width: right
				// for stem-up notes, left for stem-down notes.
				double dx = 0;
				if(note.Direction == MusicNote.NoteDirection.dirUp && note.GetHeadDir(i) == MusicNote.HeadDirection.dirRight) {
					dx += imginfo.Width;
				}
				if(note.Direction == MusicNote.NoteDirection.dirDown && note.GetHeadDir(i) == MusicNote.HeadDirection.dirLeft) {
					dx -= imginfo.Width;
				}

				surface.DrawImage(x - imginfo.Width / 2 + dx, y - imginfo.Height / 2, imginfo, 0, 0, AlignmentX.Left, AlignmentY.Top);

				// Stem anchor: step 0's y for stem-up notes, the last step's y for stem-down
				// notes; whole notes (length1) record none.
				if(note.Type > MusicType.length1) {
					if(note.Direction == MusicNote.NoteDirection.dirUp) {
						if(i == 0) {
							up = y;
						}
					} else {
						if(i == note.GetSteps() - 1) {
							down = y;
						}
					}
				}
			}

			// Stem length in pixels is 4 * StemLength, e.g. StemLength 7 gives 28 px; the integer
			// cast drops fractions.
			int halfLine = (int)(BEAM_HALFLINE * note.StemLength / 2);
			// Relies on MusicType order: every type after length1 gets a stem, and every type
			// after length4 can get a flag.
			if(note.Type > MusicType.length1) {
				if(note.Direction == MusicNote.NoteDirection.dirUp) {
					double X = x + Info.GetImageInfo("Head2").Width / 2;

					// Cross heads have their stem shortened by 3.5 px.
					if(note.GetDrumType(0) == DrumType.Cross) {
						surface.DrawLine(X, up - halfLine, X, up - 3.5, BEAM_LINETHICKNESS / 3, false);	// STEM
					} else {
						surface.DrawLine(X, up - halfLine, X, up, BEAM_LINETHICKNESS / 3, false);	// STEM
					}
				} else {
					double X = x - Info.GetImageInfo("Head2").Width / 2 + 1.1;
					double Y = down;

					if(note.GetDrumType(note.GetSteps() - 1) == DrumType.Cross) {
						surface.DrawLine(X, Y + 3.5, X, Y + halfLine - 3.5, BEAM_LINETHICKNESS / 3, false);	// STEM
					} else {
						surface.DrawLine(X, Y, X, Y + halfLine, BEAM_LINETHICKNESS / 3, false);	// STEM
					}
				}
			}

			if(flag) {
				if(note.Type > MusicType.length4) {
					if(note.Direction == MusicNote.NoteDirection.dirUp) {
						switch(note.Type) {
							case MusicType.length8: imginfo = Info.GetImageInfo("Flag8"); break;
							case MusicType.length16: imginfo = Info.GetImageInfo("Flag16"); break;
							case MusicType.length32: imginfo = Info.GetImageInfo("Flag32"); break;
							case MusicType.length64: imginfo = Info.GetImageInfo("Flag64"); break;
						}
						y = up - halfLine;
					} else {
						switch(note.Type) {
							case MusicType.length8: imginfo = Info.GetImageInfo("FlagR8"); break;
							case MusicType.length16: imginfo = Info.GetImageInfo("FlagR16"); break;
							case MusicType.length32: imginfo = Info.GetImageInfo("FlagR32"); break;
							case MusicType.length64: imginfo = Info.GetImageInfo("FlagR64"); break;
						}

						// A downward flag is placed so its bottom edge meets the stem tip.
						y = down + halfLine - imginfo.Height + 0;
					}
					surface.DrawImage(x - imginfo.Width / 2, y, imginfo, 0, 0, AlignmentX.Left, AlignmentY.Top);
				}
			}

			DrawAddLine(surface, x, top, note.UpperLine, note.LowerLine);
		}

		/// <summary>
		/// Rests sit on the middle line (step 4), and a whole rest is centred in the bar whatever
		/// its position. Dots start from step 3, moved 8 px down for quarter rests and 8 px up for
		/// 32nd and 64th rests.
		/// </summary>
		private void DrawBarRest(Surface surface, double left, double top, double width, MusicBar bar, int pos, MusicRest rest) {
			double y = GetYPos(4, top);
			double ypos = GetYPos(3, top);
			double x = left + MARGIN_NOTE + (width - MARGIN_NOTE * 2) * pos / GetResolution(bar);
			ImageInfo imginfo = Info.GetImageInfo("Invalid");
			switch(rest.Type) {
				case MusicType.length1:
					x = left + width / 2;
					imginfo = Info.GetImageInfo("Rest1");
					break;
				case MusicType.length2:
					imginfo = Info.GetImageInfo("Rest2");
					break;
				case MusicType.length4:
					imginfo = Info.GetImageInfo("Rest4");
					ypos += 8;
					break;
				case MusicType.length8:
					imginfo = Info.GetImageInfo("Rest8");
					break;
				case MusicType.length16:
					imginfo = Info.GetImageInfo("Rest16");
					break;
				case MusicType.length32:
					imginfo = Info.GetImageInfo("Rest32");
					ypos -= 8;
					break;
				case MusicType.length64:
					imginfo = Info.GetImageInfo("Rest64");
					ypos -= 8;
					break;
			}
			DrawDot(surface, x + 7, ypos, rest.Dot);
			surface.DrawImage(x - imginfo.Width / 2, y - imginfo.Height / 2, imginfo, 0, 0, AlignmentX.Left, AlignmentY.Top);
		}

		private void DrawBarTuplet(Surface surface, double left, double top, double width, MusicBar bar,
								   List<MusicBar.PosComponent> notes) {
			// Only groups of 3 or 5 get a bracket; other counts are logged and skipped.
			if((notes.Count != 3) && (notes.Count != 5)) {
				LogWriter.Instance.Out("DrawBarTuplet: Tuplet " + notes.Count, LogWriter.LogLevel.levelNormal);
				return;
			}

			MusicNote.NoteDirection dir = MusicNote.NoteDirection.dirUp;
			double x1 = -1;
			double y1 = -1;
			double x2 = -1;
			double y2 = -1;
			// The bracket ends come from the first and last notes' stem tips, at top + int(4 *
			// (step ∓ StemLength)). Rests contribute nothing, and the direction of the last note
			// decides the side.
			foreach(MusicBar.PosComponent component in notes) {
				int pos = component.Pos;
				MusicNote note = component.Component as MusicNote;
				if(note != null) {
					dir = note.Direction;
					if(x1 < 0) {
						x1 = left + MARGIN_NOTE + (width - MARGIN_NOTE * 2) * pos / GetResolution(bar);
						if(dir == MusicNote.NoteDirection.dirUp) {
							y1 = top + (int)(1.0 * BEAM_HALFLINE * (note.GetYPos(0) - note.StemLength) / 2);
						} else {
							y1 = top + (int)(1.0 * BEAM_HALFLINE * (note.GetYPos(note.GetSteps() - 1) + note.StemLength) / 2);
						}
					}

					x2 = left + MARGIN_NOTE + (width - MARGIN_NOTE * 2) * pos / GetResolution(bar);
					if(dir == MusicNote.NoteDirection.dirUp) {
						y2 = top + (int)(1.0 * BEAM_HALFLINE * (note.GetYPos(0) - note.StemLength) / 2);
					} else {
						y2 = top + (int)(1.0 * BEAM_HALFLINE * (note.GetYPos(note.GetSteps() - 1) + note.StemLength) / 2);
					}
				}
			}
			double halfHeadWidth = Info.GetImageInfo("Head1").Width / 2;
			x1 -= halfHeadWidth;
			x2 += halfHeadWidth;

			// The bracket is drawn as two sloped segments leaving a 10 px gap around the midpoint
			// for the number. Each inner end's y comes from the line through (x1,y1) and (x2,y2).
			// For example, (100,20) to (200,40) ends the left segment at x 145 with y 29, plus
			// ymargin.
			const int length = 5;
			int ymargin = 0;
			if(dir == MusicNote.NoteDirection.dirUp) {
				ymargin -= UPLINE_TUPLET;
			} else {
				ymargin += UPLINE_TUPLET;
			}
			surface.DrawLine(x1, y1, x1, y1 + ymargin, BEAM_LINETHICKNESS / 3, false);	// STEM
			double x = (x1 + x2) / 2 - length;
			surface.DrawLine(x1, y1 + ymargin, x, x * (y2 - y1) / (x2 - x1) + (x2 * y1 - y2 * x1) / (x2 - x1) + ymargin,
							 BAR_LINETHICKNESS, false);
			DrawNumber(surface, (x1 + x2) / 2, (y1 + y2) / 2 + ymargin, notes.Count, FontSize.fontM);
			x = (x1 + x2) / 2 + length;
			surface.DrawLine(x, x * (y2 - y1) / (x2 - x1) + (x2 * y1 - y2 * x1) / (x2 - x1) + ymargin, x2, y2 + ymargin,
							 BAR_LINETHICKNESS, false);
			surface.DrawLine(x2, y2 + ymargin, x2, y2, BEAM_LINETHICKNESS / 3, false);	// STEM
		}

		/// <summary>
		/// Beam polygons for one chain. The chain is abandoned if any note is a quarter or longer.
		/// The first note's stem direction is used for every note. A chain holding no notes leaves
		/// the list empty, and Max then throws InvalidOperationException.
		/// </summary>
		private void DrawBarBeam(Surface surface, double left, double top, double width, MusicBar bar,
								 List<MusicBar.PosComponent> notes) {
			List<BeamDraw> beam = new List<BeamDraw>();
			MusicNote.NoteDirection dir = MusicNote.NoteDirection.dirInvalid;

			foreach(MusicBar.PosComponent component in notes) {
				int pos = component.Pos;
				MusicNote note = component.Component as MusicNote;
				if(note != null) {
					if(note.Type <= MusicType.length4) {
						return;
					}
					if(dir == MusicNote.NoteDirection.dirInvalid) {
						dir = note.Direction;
					}
					double x = 0;
					double y = 0;
					if(dir == MusicNote.NoteDirection.dirUp) {
						x = left + MARGIN_NOTE + (width - MARGIN_NOTE * 2) * pos / GetResolution(bar) + Info.GetImageInfo("Head4").Width / 2;
						y = top + (int)(1.0 * BEAM_HALFLINE * (note.GetYPos(0) - note.StemLength) / 2) + 0.2;
					} else {
						x = left + MARGIN_NOTE + (width - MARGIN_NOTE * 2) * pos / GetResolution(bar) - Info.GetImageInfo("Head4").Width / 2 + 0.6;
						y = top + (int)(1.0 * BEAM_HALFLINE * (note.GetYPos(note.GetSteps() - 1) + note.StemLength) / 2) - 0.2;
					}
					if(note.Type == MusicType.length8) {
						beam.Add(new BeamDraw(x, y, 1));
					} else if(note.Type == MusicType.length16) {
						beam.Add(new BeamDraw(x, y, 2));
					} else if(note.Type == MusicType.length32) {
						beam.Add(new BeamDraw(x, y, 3));
					} else if(note.Type == MusicType.length64) {
						beam.Add(new BeamDraw(x, y, 4));
					}
				}
			}

			// One pass per beam level j. In each pass, runs of adjacent notes with more than j
			// beams are joined, and an isolated note gets an 8 px stub that follows the slope to
			// its neighbour. For counts [1,2], level 0 joins both notes, and level 1 gives the
			// second note a stub reaching 8 px to its left.
			int count = (from n in beam select n.Beam).Max();
			for(int j = 0; j < count; ++j) {
				double x1 = -1;
				double y1 = -1;
				double x2 = -1;
				double y2 = -1;
				bool flag = false;
				for(int i = 0; i < beam.Count; ++i) {
					if(beam[i].Beam > j) {
						if((x1 < 0) && (y2 < 0)) {
							x1 = beam[i].X;
							y2 = beam[i].Y;
						}
					}
					// Isolated note at this level with a lighter next neighbour (or none): stub
					// pointing left from the note.
					if((i > 0) &&
					   (beam[i - 1].Beam < j + 1) &&
					   (beam[i].Beam >= j + 1) &&
					   ((i == beam.Count - 1) || (beam[i + 1].Beam < j + 1)) &&
					   ((i == beam.Count - 1) || (beam[i - 1].Beam >= beam[i + 1].Beam))
						) {
						x1 = beam[i].X - BEAM_HALFLINE;
						y2 = beam[i].Y - BEAM_HALFLINE * (beam[i - 1].Y - beam[i].Y) / (beam[i - 1].X - beam[i].X);
						x2 = beam[i].X;
						y1 = beam[i].Y;
						if(i == beam.Count - 1) {
							flag = true;
						}
					} else if((i > 0) && (beam[i - 1].Beam >= j + 1) && (beam[i].Beam >= j + 1)) {
						x2 = beam[i].X;
						y1 = beam[i].Y;
						if((i < beam.Count - 1) && (beam[i + 1].Beam < j + 1)) {
							flag = true;
						}
					} else if((i > 0) && (beam[i - 1].Beam >= j + 1) && (beam[i].Beam < j + 1)) {
						if(((i < 2) || (beam[i - 2].Beam < j + 1))
							&& ((i < 2) || (beam[i - 2].Beam <= beam[i].Beam))
							) {
							x2 = beam[i - 1].X + BEAM_HALFLINE;
							y1 = beam[i - 1].Y + BEAM_HALFLINE * (beam[i - 1].Y - beam[i].Y) / (beam[i - 1].X - beam[i].X);
							flag = true;
						}
					}
					if((i == beam.Count - 1) && (beam[i].Beam >= j + 1)) {
						flag = true;
					}
					if(flag) {
						// Deeper levels are offset 6 px per level toward the note heads, and each
						// beam is 3 px thick on that side of the stem tip. Note that x1/y2 is the
						// segment start and x2/y1 its end.
						int ymargin = (dir == MusicNote.NoteDirection.dirUp) ? (int)(BEAM_HALFLINE * 3 / 4 * j) : -(int)(BEAM_HALFLINE * 3 / 4 * j) - BEAM_LINETHICKNESS;
						int ymargin2 = ymargin + BEAM_LINETHICKNESS;
						PointCollection points = new PointCollection();
						points.Add(new Point(x1 + 0.5, y2 + ymargin));
						points.Add(new Point(x1 + 0.5, y2 + ymargin2));
						points.Add(new Point(x2 - 0.5, y1 + ymargin2));
						points.Add(new Point(x2 - 0.5, y1 + ymargin));
						surface.DrawPolygon(points);
						x1 = beam[i].X;
						y2 = beam[i].Y;
						x2 = -1;
						y1 = -1;
						flag = false;
					}
				}
			}
		}

		/// <summary>
		/// Ties are offset 6 px from the note centre, below for stem-up notes and above for
		/// stem-down notes. A matching pending TieInfo ends its arcs at this note. A note tied from
		/// a note that is no longer pending, such as one cleared at the previous line end, gets
		/// arcs from the bar's content start instead. A note with a TieTo adds a new pending entry.
		/// </summary>
		private void DrawBarTie(Surface surface, double left, double top, double width, MusicBar bar, MusicBar.PosComponent component, List<TieInfo> tieinfo, int index) {
			MusicNote currentNote = component.Component as MusicNote;
			if(currentNote == null)
			{ return; }
			int ymargin = (currentNote.Direction == MusicNote.NoteDirection.dirUp) ? BEAM_HALFLINE * 3 / 4 : -BEAM_HALFLINE * 3 / 4;
			TieInfo old_info = null;
			foreach(TieInfo info in tieinfo) {
				if(currentNote.TieFrom.Component == info.Note) {
					old_info = info;
					// Removing while iterating is followed immediately by break, so the
					// enumeration does not continue after the list changes.
					tieinfo.Remove(info);
					break;
				}
			}
			double cx = left + MARGIN_NOTE + (width - MARGIN_NOTE * 2) * component.Pos / GetResolution(bar);

			if(old_info != null) {
				for(int i = 0; i< old_info.Y.Count; ++i)
				{
					MusicNote.NoteDirection d = currentNote.Direction;
					if(old_info.Y.Count > 1)
					{
						if(i < (old_info.Y.Count+1)/2)
							d = MusicNote.NoteDirection.dirUp;
						else
							d = MusicNote.NoteDirection.dirDown;
					}

					// The arc is drawn on the current surface, not the surface index stored in the
					// pending entry.
					surface.DrawArc(old_info.X, old_info.Y[i], cx, old_info.Y[i], d == MusicNote.NoteDirection.dirUp ? Surface.Direction.dirUp : Surface.Direction.dirDown);
				}
			} else if(currentNote.TieFrom != MusicComponent.TERMINATE) {
				for(int i = 0; i<currentNote.GetSteps(); ++i)
				{
					MusicNote.NoteDirection d = currentNote.Direction;
					if(currentNote.GetSteps() > 1)
					{
						if(i < (currentNote.GetSteps()+1)/2)
							d = MusicNote.NoteDirection.dirUp;
						else
							d = MusicNote.NoteDirection.dirDown;
					}
					double Y = top + BEAM_HALFLINE * currentNote.GetYPos(i) / 2 + ymargin;

					surface.DrawArc(left, Y, cx, Y, d == MusicNote.NoteDirection.dirUp ? Surface.Direction.dirUp : Surface.Direction.dirDown);
				}
			}

			if(currentNote.TieTo != MusicComponent.TERMINATE) {
				TieInfo newinfo = new TieInfo();
				newinfo.Note = currentNote;
				newinfo.X = cx;
				for(int i = 0; i< currentNote.GetSteps(); ++i)
				{
					newinfo.Y.Add(top + BEAM_HALFLINE * currentNote.GetYPos(i) / 2 + ymargin);
					newinfo.Surface.Add(index);
				}
				tieinfo.Add(newinfo);
			}
		}

		private void DrawBarLine(Surface surface, double left, double top, bool drawleft, bool left2, bool term, double bar_width) {
			const int y_max = 33;

			if(drawleft) {
				surface.DrawLine(left, top, left, top + y_max, BAR_LINETHICKNESS * 2, false);
			}
			if(left2) {
				surface.DrawLine(left + MARGIN_LINE2, top, left + MARGIN_LINE2, top + y_max, BAR_LINETHICKNESS * 2, false);
			}
			for(int i = 0; i < 5; ++i) {
				double y = top + i * BEAM_HALFLINE + 0.5;
				surface.DrawLine(left, y, left + bar_width, y, 1, false);
			}
			surface.DrawLine(left + bar_width, top, left + bar_width, top + y_max, BAR_LINETHICKNESS * 2, false);

			if(term) {
				const int T_MEDIUM = 4;
				surface.DrawLine(left + bar_width - 4 - (T_MEDIUM / 2), top, left + bar_width - 4 - (T_MEDIUM / 2), top + y_max, BAR_LINETHICKNESS * 2, false);
				surface.DrawLine(left + bar_width - (T_MEDIUM / 2), top, left + bar_width - (T_MEDIUM / 2), top + y_max, T_MEDIUM, false);
			}
		}

		/// <summary>
		/// last is this track's pending octave line. nextflag means it started right of this bar's
		/// content start, which is how a line carried from an earlier system shows up. nextflag2
		/// covers a bar whose first octave continues from before with nothing pending. An octave
		/// value of ±12 uses the Va8 images and ±24 uses Va15. Positive values sit 15 px above the
		/// MaxMin step and negative values 15 px below it.
		/// </summary>
		private void DrawBarVa(Surface surface, double left, double top, double width, MusicBar bar, List<VaInfo> vainfo, int index) {
			int last = vainfo.FindIndex(x => x.Surface == index);
			bool nextflag = ((last != -1) && (vainfo[last].X > left));
			bool nextflag2 = ((last == -1) && (bar.Va.Count > 0) && (bar.Va[0].ContinueFrom == true));
			foreach(MusicBar.VaInfo info in bar.Va) {
				double x1 = left + MARGIN_NOTE + (width - MARGIN_NOTE * 2) * info.From / GetResolution(bar) - Info.GetImageInfo("Head4").Width / 2;
				double x2 = left + MARGIN_NOTE + (width - MARGIN_NOTE * 2) * info.To / GetResolution(bar) + Info.GetImageInfo("Head4").Width / 2;
				double top2 = 0;
				double ymargin = 0;
				if(info.Va > 0) {
					top2 = GetYPos(info.MaxMin, top) - UPLINE_VA;
					ymargin = UPLINE_VA;
				} else if(info.Va < 0) {
					top2 = GetYPos(info.MaxMin, top) + UPLINE_VA;
					ymargin = -UPLINE_VA;
				}
				ImageInfo imginfo = null;
				double margin = Info.GetImageInfo("Va15S").Width;
				// A continuation shows the short label only at the start of a new system;
				// elsewhere it shows no label and gets no label margin.
				if((info.ContinueFrom) && (info.Onlyone == false)) {
					if(nextflag || nextflag2) {
						if(Math.Abs(info.Va) == 12) {
							imginfo = Info.GetImageInfo("Va8S");
						} else if(Math.Abs(info.Va) == 24) {
							imginfo = Info.GetImageInfo("Va15S");
						}
					} else {
						imginfo = null;
						margin = 0;
					}
				} else {
					if(Math.Abs(info.Va) == 12) {
						imginfo = Info.GetImageInfo("Va8");
					} else if(Math.Abs(info.Va) == 24) {
						imginfo = Info.GetImageInfo("Va15");
					}
				}
				if(imginfo != null) {
					surface.DrawImage(x1, top2 - imginfo.Height / 2, imginfo, 0, 0, AlignmentX.Left, AlignmentY.Top);
				}
				// A continuing octave becomes or stays pending. An ending one closes the pending
				// line, or draws a bar-local line, with a hook of UPLINE_VA back toward the notes.
				// The line reaches at least half a head past the label.
				if(info.Onlyone == false) {
					if(info.ContinueTo) {
						if(nextflag && last != -1) {
							vainfo.RemoveAt(last);
							last = -1;
						}
						if(last == -1) {
							vainfo.Add(new VaInfo { X = x1 + margin, Y = top2, Surface = index });
						}
					} else if(last != -1) {
						if(nextflag) {
							vainfo[last].X = x1 + margin;
						}
						if(vainfo[last].X > x2) {
							x2 = vainfo[last].X + Info.GetImageInfo("Head4").Width / 2;
						}
						surface.DrawLine(vainfo[last].X, top2, x2, top2, BAR_LINETHICKNESS, true);
						surface.DrawLine(x2, top2, x2, top2 + ymargin, BAR_LINETHICKNESS, true);
						vainfo.RemoveAt(last);
						last = -1;
					} else {
						if(x1 + margin > x2) {
							x2 = x1 + margin + Info.GetImageInfo("Head4").Width / 2;
						}
						surface.DrawLine(x1 + margin, top2, x2, top2, BAR_LINETHICKNESS, true);
						surface.DrawLine(x2, top2, x2, top2 + ymargin, BAR_LINETHICKNESS, true);
					}
				}
			}
		}

		/// <summary>
		/// accidentalNone leaves the "Invalid" image, and drawing is skipped because imginfo still
		/// equals what GetImageInfo("Invalid") returns.
		/// </summary>
		private void DrawAccidental(Surface surface, double left, double top, MusicAccidental accidental) {
			ImageInfo imginfo = Info.GetImageInfo("Invalid");
			switch(accidental) {
				case MusicAccidental.accidentalNone:   // なし
					break;
				case MusicAccidental.accidentalNatural:
					imginfo = Info.GetImageInfo("Natural");
					break;
				case MusicAccidental.accidentalFlat:
					imginfo = Info.GetImageInfo("Flat");
					break;
				case MusicAccidental.accidentalSharp:
					imginfo = Info.GetImageInfo("Sharp");
					break;
			}
			if(imginfo != Info.GetImageInfo("Invalid")) {
				surface.DrawImage(left - imginfo.Width / 2, top - imginfo.Height / 2, imginfo, 0, 0, AlignmentX.Left, AlignmentY.Top);
			}
		}

		/// <summary>
		/// The first dot is centred 7 px right of left and each further dot is one dot width
		/// further; a count of 0 draws nothing.
		/// </summary>
		private void DrawDot(Surface surface, double left, double top, int count) {
			for(int i = 0; i < count; ++i) {
				ImageInfo imginfo = Info.GetImageInfo("Dot");
				surface.DrawImage(left + 7 - imginfo.Width / 2 + Info.GetImageInfo("Dot").Width * i,
								  top - imginfo.Height / 2, imginfo, 0, 0, AlignmentX.Left, AlignmentY.Top);
			}
		}

		/// <summary>
		/// Ledger lines are centred on left. Upper ones sit 8, 16 … px above the top line; lower
		/// ones start at 40 px, one gap below the 32 px bottom line.
		/// </summary>
		private void DrawAddLine(Surface surface, double left, double top, int upper, int lower) {
			for(int i = 0; i < upper; ++i) {
				ImageInfo imginfo = Info.GetImageInfo("AddLine");
				surface.DrawImage(left - imginfo.Width / 2, top - imginfo.Height / 2 - BEAM_HALFLINE * (i + 1), imginfo, 0, 0, AlignmentX.Left, AlignmentY.Top);
			}
			for(int i = 0; i < lower; ++i) {
				ImageInfo imginfo = Info.GetImageInfo("AddLine");
				surface.DrawImage(left - imginfo.Width / 2, top - imginfo.Height / 2 + BEAM_HALFLINE * (i + 5), imginfo, 0, 0, AlignmentX.Left, AlignmentY.Top);
			}
		}

		private enum FontSize {
			fontM,
			fontL,
		}

		/// <summary>
		/// Centres a multi-digit number on x. The first pass sums the digit image widths. The
		/// second draws digits from the least significant one leftward from x + width / 2. For 12
		/// the "2" is drawn first at the right, then the "1". Zero or negative numbers draw
		/// nothing.
		/// </summary>
		private void DrawNumber(Surface surface, double x, double y, int number, FontSize size) {
			double width = 0;
			for(int n = number; n > 0; n /= 10) {
				switch(size) {
					case FontSize.fontM:
						width += Info.GetImageInfo("NUM" + (n % 10) + "M").Width;
						break;
					case FontSize.fontL:
						width += Info.GetImageInfo("NUM" + (n % 10) + "L").Width;
						break;
				}
			}
			double dx = x + width / 2;
			for(; number > 0; number /= 10) {
				ImageInfo imginfo = Info.GetImageInfo("Invalid");
				switch(size) {
					case FontSize.fontM:
						imginfo = Info.GetImageInfo("NUM" + (number % 10) + "M");
						break;
					case FontSize.fontL:
						imginfo = Info.GetImageInfo("NUM" + (number % 10) + "L");
						break;
				}
				surface.DrawImage(dx - imginfo.Width, y - imginfo.Height / 2, imginfo, 0, 0, AlignmentX.Left, AlignmentY.Top);
				dx -= imginfo.Width;
			}
		}

		/// <summary>
		/// Converts a pitch step to pixels at 4 px per step: step 0 is the top staff line and step
		/// 8 the bottom line (top + 32).
		/// </summary>
		private double GetYPos(double ypos, double top) {
			return top + ypos * BEAM_HALFLINE / 2;
		}

		/// <summary>
		/// Ticks per bar in integer arithmetic: RESOLUTION for 4/4, 3 * RESOLUTION / 4 for 3/4 or
		/// 6/8.
		/// </summary>
		private int GetResolution(MusicBar bar) {
			return bar.TimeNotes * MusicBar.RESOLUTION / bar.TimeBase;
		}

		/// <summary>
		/// Position of a bar on the current page. It starts past the bracket image, adds
		/// DisplayStaffs * 103 px per row while skipping that row's bars, then adds the widths of
		/// the preceding bars in the target row.
		/// </summary>
		public void GetBarPos(int row, int column, int staff, ref double x, ref double y) {
			x = Info.GetImageInfo("ParenUpper").Width;
			y = Info.GetImageInfo("ParenUpper").Height;
			int lineno = Info.GetLineFromPage(Page);
			int barno = Info.GetBarFromPage(Page);
			for(int i = 0; i < row; ++i) {
				y += Info.DisplayStaffs * 103;
				barno += Info.BarsPerLine[lineno];
				++lineno;
			}
			for(int i = 0; i < column; ++i) {
				x += Info.Info[barno].Width;
				++barno;
			}
		}

		/// <summary>
		/// Pixel height of one system, 103 px per displayed staff, e.g. 206 for two staffs.
		/// </summary>
		public int GetLineHeight() {
			return Info.DisplayStaffs * 103;
		}
	}
}
