/*
 * Runs the main window of a MIDI score viewer and player: a file is read into a Music object,
 * analyzed into a MusicScore and MusicBarInfo timing table, laid out by a MusicScoreDrawerInfo,
 * and shown one or two pages at a time while MusicPlayer plays it. Opening always goes through
 * CloseInternal, which stops playback and, while a draw worker is running, sets _drawend_event and
 * defers the next step (such as OpenCallback) to OnRunworkerCompleted. OpenCallback starts a
 * BackgroundWorker whose loop marshals DrawThreadUI onto the UI thread about every 16 ms.
 * DrawThreadUI redraws pages when the shared _redraw flag is set or the page changes, and moves
 * the play cursor. Window and device settings are loaded from ConfigRaldalia at construction and
 * saved on closing; per-file track settings and drum mappings live in files beside the executable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Shell;
using System.Windows.Xps;
using PrilaLor;
using Microsoft.Win32;
using raldalia.Properties;

namespace raldalia
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// DrawCursor skips recomputing the cursor's inner position unless _redraw is set or
        /// _cursor_count is a multiple of this value, for example on counts 0, 5, 10.
        /// </summary>
        private const int CURSOR_INTERVAL = 5;
        /// <summary>
        /// Non-null only between OpenCallback starting the draw loop and OnRunworkerCompleted
        /// tearing it down; CloseInternal and the OpenCallback error paths test it to tell whether
        /// a loop must be stopped or state must be reset directly.
        /// </summary>
        private volatile BackgroundWorker _draw_worker = null;
        /// <summary>
        /// Saved settings record for the open file, holding one MusicTrackInfo per track; null
        /// while no file is open, and merged back into the stored list when the file closes.
        /// </summary>
        private MusicFileInfo _currentfileinfo;
        /// <summary>
        /// Routed commands handled by this window; the constructor gives only Play, Pause and Stop
        /// key gestures (F5, F6 and F7).
        /// </summary>
        public static readonly RoutedUICommand PlayList = new RoutedUICommand();
        public static readonly RoutedUICommand CloseFile = new RoutedUICommand();
        public static readonly RoutedUICommand Option = new RoutedUICommand();
        public static readonly RoutedUICommand About = new RoutedUICommand();
        public static readonly RoutedUICommand Play = new RoutedUICommand();
        public static readonly RoutedUICommand Stop = new RoutedUICommand();
        public static readonly RoutedUICommand Pause = new RoutedUICommand();
        public static readonly RoutedUICommand Next = new RoutedUICommand();
        public static readonly RoutedUICommand Prev = new RoutedUICommand();
        public static readonly RoutedUICommand Help = new RoutedUICommand();

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Zero-based bar the cursor is in, assigned by DrawCursor from the player's time and reset
        /// to 0 on close. While a file is open the setter also syncs cursor visibility, sets
        /// LastBar to -1 so the cached bar geometry is recomputed, and sets _redraw.
        /// </summary>
        public int Bar
        {
            get { return this._bar; }
            set
            {
                this._bar = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Bar"));
                    this.PropertyChanged(this, new PropertyChangedEventArgs("BarDisplay"));
                }
                if (this._currentfile != "")
                {
                    this._cursor.Visibility = this.IsShowCursor ? Visibility.Visible : Visibility.Hidden;
                    this._cursorinfo.LastBar = -1;
                    this._redraw = true;
                }
            }
        }

        /// <summary>
        /// One-based bar number for display, so Bar 0 shows as 1; with no score loaded it shows 0,
        /// matching Bars.
        /// </summary>
        public int BarDisplay
        {
            get
            {
                if (this._score != null)
                {
                    return this.Bar + 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Bar count taken from the first staff of the analyzed score, or 0 with no score;
        /// listeners are told to re-read it after each open and close.
        /// </summary>
        public int Bars
        {
            get
            {
                if (this._score != null)
                {
                    return this._score.Staffs[0].Bars.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// When a file is open the setter applies the new visibility at once and forces cursor
        /// geometry and the page to be redrawn; LoadConfig sets it before any file is open, so then
        /// only the field and notification change.
        /// </summary>
        public bool IsShowCursor
        {
            get { return this._isshowcursor; }
            set
            {
                this._isshowcursor = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsShowCursor"));
                }
                if (this._currentfile != "")
                {
                    this._cursor.Visibility = this.IsShowCursor ? Visibility.Visible : Visibility.Hidden;
                    this._cursorinfo.LastBar = -1;
                    this._redraw = true;
                }
            }
        }

        /// <summary>
        /// The assigned value is ignored: any assignment selects one page, and only when the mode
        /// actually changes. Both mode notifications are raised so the paired menu items stay
        /// exclusive, and UpdateDisplayPage re-shows the staffs.
        /// </summary>
        public bool IsDisplaySingle
        {
            get { return this._config.DisplayPages == 1; }
            set
            {
                if (this._config.DisplayPages != 1)
                {
                    this._config.DisplayPages = 1;
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsDisplaySingle"));
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsDisplayTwoup"));
                    this.UpdateDisplayPage();
                }
            }
        }

        /// <summary>
        /// Mirror of IsDisplaySingle for two pages side by side; any assignment selects two-page
        /// mode if it is not already active.
        /// </summary>
        public bool IsDisplayTwoup
        {
            get { return this._config.DisplayPages == 2; }
            set
            {
                if (this._config.DisplayPages != 2)
                {
                    this._config.DisplayPages = 2;
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsDisplaySingle"));
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsDisplayTwoup"));
                    this.UpdateDisplayPage();
                }
            }
        }

        /// <summary>
        /// Mouse behavior over the staff pane: plain pointer, or hand mode where a press and drag
        /// scrolls the pane.
        /// </summary>
        enum MouseMode
        {
            MouseSelect,
            MouseHand,
        }

        /// <summary>
        /// Any assignment switches to select mode and restores the pane cursor captured in the
        /// constructor before any cursor change.
        /// </summary>
        public bool IsMouseSelect
        {
            get { return (this._mousemode == MouseMode.MouseSelect); }
            set
            {
                this._mousemode = MouseMode.MouseSelect;
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsMouseSelect"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsMouseHand"));
                this._staffpane.Cursor = this._cursor_select;
            }
        }

        /// <summary>
        /// Any assignment switches to hand mode and shows the open-hand cursor; OnMouseDown and
        /// OnMouseUp swap it for the closed hand during a drag.
        /// </summary>
        public bool IsMouseHand
        {
            get { return (this._mousemode == MouseMode.MouseHand); }
            set
            {
                this._mousemode = MouseMode.MouseHand;
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsMouseSelect"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsMouseHand"));
                this._staffpane.Cursor = this._cursor_handopen;
            }
        }
        #endregion

        #region Private variables
        /// <summary>
        /// Created and loaded in LoadConfig and written back in SaveConfig; its DisplayPages value
        /// (set to 1 or 2 through the properties above) drives paging, cursor placement and the
        /// next and previous page steps.
        /// </summary>
        private ConfigRaldalia _config = null;
        /// <summary>
        /// Raw content read from the MIDI file by MusicReaderMIDI; null means no file is open,
        /// which disables the play and navigation commands.
        /// </summary>
        private Music _music = null;
        /// <summary>
        /// Analyzed score; its first staff defines the bar count and the key used when measuring a
        /// bar's leading signature width.
        /// </summary>
        private MusicScore _score = null;
        private MusicPlayer _player = null;
        /// <summary>
        /// Maps real playback time to bars (GetBarFromRealTime) and bars to time spans (InRealTime
        /// with Start and Length), used for seeking and for cursor placement within a bar.
        /// </summary>
        private MusicBarInfo _barinfo = null;
        private int _bar = 0;

        // Draw
        private List<Draw> _drawer = new List<Draw>();
        /// <summary>
        /// Layout shared by both on-screen page drawers and by printing: page count, page of a bar,
        /// first bar of a page and each bar's position and width.
        /// </summary>
        private MusicScoreDrawerInfo _drawer_info = null;
        private int _cursor_count = 0;
        /// <summary>
        /// Cached geometry of the bar the cursor last occupied; LastBar of -1 forces DrawCursor to
        /// recompute it.
        /// </summary>
        private CursorInfo _cursorinfo = new CursorInfo();
        private MouseMode _mousemode = MouseMode.MouseSelect;
        private Cursor _cursor_select;
        private Cursor _cursor_handopen;
        private Cursor _cursor_handclose;
        /// <summary>
        /// True only while a hand drag is in progress and the pane has captured the mouse.
        /// </summary>
        private Boolean _ishand = false;
        private bool _isshowcursor = true;
        /// <summary>
        /// Last mouse position in staff pane coordinates during a hand drag; each move scrolls by
        /// the difference from it.
        /// </summary>
        private Point _handlast = new Point();

        // Draw state
        private int _lastpage = 0;
        /// <summary>
        /// Shared request to repaint, set by many UI handlers and consumed by DrawThreadUI on the
        /// UI thread, which clears it after drawing and moving the cursor.
        /// </summary>
        private bool _redraw = false;
        /// <summary>
        /// Path of the open file, or the empty string when none is open; OpenInternal compares
        /// against it and several setters only touch the cursor when it is non-empty.
        /// </summary>
        private string _currentfile = "";
        /// <summary>
        /// Last player time DrawThreadUI acted on; -1 never equals a real time, so the next tick
        /// always does its work.
        /// </summary>
        private int _lastpos = -1;

        // Close
        private delegate void CloseCallback(Object param);
        /// <summary>
        /// Step to run once closing finishes, with its argument; stored when the close has to wait
        /// for the draw worker, then run and cleared in OnRunworkerCompleted.
        /// </summary>
        private CloseCallback _closecallback = null;
        private Object _closecallbackparam = null;

        /// <summary>
        /// Stop signal for the draw loop: set by CloseInternal and DrawerOnError, reset by
        /// OpenCallback before a new worker starts.
        /// </summary>
        private ManualResetEvent _drawend_event = new ManualResetEvent(false);

        // PlayList
        private PlayList _playlist = null;

        // DrumSettings
        private DrumSettings _drumsettings = new DrumSettings();
        #endregion

        /// <summary>
        /// Binds one page drawer to the staff grid whose visibility and DataContext it controls,
        /// and to the score grid it draws on, which also gives the cursor's origin.
        /// </summary>
        private class Draw
        {
            public MusicScoreDrawer Drawer { get; set; }
            public Grid Staff { get; set; }
            public Grid Score { get; set; }
        }

        /// <summary>
        /// Order matters: the player must exist before LoadConfig writes devices and volume into
        /// it, logging must be set up before loading can log errors, and the drawers are built
        /// after the config is loaded because DisplayPages decides the second staff's visibility.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();

            // Initialize
            this._player = new MusicPlayer();
            // Player events may arrive off the UI thread; both handlers marshal to the dispatcher.
            this._player.OnError += new MusicPlayer.ErrorEventHandler(this.PlayerOnError);
            this._player.OnEnd += new MusicPlayer.EndEventHandler(this.PlayerOnEnd);

            this.InitLog();
            this.LoadConfig();

            // InputGestureText
            Play.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.None, this.CreateInputGestureText(Key.F5, ModifierKeys.None)));
            // The third argument is the display text for the gesture, built by
            // CreateInputGestureText, for example just "F6" with no modifier.
            Pause.InputGestures.Add(new KeyGesture(Key.F6, ModifierKeys.None, this.CreateInputGestureText(Key.F6, ModifierKeys.None)));
            Stop.InputGestures.Add(new KeyGesture(Key.F7, ModifierKeys.None, this.CreateInputGestureText(Key.F7, ModifierKeys.None)));

            // Two fixed drawers, one per displayable page; DisplayPages above 2 would still only
            // use these two.
            this._drawer.Add(new Draw() { Staff = this._staff1, Score = this._score1, Drawer = new MusicScoreDrawer(this._score1) });
            this._drawer.Add(new Draw() { Staff = this._staff2, Score = this._score2, Drawer = new MusicScoreDrawer(this._score2) });
            this._staff1.Visibility = Visibility.Visible;
            // Only the second staff depends on the setting; the first is always shown.
            if (this._config.DisplayPages >= 2)
            {
                this._staff2.Visibility = Visibility.Visible;
            }
            else
            {
                this._staff2.Visibility = Visibility.Collapsed;
            }

            foreach (Draw draw in this._drawer)
            {
                draw.Drawer.OnError += new MusicScoreDrawer.ErrorEventHandler(this.DrawerOnError);
            }

            // DataContext
            this._menu.DataContext = this;
            // The menu and bar counters bind to this window's notifying properties; each staff
            // binds to its own drawer, and position and player info bind to the player.
            this._bar_current.DataContext = this;
            this._bar_total.DataContext = this;
            foreach (Draw draw in this._drawer)
            {
                draw.Staff.DataContext = draw.Drawer;
            }
            this._pos.DataContext = this._player;
            this._playerinfo.DataContext = this._player;

            // Hook MusicTrack Event
            MusicTrackInfo.OnInit += new MusicTrackInfo.InitHandler(this.MusicTrackInitHandler);
            // MusicTrackInitHandler and MusicTrackFreeHandler attach and detach this window's
            // per-track handlers on the track passed as sender.
            MusicTrackInfo.OnFree += new MusicTrackInfo.FreeHandler(this.MusicTrackFreeHandler);

            this._MRU.OpenMRU += new MRU.OpenMRUEventHandler(this.OnMRU);

            // Remembered before any cursor change so IsMouseSelect can restore the pane's default
            // cursor.
            this._cursor_select = this._staffpane.Cursor;
            this._cursor_handopen = new Cursor(Application.GetResourceStream(new Uri("Res/HandOpen.cur", UriKind.Relative)).Stream);
            this._cursor_handclose = new Cursor(Application.GetResourceStream(new Uri("Res/HandClose.cur", UriKind.Relative)).Stream);

            // Sets the play and pause buttons and refreshes command states before any file is
            // open.
            this.UpdateUI();
        }

        /// <summary>
        /// A cancelled or closed dialog returns without touching the open file; otherwise opening
        /// goes through OpenInternal, which ignores the file already open.
        /// </summary>
        private void ExecOpen(object sender, ExecutedRoutedEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:ExecOpen:Command Open", LogWriter.LogLevel.levelMore);
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = Properties.Resources.OpenDialogFilter;
            bool? result = dlg.ShowDialog();
            if (result.HasValue == false || result.Value == false)
            {
                return;
            }
            this.OpenInternal(dlg.FileName);
        }

        private void ExecPrint(object sender, ExecutedRoutedEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:ExecPrint:Command Print", LogWriter.LogLevel.levelMore);
            this.PrintStaff();
        }

        /// <summary>
        /// Only requests shutdown; saving of settings is done in Window_Closing.
        /// </summary>
        private void ExecExit(object sender, ExecutedRoutedEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:ExecClose:Command Exit", LogWriter.LogLevel.levelMore);
            App.Current.Shutdown();
        }

        private void ExecCloseFile(object sender, ExecutedRoutedEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:ExecClose:Command Close", LogWriter.LogLevel.levelMore);
            this.CloseInternal();
        }

        /// <summary>
        /// The help target is the executable's directory joined directly with a resource string and
        /// started through the shell; any failure is logged and shown, not thrown.
        /// </summary>
        private void ExecHelp(object sender, ExecutedRoutedEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:ExecHelp:Command Help", LogWriter.LogLevel.levelMore);
            try
            {
                string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                System.Diagnostics.Process.Start(dir + Properties.Resources.HelpURL);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Out("MainWindow:ExecHelp:" + ex.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(ex.ToString(), LogWriter.LogLevel.levelError);
                MessageBox.Show(this, Properties.Resources.HelpError + "[" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Loads the stored file list fresh, restores the dialog's saved position and size, and
        /// shows it modally. Once it closes, its geometry and the list it may have edited are saved
        /// back.
        /// </summary>
        private void ExecPlayList(object sender, ExecutedRoutedEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:ExecPlayList:Command PlayList", LogWriter.LogLevel.levelMore);
            MusicFileInfoList fileinfo_list = this.LoadFileInfo();
            this._playlist = new PlayList(fileinfo_list);
            this._playlist.Owner = this;
            this._playlist._fileitems.Initialize(fileinfo_list.Record, this._playlist._trackpane);
            this._playlist.OnOpen += new PlayList.OpenHandler(this.OnPlayListOpen);
            this._playlist.Left = this._config.PlayListX;
            this._playlist.Top = this._config.PlayListY;
            this._playlist.Width = this._config.PlayListWidth;
            this._playlist.Height = this._config.PlayListHeight;
            try
            {
                this._playlist.ShowDialog();
                this._config.PlayListX = this._playlist.Left;
                this._config.PlayListY = this._playlist.Top;
                this._config.PlayListWidth = this._playlist.Width;
                this._config.PlayListHeight = this._playlist.Height;
                this.SaveFileInfo(fileinfo_list);
                // Detaching the handler and dropping the reference ends this dialog session;
                // OnPlayListOpen relies on _playlist being set while the dialog is shown.
                this._playlist.OnOpen -= new PlayList.OpenHandler(this.OnPlayListOpen);
                this._playlist = null;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Out("MainWindow:LoadFileInfo:" + ex.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(ex.ToString(), LogWriter.LogLevel.levelError);
            }
        }

        /// <summary>
        /// Called from the modal playlist; closing it lets ShowDialog in ExecPlayList return and
        /// save the list.
        /// </summary>
        private void OnPlayListOpen(string filename)
        {
            this.OpenInternal(filename);
            this._playlist.Close();
        }

        /// <summary>
        /// The dialog edits a copy of the drum settings, so cancelling leaves the current mappings
        /// untouched; on confirmation the devices and a fresh copy of the edited settings are taken
        /// over.
        /// </summary>
        private void ExecOption(object sender, ExecutedRoutedEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:ExecOption:Command Option", LogWriter.LogLevel.levelMore);
            OptionDialog option = new OptionDialog();
            // Copies are made in both directions so the dialog's object and the window's settings
            // never share one instance.
            DrumSettings drumsettings = new DrumSettings(this._drumsettings);
            option.Owner = this;
            option.MIDI_in = (int)this._player.DeviceIn;
            option.MIDI_out = (int)this._player.DeviceOut;
            option.DrumSettings = drumsettings;
            option.OnDefault += new OptionDialog.DefaultHandler(this.OnOptionDefault);
            try
            {
                if (option.ShowDialog() != true)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Out("MainWindow:ExecOption:" + ex.Message, LogWriter.LogLevel.levelError);
            }
            this._player.DeviceIn = (uint)option.MIDI_in;
            this._player.DeviceOut = (uint)option.MIDI_out;
            this._drumsettings = new DrumSettings(drumsettings);
        }

        /// <summary>
        /// Resets the dialog's device choices to 0 and its copy of the drum settings, not the live
        /// ones.
        /// </summary>
        private void OnOptionDefault(OptionDialog sender)
        {
            sender.MIDI_in = 0;
            sender.MIDI_out = 0;
            sender.DrumSettings.Initialize();
        }

        private void ExecAbout(object sender, ExecutedRoutedEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:ExecAbout:Command Version", LogWriter.LogLevel.levelMore);
            AboutDialog about = new AboutDialog();
            about.Owner = this;
            about.ShowDialog();
        }

        /// <summary>
        /// Does nothing with no file. Resetting _lastpage and _lastpos and setting _redraw makes
        /// the next draw tick repaint the current spread.
        /// </summary>
        private void ExecPlay(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                LogWriter.Instance.Out("MainWindow:ExecPlay:Command Play", LogWriter.LogLevel.levelMore);
                if (this._music == null)
                {
                    return;
                }
                this._lastpage = 0;
                this._lastpos = -1;
                this._redraw = true;
                // Track settings are handed to the player only for the span of playback; Stop and
                // Pause pass null again.
                this._player.SetTrackInfo(this._currentfileinfo.TrackInfos);
                this._player.Start();
                // Track rows cannot be reordered while playing; Stop and Pause re-enable dragging.
                this._trackitems.Draggable = false;
                this.UpdateUI();
            }
            catch (ApplicationException ex)
            {
                LogWriter.Instance.Out("MainWindow:PlayStart:" + ex.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(ex.ToString(), LogWriter.LogLevel.levelError);
                MessageBox.Show(this, Properties.Resources.PlayError + "[" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Play is offered when a file is loaded and playback is not already running, which
        /// includes the paused state.
        /// </summary>
        private void CanExecPlay(object sender, CanExecuteRoutedEventArgs e)
        {
            bool enable = true;
            if (this._music == null)
            {
                enable = false;
            }
            else if (this._player.State == MusicPlayer.PlayingState.Playing)
            {
                enable = false;
            }
            e.CanExecute = enable;
        }

        /// <summary>
        /// Besides stopping, returns the page state to 0 and requests a redraw so the display
        /// follows the reset position.
        /// </summary>
        private void ExecStop(object sender, ExecutedRoutedEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:ExecStop:Command Stop", LogWriter.LogLevel.levelMore);
            try
            {
                this._player.Stop();
                this._player.SetTrackInfo(null);
                this._trackitems.Draggable = true;
                this.UpdateUI();
                this._lastpage = 0;
                this._redraw = true;
            }
            catch (ApplicationException ex)
            {
                LogWriter.Instance.Out("MainWindow:PlayStop:" + ex.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(ex.ToString(), LogWriter.LogLevel.levelError);
                MessageBox.Show(this, Properties.Resources.StopError + "[" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Stop is offered while playing or paused.
        /// </summary>
        private void CanExecStop(object sender, CanExecuteRoutedEventArgs e)
        {
            bool enable = true;
            if (this._music == null)
            {
                enable = false;
            }
            else if (this._player.State == MusicPlayer.PlayingState.NotPlay)
            {
                enable = false;
            }
            e.CanExecute = enable;
        }

        /// <summary>
        /// Unlike Stop, leaves the page state alone so the display stays where playback halted.
        /// </summary>
        private void ExecPause(object sender, ExecutedRoutedEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:ExecPause:Command Pause", LogWriter.LogLevel.levelMore);
            this._player.Pause();
            this._player.SetTrackInfo(null);
            this._trackitems.Draggable = true;
            this.UpdateUI();
        }

        /// <summary>
        /// Pause is offered only while actually playing.
        /// </summary>
        private void CanExecPause(object sender, CanExecuteRoutedEventArgs e)
        {
            bool enable = true;
            if (this._music == null)
            {
                enable = false;
            }
            else if (this._player.State == MusicPlayer.PlayingState.NotPlay ||
                this._player.State == MusicPlayer.PlayingState.Pausing)
            {
                enable = false;
            }
            e.CanExecute = enable;
        }

        /// <summary>
        /// Jumps to the first page of the next spread. If playing, playback is paused around the
        /// seek and then restarted through the same commands, so button states and track info stay
        /// in step.
        /// </summary>
        private void ExecNext(object sender, ExecutedRoutedEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:ExecNext:Command Next", LogWriter.LogLevel.levelMore);
            if (this._drawer_info == null)
            {
                return;
            }
            bool restart = false;
            if (this._player.State == MusicPlayer.PlayingState.Playing)
            {
                restart = true;
                Pause.Execute(null, this);
            }
            // Example with two pages shown and the cursor on page 3: 2 * (3 / 2) + 2 = 4, the left
            // page of the next spread; with one page shown it is simply page + 1.
            int nextpage = this._config.DisplayPages * (this.GetDrawPage() / this._config.DisplayPages) + this._config.DisplayPages;
            // Past the last page the position moves to TotalTime - 1, the last playable time,
            // which also disables Next.
            if (this._drawer_info.GetPages() <= nextpage)
            {
                this._player.RealTime = this._player.TotalTime - 1;
            }
            else
            {
                // Otherwise seeks to the start time of the first bar on that page.
                int nextbar = this._drawer_info.GetBarFromPage(nextpage);
                this._player.RealTime = this._barinfo.InRealTime[nextbar].Start;
            }
            if (restart)
            {
                Play.Execute(null, this);
            }            
        }

        /// <summary>
        /// Next is disabled with no file, no layout, or when the position is already at TotalTime -
        /// 1 or later.
        /// </summary>
        private void CanExecNext(object sender, CanExecuteRoutedEventArgs e)
        {
            bool enable = true;
            if (this._music == null)
            {
                enable = false;
            }
            else if (this._drawer_info == null)
            {
                enable = false;
            }
            else if ((this._player.TotalTime - 1) <= this._player.RealTime)
            {
                enable = false;
            }
            e.CanExecute = enable;
        }

        /// <summary>
        /// Moves to the spread before the current one, not to the start of the current spread,
        /// pausing and restarting playback around the seek as ExecNext does.
        /// </summary>
        private void ExecPrev(object sender, ExecutedRoutedEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:ExecPrev:Command Prev", LogWriter.LogLevel.levelMore);
            if (this._drawer_info == null)
            {
                return;
            }
            bool restart = false;
            if (this._player.State == MusicPlayer.PlayingState.Playing)
            {
                restart = true;
                Pause.Execute(null, this);
            }
            // Example with two pages shown: page 5 gives 2 * (5 / 2) - 2 = 2; page 1 gives -2,
            // which the next test treats as the start.
            int prevpage = this._config.DisplayPages * (this.GetDrawPage() / this._config.DisplayPages) - this._config.DisplayPages;
            // Zero or less seeks to time 0; otherwise to the start of the first bar on that page.
            if (prevpage <= 0)
            {
                this._player.RealTime = 0;
            }
            else
            {
                int prevbar = this._drawer_info.GetBarFromPage(prevpage);
                this._player.RealTime = this._barinfo.InRealTime[prevbar].Start;
            }
            if (restart)
            {
                Play.Execute(null, this);
            }
        }

        /// <summary>
        /// Prev is disabled with no file, no layout, or when already at time 0.
        /// </summary>
        private void CanExecPrev(object sender, CanExecuteRoutedEventArgs e)
        {
            bool enable = true;
            if (this._music == null)
            {
                enable = false;
            }
            else if (this._drawer_info == null)
            {
                enable = false;
            }
            else if (this._player.RealTime <= 0)
            {
                enable = false;
            }
            e.CanExecute = enable;
        }

        /// <summary>
        /// Opens only the first command-line file; a first argument beginning with "/" (such as
        /// "/debug") means no file is opened at all.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> files = (Application.Current as App).Files;
            if (files.Count > 0)
            {
                if (files[0].StartsWith("/")) { return; }
                this.OpenInternal(files[0]);
            }
        }

        /// <summary>
        /// CloseInternal may only signal the draw worker and return; the open file's track settings
        /// are then written when the worker completes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:Window_Closing:Event Closing", LogWriter.LogLevel.levelMore);
            this.CloseInternal();
            this.SaveConfig();

            // Handlers are detached with fresh delegates, which match the originals because they
            // target the same instance method.
            this._MRU.OpenMRU -= new MRU.OpenMRUEventHandler(this.OnMRU);
            this._player.OnError -= new MusicPlayer.ErrorEventHandler(this.PlayerOnError);
            this._player.OnEnd -= new MusicPlayer.EndEventHandler(this.PlayerOnEnd);
            foreach (Draw draw in this._drawer)
            {
                draw.Drawer.OnError -= new MusicScoreDrawer.ErrorEventHandler(this.DrawerOnError);
            }
        }

        /// <summary>
        /// Accepts any file drop while dragging; the extension is checked only on drop.
        /// </summary>
        private void OnDragOver(Object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.All;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only the first dropped file is considered and it must end in ".mid" in any letter case;
        /// anything else is ignored silently.
        /// </summary>
        private void OnDrop(Object sender, DragEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:OnDrop:Event Drop", LogWriter.LogLevel.levelMore);
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }
            string[] filenames = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (filenames == null || filenames.Count() == 0)
            {
                return;
            }
            if (System.IO.Path.GetExtension(filenames[0]).ToLower() != ".mid")
            {
                return;
            }
            this.OpenInternal(filenames[0]);
        }

        /// <summary>
        /// Normalizes the zoom text on focus loss. Example: "123.7%" loses the "%", becomes 1.237,
        /// stays within the slider range and is written back as "123%". Unparsable text becomes
        /// "100%".
        /// </summary>
        private void zoom_value_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                string s = this._zoom_value.Text;
                if (s.Length > 0 && s[s.Length - 1] == '%')
                {
                    s = s.Substring(0, s.Length - 1);
                }
                // The text is a percentage while the slider value is a factor, so 100 maps to 1.0.
                double value = double.Parse(s) / 100.0;
                if (value < this._zoom.Minimum) { value = this._zoom.Minimum; }
                if (value > this._zoom.Maximum) { value = this._zoom.Maximum; }
                this._zoom_value.Text = ((int)(value * 100)).ToString() + "%";
            }
            catch (Exception)
            {
                this._zoom_value.Text = "100%";
            }
        }

        /// <summary>
        /// Supplies the staff context menu with the clicked track's settings as DataContext; if no
        /// track number matches, the DataContext is null.
        /// </summary>
        private void OnDisplayContextMenu(Object sender, MusicScoreDrawerInfo.GetContextMenuEventArgs e)
        {
            ContextMenu menu = Application.Current.FindResource("MenuStaff") as ContextMenu;
            menu.DataContext = this._currentfileinfo.TrackInfos.ToList().Find(delegate(MusicTrackInfo x) { return (x.No == e.Track); });
            e.Result = menu;
        }

        /// <summary>
        /// Positions are read before zooming. With Ctrl held each wheel notch changes zoom by 0.1
        /// whatever the delta size; in every case the pane then scrolls to the content point times
        /// zoom minus the pointer's offset in the pane. Example: content x 100, zoom 1.5, pointer
        /// 40 in the pane gives offset 110.
        /// </summary>
        private void OnMouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Double x = e.GetPosition(this._staffs).X;
            Double y = e.GetPosition(this._staffs).Y;
            Double width = e.GetPosition(this._staffpane).X;
            Double height = e.GetPosition(this._staffpane).Y;
            if (Keyboard.Modifiers == (ModifierKeys.Control))
            {
                if (e.Delta < 0) { this._zoom.Value -= 0.1; }
                else { this._zoom.Value += 0.1; }
            }
            this._staffpane.ScrollToHorizontalOffset(x * this._zoom.Value - width);
            this._staffpane.ScrollToVerticalOffset(y * this._zoom.Value - height);
        }

        /// <summary>
        /// Invoke runs the message box synchronously on the UI thread, so the raising thread waits
        /// until it is dismissed.
        /// </summary>
        private void PlayerOnError(object sender, MusicPlayer.ErrorEventArgs e)
        {
            this.Dispatcher.Invoke((Action)delegate
            {
                MessageBox.Show(this, Properties.Resources.PlayingError + "[" + e.Message + "]");
            });
        }

        /// <summary>
        /// The end of playback changes the player state, so buttons and command states are
        /// refreshed on the UI thread.
        /// </summary>
        private void PlayerOnEnd(object sender, MusicPlayer.EndEventArgs e)
        {
            this.Dispatcher.Invoke((Action)delegate
            {
               this.UpdateUI();
            });
        }

        /// <summary>
        /// A drawing error stops the draw loop before the message is shown.
        /// </summary>
        private void DrawerOnError(object sender, MusicScoreDrawer.ErrorEventArgs e)
        {
            this.Dispatcher.Invoke((Action)delegate
            {
                this._drawend_event.Set();
                MessageBox.Show(this, Properties.Resources.DrawingError + "[" + e.Message + "]");
            });
        }

        /// <summary>
        /// Vetoes hiding the last visible staff and showing more staffs than the layout's
        /// MaxDisplayStaffs.
        /// </summary>
        private void TrackCanChangeDisplay(object sender, MusicTrackInfo.CanChangeDisplayEventArgs e)
        {
            e.Result = true;
            if (e.Enable == false && this._drawer_info.DisplayStaffs == 1)
            {
                e.Result = false;
            }
            if (e.Enable && this._drawer_info.MaxDisplayStaffs <= this._drawer_info.DisplayStaffs)
            {
                e.Result = false;
            }
        }

        /// <summary>
        /// Player type changes are refused during playback and when the system reports no MIDI
        /// input devices through midiInGetNumDevs.
        /// </summary>
        private void TrackOnCanChangePlayerType(object sender, MusicTrackInfo.CanChangePlayerTypeEventArgs e)
        {
            e.Result = true;
            if (this._player.State == MusicPlayer.PlayingState.Playing)
            {
                e.Result = false;
            }
            if (Win32MIDI.midiInGetNumDevs() == 0)
            {
                e.Result = false;
            }
        }

        /// <summary>
        /// A volume change is copied to every other track on the same MIDI channel. Only differing
        /// volumes are assigned, so if those assignments re-enter this handler the loop finds
        /// nothing left to change.
        /// </summary>
        private void TrackOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Volume")
            {
                int no = (sender as MusicTrackInfo).No;
                for (int i = 0; i < this._music.MusicTracks.Count; i++)
                {
                    // Indexes both MusicTracks and TrackInfos by i, and MusicTracks by the
                    // sender's No.
                    if (no != i && 
                        this._music.MusicTracks[i].Channel == this._music.MusicTracks[no].Channel &&
                        this._currentfileinfo.TrackInfos[i].Volume != this._currentfileinfo.TrackInfos[no].Volume)
                    {
                        this._currentfileinfo.TrackInfos[i].Volume = this._currentfileinfo.TrackInfos[no].Volume;
                    }
                }
            }
            // Showing or hiding a staff changes the layout, so the pages are repainted.
            if (e.PropertyName == "IsDisplay")
            {
                this._redraw = true;
            }
        }

        /// <summary>
        /// Raised when track rows are reordered; the staff order on the page follows, so a repaint
        /// is requested.
        /// </summary>
        private void TrackItemOnChanged()
        {
            this._redraw = true;
        }

        private void OnMRU(object sender, MRU.OpenMRUEventArgs e)
        {
            this.OpenInternal(e.Name);
        }

        /// <summary>
        /// Every property change of a track refreshes the layout. If the change left no staff
        /// displayed, the sender is made visible again.
        /// </summary>
        private void TrackPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this._drawer_info.Update();
            if (this._drawer_info.DisplayStaffs == 0)
            {
                (sender as MusicTrackInfo).IsDisplay = true;
            }
        }

        /// <summary>
        /// Two PropertyChanged handlers are attached; TrackPropertyChanged is added first, so the
        /// layout update runs before the volume and redraw handling.
        /// </summary>
        private void MusicTrackInitHandler(object sender, EventArgs e)
        {
            MusicTrackInfo track = sender as MusicTrackInfo;
            track.PropertyChanged += new PropertyChangedEventHandler(this.TrackPropertyChanged);
            track.CanChangeDisplay += new MusicTrackInfo.CanChangeDisplayEventHandler(this.TrackCanChangeDisplay);
            track.CanChangePlayerType += new MusicTrackInfo.CanChangePlayerTypeEventHandler(this.TrackOnCanChangePlayerType);
            track.PropertyChanged += new PropertyChangedEventHandler(this.TrackOnPropertyChanged);
        }

        /// <summary>
        /// Removes exactly what MusicTrackInitHandler added.
        /// </summary>
        private void MusicTrackFreeHandler(object sender, EventArgs e)
        {
            MusicTrackInfo track = sender as MusicTrackInfo;
            track.PropertyChanged -= new PropertyChangedEventHandler(this.TrackPropertyChanged);
            track.CanChangeDisplay -= new MusicTrackInfo.CanChangeDisplayEventHandler(this.TrackCanChangeDisplay);
            track.CanChangePlayerType -= new MusicTrackInfo.CanChangePlayerTypeEventHandler(this.TrackOnCanChangePlayerType);
            track.PropertyChanged -= new PropertyChangedEventHandler(this.TrackOnPropertyChanged);
        }

        /// <summary>
        /// The log sits in the current working directory and is replaced on every start;
        /// File.Delete does not fail when the file is absent.
        /// </summary>
        private void InitLog()
        {
            string filename = "raldalia.log";
            File.Delete(filename);
            LogWriter.Instance = new LogWriterFile(filename);
            List<string> args = System.Environment.GetCommandLineArgs().ToList();
            // "/debug" anywhere on the command line raises logging to the maximum level; otherwise
            // only errors are written.
            if(args.FindIndex(x => x == "/debug") != -1)
            {
                LogWriter.Instance.Level = PrilaLor.LogWriter.LogLevel.levelMax;
            }
            else
            {
                LogWriter.Instance.Level = PrilaLor.LogWriter.LogLevel.levelError;
            }
        }

        /// <summary>
        /// Copies every stored setting onto the window, panes and player, then loads the MRU list
        /// and drum settings.
        /// </summary>
        private void LoadConfig()
        {
            this._config = new ConfigRaldalia();
            this._config.Load();

            // ConfigObject to WindowObject
            this.Left = this._config.WindowX;
            this.Top = this._config.WindowY;
            this.Width = this._config.WindowWidth;
            this.Height = this._config.WindowHeight;
            this._staffpane.ScrollToHorizontalOffset(this._config.ScrollX);
            this._staffpane.ScrollToVerticalOffset(this._config.ScrollY);
            // Column and row sizes are restored as star weights, so they keep their proportions
            // rather than fixed pixel sizes.
            this._maingrid.ColumnDefinitions[0].Width = new GridLength(this._config.MainWidth, GridUnitType.Star);
            this._maingrid.ColumnDefinitions[2].Width = new GridLength(this._config.InfoWidth, GridUnitType.Star);
            this._maingrid.RowDefinitions[0].Height = new GridLength(this._config.InfoCommonHeight, GridUnitType.Star);
            this._maingrid.RowDefinitions[2].Height = new GridLength(this._config.InfoTrackHeight, GridUnitType.Star);
            this._zoom.Value = this._config.Zoom;
            this.IsShowCursor = this._config.ShowCursor;
            this._player.DeviceIn = this._config.MIDIin;
            this._player.DeviceOut = this._config.MIDIout;
            this._player.Volume = this._config.Volume;
            this._MRU.Load(this._config);

            this.LoadFileInfo();
            this.LoadDrumSettings();
        }

        /// <summary>
        /// Reverse of LoadConfig, then writes the config and the drum settings.
        /// </summary>
        private void SaveConfig()
        {
            // WindowObject to ConfigObject
            if (this.WindowState == WindowState.Normal)
            {
                // Window bounds are stored only in the normal state, so a maximized or minimized
                // window does not overwrite the restore position and size.
                this._config.WindowX = this.Left;
                this._config.WindowY = this.Top;
                this._config.WindowWidth = this.Width;
                this._config.WindowHeight = this.Height;
            }
            this._config.ScrollX = this._staffpane.HorizontalOffset;
            this._config.ScrollY = this._staffpane.VerticalOffset;
            this._config.MainWidth = this._maingrid.ColumnDefinitions[0].Width.Value;
            this._config.InfoWidth = this._maingrid.ColumnDefinitions[2].Width.Value;
            this._config.InfoCommonHeight = this._maingrid.RowDefinitions[0].Height.Value;
            this._config.InfoTrackHeight = this._maingrid.RowDefinitions[2].Height.Value;
            this._config.Zoom = this._zoom.Value;
            this._config.ShowCursor = this.IsShowCursor;
            this._config.MIDIin = this._player.DeviceIn;
            this._config.MIDIout = this._player.DeviceOut;
            this._MRU.Save(this._config);
            this._config.Volume = this._player.Volume;

            this._config.Save();
            this.SaveDrumSettings();
        }

        /// <summary>
        /// Reads the stored per-file track settings from the executable's directory. A missing file
        /// gives an empty list silently; other errors are logged and the list is returned as it
        /// stands.
        /// </summary>
        private MusicFileInfoList LoadFileInfo()
        {
            MusicFileInfoList list = new MusicFileInfoList();
            try
            {
                string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                list.Load(new StreamReader(dir + "\\" + Properties.Resources.FileInfo, System.Text.Encoding.GetEncoding("UTF-8")));
            }
            catch (System.IO.FileNotFoundException) { }
            catch (Exception ex)
            {
                LogWriter.Instance.Out("MainWindow:LoadFileInfo:" + ex.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(ex.ToString(), LogWriter.LogLevel.levelError);
            }
            return list;
        }

        /// <summary>
        /// Overwrites the whole file as UTF-8; failures are only logged.
        /// </summary>
        private void SaveFileInfo(MusicFileInfoList item)
        {
            try
            {
                string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                item.Save(new StreamWriter(dir + "\\" + Properties.Resources.FileInfo, false, System.Text.Encoding.GetEncoding("UTF-8")));
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Out("MainWindow:SaveFileInfo:" + ex.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(ex.ToString(), LogWriter.LogLevel.levelError);
            }
        }

        /// <summary>
        /// A missing or unreadable file falls back to the default mappings, so _drumsettings is
        /// always usable for analysis.
        /// </summary>
        private void LoadDrumSettings()
        {
            try
            {
                string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                this._drumsettings.Load(new StreamReader(dir + "\\" + Properties.Resources.DrumSettings, System.Text.Encoding.GetEncoding("UTF-8")));
            }
            catch (System.IO.FileNotFoundException)
            {
                this._drumsettings.Initialize();
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Out("MainWindow:LoadDrumSettings:" + ex.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(ex.ToString(), LogWriter.LogLevel.levelError);
                this._drumsettings.Initialize();
            }
        }

        /// <summary>
        /// Overwrites the drum settings file; failures are only logged.
        /// </summary>
        private void SaveDrumSettings()
        {
            try
            {
                string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                this._drumsettings.Save(new StreamWriter(dir + "\\" + Properties.Resources.DrumSettings, false, System.Text.Encoding.GetEncoding("UTF-8")));
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Out("MainWindow:SaveDrumSettings:" + ex.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(ex.ToString(), LogWriter.LogLevel.levelError);
            }
        }

        /// <summary>
        /// Re-opening the file already open does nothing. Otherwise the open runs as the close
        /// callback: immediately when nothing is open, or after the draw worker has finished.
        /// </summary>
        private void OpenInternal(string filename)
        {
            if (this._currentfile == filename) { return; }
            this.CloseInternal(new CloseCallback(this.OpenCallback), filename);
        }

        /// <summary>
        /// Builds all per-file state in order: read the MIDI file, analyze it, match or create its
        /// stored track settings, set up the track list and layout, start the draw loop and hand
        /// the music to the player.
        /// </summary>
        private void OpenCallback(Object filename)
        {
            try
            {
                // Set first so the error handlers can name the file and remove it from the MRU
                // list.
                this._currentfile = (string)filename;
                this._music = new Music();
                // FileMode.Open throws FileNotFoundException, an IOException, for a missing file.
                using (FileStream fs = new FileStream(this._currentfile, FileMode.Open))
                {
                    MusicReaderMIDI reader = new MusicReaderMIDI();
                    reader.Read(this._music, fs);
                }
                MusicAnalyzer analyzer = new MusicAnalyzer();
                this._score = new MusicScore();
                this._barinfo = new MusicBarInfo();
                // Analysis fills both the score and the bar timing table and uses the current drum
                // mappings, so changed mappings take effect on the next open.
                analyzer.Analyze(this._music, this._score, this._barinfo, this._drumsettings.Mappings);
                this._lastpage = 0;
                MusicFileInfoList list = LoadFileInfo();
                bool newtrack = false;
                // Looks up saved settings by title, path and track count with a freshly loaded
                // list; newtrack comes back true when a new record was made, which is then saved
                // below.
                this._currentfileinfo = list.FindFileInfo(this._music.Title, this._currentfile, this._music.MusicTracks.Count, ref newtrack);
                foreach (MusicTrackInfo track in this._currentfileinfo.TrackInfos)
                {
                    // Links each track's settings to its MIDI track by No before the per-track
                    // handlers are hooked.
                    track.Staff = this._music.MusicTracks[track.No];
                    MusicTrackInfo.Init(track);
                }

                this._trackitems.ItemsSource = this._currentfileinfo.TrackInfos;
                this._trackitems.Initialize(this._currentfileinfo.TrackInfos, this._trackpane);

                this._trackitems.ItemChanged += new DraggableList<MusicTrackInfo>.ChangeItemEventHandler(this.TrackItemOnChanged);
                // The layout is sized from the first score grid's current rendered size.
                this._drawer_info = new MusicScoreDrawerInfo(this._score, this._currentfileinfo.TrackInfos, (int)this._score1.ActualWidth, (int)this._score1.ActualHeight);
                this._drawer_info.Update();
                this._drawer_info.OnGetContextMenu += new MusicScoreDrawerInfo.GetContextMenuEventHandler(this.OnDisplayContextMenu);
                // For a new record every staff is shown, and the list holding it is saved at once.
                if (newtrack)
                {
                    foreach (MusicTrackInfo track in this._currentfileinfo.TrackInfos)
                    {
                        track.IsDisplay = true;
                    }
                    this.SaveFileInfo(list);
                }

                // The drawers get consecutive pages 0 and 1, the first spread.
                int i = 0;
                foreach (Draw draw in this._drawer)
                {
                    draw.Drawer.Info = this._drawer_info;
                    draw.Drawer.Page = i;
                    i++;
                }

                if (this.IsShowCursor)
                {
                    this._cursor.Visibility = Visibility.Visible;
                }
                // Cleared before the worker starts because the previous close or a drawing error
                // left it set.
                this._drawend_event.Reset();
                this._draw_worker = new BackgroundWorker();
                this._draw_worker.WorkerReportsProgress = false;
                this._draw_worker.DoWork += new DoWorkEventHandler(this.DrawThread);
                this._draw_worker.RunWorkerAsync();

                // Guarantees the first tick paints, since the loop otherwise waits for a time
                // change.
                this._redraw = true;
                this._player.SetMusic(this._music);

                this.UpdateUI();

                // Records the file in the MRU menu and the taskbar jump list's recent items.
                this._MRU.UseItem(this._currentfile);
                JumpPath path = new JumpPath();
                path.Path = this._currentfile;
                JumpList.AddToRecentCategory(path);
                JumpList jumplist = JumpList.GetJumpList(Application.Current);
                jumplist.Apply();

                this.Title = Properties.Resources.MainTitle + " - " + (new FileInfo(this._currentfile)).Name;

                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Bars"));
                }
            }
            catch (System.IO.IOException ex)
            {
                // An unreadable or missing file is also dropped from the MRU list.
                LogWriter.Instance.Out("MainWindow:Open:" + ex.Message, LogWriter.LogLevel.levelError);
                MessageBox.Show(this, Properties.Resources.FileOpenError + "[" + this._currentfile + "]");
                this._MRU.RemoveItem(this._currentfile);
                // If the draw worker was never created, the half-built state is discarded so no
                // file counts as open; once it exists, the regular close path owns the cleanup.
                if (this._draw_worker == null) { this._currentfile = ""; this._music = null; }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Out("MainWindow:Open:" + ex.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(ex.ToString(), LogWriter.LogLevel.levelError);
                MessageBox.Show(this, Properties.Resources.FileOpenError + "[" + ex.Message + "]");
                if (this._draw_worker == null) { this._currentfile = ""; this._music = null; }
            }
        }

        /// <summary>
        /// With no file open, or no draw worker, the callback runs at once. Otherwise playback is
        /// stopped, the player detached, the callback stored and the worker signalled; the rest of
        /// the teardown runs in OnRunworkerCompleted.
        /// </summary>
        private void CloseInternal(CloseCallback callback = null, Object param = null)
        {
            if (this._currentfile != "")
            {
                // Going through the Stop command also clears the player's track info and
                // re-enables row dragging.
                Stop.Execute(null, this);
                this._player.SetMusic(null);
                if (this._draw_worker != null)
                {
                    this._closecallback = callback;
                    this._closecallbackparam = param;
                    // Hooked only here, so the teardown runs only for a close requested through
                    // this method.
                    this._draw_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OnRunworkerCompleted);
                    // The loop checks this event at the start of each pass, so it exits within one
                    // tick.
                    this._drawend_event.Set();

                    // Title
                    this.Title = Properties.Resources.MainTitle;
                    return;
                }
            }
            if (callback != null)
            {
                callback(param);
            }
        }

        /// <summary>
        /// Runs on the UI thread after the draw loop ends. Frees the tracks, merges their settings
        /// into a freshly loaded list and saves it, clears every per-file field, releases the
        /// layout and drawers, then runs any pending callback such as opening the next file.
        /// </summary>
        private void OnRunworkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            foreach (MusicTrackInfo track in this._currentfileinfo.TrackInfos)
            {
                MusicTrackInfo.Free(track);
            }

            this._trackitems.ItemChanged -= new DraggableList<MusicTrackInfo>.ChangeItemEventHandler(this.TrackItemOnChanged);
            {
                // A fresh load keeps edits made meanwhile, for example in the playlist dialog,
                // while this file's record is updated.
                MusicFileInfoList list = this.LoadFileInfo();
                list.UpdateFileInfo(this._currentfileinfo);
                this.SaveFileInfo(list);
                this._currentfileinfo = null;
                this._trackitems.ItemsSource = null;
                this._music = null;
                this._score = null;
                this._barinfo = null;
                this._currentfile = "";
                this._lastpage = 0;
                // _currentfile is already empty here, so the Bar setter only raises notifications
                // and leaves the cursor alone.
                this.Bar = 0;
                this._drawer_info.OnGetContextMenu -= new MusicScoreDrawerInfo.GetContextMenuEventHandler(this.OnDisplayContextMenu);
                this._drawer_info.Free();
                this._drawer_info = null;

                foreach (Draw draw in this._drawer)
                {
                    draw.Drawer.Clear();
                    draw.Drawer.Info = null;
                }
            }
            // The worker is dropped after its handlers are removed; OpenCallback creates a new one
            // for each file.
            this._draw_worker.DoWork -= new DoWorkEventHandler(this.DrawThread);
            this._draw_worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.OnRunworkerCompleted);
            this._draw_worker = null;
            // Hidden here; OpenCallback shows it again if cursor display is enabled.
            this._cursor.Visibility = Visibility.Hidden;
            this.UpdateUI();
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("Bars"));
            }
            // Cleared after running so a later close without a callback does not repeat it.
            if (this._closecallback != null)
            {
                this._closecallback(this._closecallbackparam);
                this._closecallback = null;
                this._closecallbackparam = null;
            }
        }

        /// <summary>
        /// Loop body of the draw worker: polls the stop event without blocking, runs DrawThreadUI
        /// synchronously on the UI thread and sleeps 16 ms, so ticks come at most about 60 times
        /// per second.
        /// </summary>
        private void DrawThread(Object sender, DoWorkEventArgs e)
        {
            LogWriter.Instance.Out("MainWindow:DrawThread:Start", LogWriter.LogLevel.levelMore);
            while (true)
            {
                if (this._drawend_event.WaitOne(0)) { break; }
                // Skips the call when the application object is gone, for example during shutdown.
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(this.DrawThreadUI));
                }
                Thread.Sleep(16);
            }
            LogWriter.Instance.Out("MainWindow:DrawThread:End", LogWriter.LogLevel.levelMore);
        }

        /// <summary>
        /// Repaints only when a redraw was requested or the spread changed, and otherwise only
        /// moves the cursor. Returns at once when nothing was requested and the player time has not
        /// moved since the last tick.
        /// </summary>
        private void DrawThreadUI()
        {
            if (this._redraw == false && this._lastpos == this._player.RealTime)
            {
                return;
            }
            this._lastpos = this._player.RealTime;
            // First page of the spread holding the current page: with two pages, page 3 gives 2 *
            // (3 / 2) = 2.
            int nextpage = this._config.DisplayPages * (this.GetDrawPage() / this._config.DisplayPages);
            if (this._redraw || this._lastpage != nextpage)
            {
                // A spread beyond the layout's page count is not drawn and _lastpage is left
                // unchanged.
                if (nextpage < this._drawer_info.GetPages())
                {
                    for (int i = 0; i < this._config.DisplayPages; i++)
                    {
                        this._drawer[i].Drawer.Page = nextpage + i;
                        this._drawer[i].Drawer.Draw();
                    }
                    this._lastpage = nextpage;
                }
            }

            this.DrawCursor();

            // Cleared only after DrawCursor, which also tests it.
            this._redraw = false;
        }

        /// <summary>
        /// Prints every page of the current layout by rebuilding each page off-screen with a new
        /// drawer on the shared layout, wrapping it in a FixedPage and writing the document to the
        /// chosen queue.
        /// </summary>
        private void PrintStaff()
        {
            // Nothing is printed with no file open.
            if (this._drawer_info == null)
            {
                return;
            }

            // プリントダイアログを開く
            PrintDialog dialog = new PrintDialog();
            bool? result = dialog.ShowDialog();
            if (result != true)
            {
                return;
            }
            PrintQueue queue = dialog.PrintQueue;
            XpsDocumentWriter writer = PrintQueue.CreateXpsDocumentWriter(queue);
            FixedDocument fixdocument = new FixedDocument();
            // Page size is in device-independent units of 1/96 inch, so 816 by 1056 is 8.5 by 11
            // inches.
            fixdocument.DocumentPaginator.PageSize = new Size(816, 1056);

            for (int i = 0; i < this._drawer_info.GetPages(); i++)
            {
                PageContent pagecontent = new PageContent();

                // Each printed page copies the first on-screen staff's size, and its score area
                // copies the first score grid's margin.
                Grid canvas = new Grid();
                canvas.Width = this._staff1.Width;
                canvas.Height = this._staff1.Height;

                Canvas page = this.CopyGrid(this._score1);
                canvas.Children.Add(page);

                // A separate drawer is used so printing does not change the on-screen drawers'
                // pages.
                MusicScoreDrawer pagedrawer = new MusicScoreDrawer(page);
                pagedrawer.Info = this._drawer_info;
                pagedrawer.Page = i;

                TextBlock title = this.CopyTextBlock(this._title1);
                title.Text = pagedrawer.Title;
                canvas.Children.Add(title);

                TextBlock info = this.CopyTextBlock(this._info1);
                info.Text = pagedrawer.Copyright;
                canvas.Children.Add(info);

                TextBlock pagedisplay = this.CopyTextBlock(this._page_display1);
                pagedisplay.Text = pagedrawer.PageDisplay;
                canvas.Children.Add(pagedisplay);
                // Drawn after the header texts are added, so the page is complete before it goes
                // into the document.
                pagedrawer.Draw();

                FixedPage fixpage = new FixedPage();
                fixpage.Children.Add(canvas);
                pagecontent.Child = fixpage;
                fixdocument.Pages.Add(pagecontent);
            }

            // All pages are sent in one write after the loop.
            writer.Write(fixdocument);
        }

        /// <summary>
        /// Shows Pause while playing and Play otherwise, then asks WPF to re-query every command's
        /// CanExecute, since player state changes do not trigger that by themselves.
        /// </summary>
        private void UpdateUI()
        {
            switch (this._player.State)
            {
                case MusicPlayer.PlayingState.Playing:
                    this._play.Visibility = Visibility.Collapsed;
                    this._pause.Visibility = Visibility.Visible;
                    break;
                case MusicPlayer.PlayingState.Pausing:
                    this._play.Visibility = Visibility.Visible;
                    this._pause.Visibility = Visibility.Collapsed;
                    break;
                case MusicPlayer.PlayingState.NotPlay:
                    this._play.Visibility = Visibility.Visible;
                    this._pause.Visibility = Visibility.Collapsed;
                    break;
            }
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Builds the menu text for a key gesture: only Alt or Control alone add a localized prefix
        /// and "+", so F5 with no modifier gives "F5" and combined modifiers give just the key
        /// name.
        /// </summary>
        private string CreateInputGestureText(Key key, ModifierKeys modifier)
        {
            string result = "";
            switch (modifier)
            {
                case ModifierKeys.Alt:
                    result = Properties.Resources.GestureAlt + "+";
                    break;
                case ModifierKeys.Control:
                    result = Properties.Resources.GestureControl + "+";
                    break;
            }
            result += key.ToString();
            return result;
        }

        /// <summary>
        /// Page holding the current playback position; requires an open file since it uses the bar
        /// table and the layout.
        /// </summary>
        private int GetDrawPage()
        {
            // A time at or past TotalTime is clamped to TotalTime - 1 so the end of the song maps
            // to the last bar.
            int infotime = this._player.RealTime;
            if (this._player.TotalTime <= infotime)
            {
                infotime = this._player.TotalTime - 1;
            }
            int bar = this._barinfo.GetBarFromRealTime(infotime);
            return this._drawer_info.GetPageFromBar(bar);
        }

        /// <summary>
        /// Places the cursor: finds the current bar, recomputes that bar's cached position and
        /// leading signature width when the bar changed or a redraw is pending, then places the
        /// cursor inside the bar by elapsed time.
        /// </summary>
        private void DrawCursor()
        {
            if (this.IsShowCursor == false)
            {
                return;
            }
            int infotime = this._player.RealTime;
            if (this._player.TotalTime <= infotime)
            {
                infotime = this._player.TotalTime - 1;
            }
            // Uses the same clamped time as GetDrawPage, so cursor and page agree at the end of
            // the song.
            this.Bar = this._barinfo.GetBarFromRealTime(infotime);
            if (this._redraw || this._cursorinfo.LastBar != this.Bar)
            {
                int page = 0;
                int line = 0;
                int column = 0;
                this._drawer_info.GetPosFromBar(this.Bar, ref page, ref line, ref column);
                // Picks which drawer shows that page: with two pages, page 5 gives 5 % 2 = 1, the
                // right-hand staff.
                int index = page % this._config.DisplayPages;

                // Origin of that page's score area in the staff container's coordinates, to which
                // positions within the page are added.
                this._cursorinfo.PosArea = this._drawer[index].Score.TransformToVisual(this._staffs).Transform(new Point(0, 0));

                double x = 0;
                double y = 0;
                this._drawer[index].Drawer.GetBarPos(line, column, 0, ref x, ref y);
                this._cursorinfo.PosBar = new Point(x, y);
                // Width of the clef, key and time signature at the start of the bar, which the
                // cursor skips before moving through the notes.
                this._cursorinfo.InfoWidth = this._drawer[index].Drawer.CalcBarInfoWidth(this._drawer_info.Info[this.Bar].Clef, this._drawer_info.Info[this.Bar].Key, this._drawer_info.Info[this.Bar].Time, this._score.Staffs[0].Bars[this.Bar].Key);
                this._cursorinfo.LastBar = this.Bar;
            }

            // 重い処理なので毎回はしない
            if (this._redraw == false && this._cursor_count % CURSOR_INTERVAL != 0)
            {
                // The count advances on skipped calls too, so the multiple check cycles.
                this._cursor_count++;
                return;
            }
            this._cursor_count++;

            // Moves linearly across the bar's usable width by elapsed time. Example: bar at x 100,
            // margin 10, signature width 40, bar width 300, start 1000, length 2000, time 2000:
            // usable 300 - 40 - 20 = 240, so x = 100 + 10 + 40 + 1000 * 240 / 2000 = 270.
            this._cursorinfo.PosInner = new Point(
                this._cursorinfo.PosBar.X + MusicScoreDrawer.MARGIN_NOTE + this._cursorinfo.InfoWidth + (this._player.RealTime - this._barinfo.InRealTime[this.Bar].Start) * (this._drawer_info.Info[this.Bar].Width - this._cursorinfo.InfoWidth - MusicScoreDrawer.MARGIN_NOTE * 2) / this._barinfo.InRealTime[this.Bar].Length,
                this._cursorinfo.PosBar.Y
                );

            // The cursor is positioned through its margin as area origin plus position within the
            // page.
            this._cursor.Margin = new Thickness(this._cursorinfo.PosArea.X + this._cursorinfo.PosInner.X, this._cursorinfo.PosArea.Y + this._cursorinfo.PosInner.Y, 0, 0);
            // The cursor's lower line spans one staff line height as reported by the first drawer.
            this._cursor_lower.EndPoint = new Point(0, this._drawer[0].Drawer.GetLineHeight());
        }

        /// <summary>
        /// Shows as many staffs as DisplayPages and collapses the rest. With a file open, each
        /// drawer gets the current page plus its index, and DrawThreadUI aligns them to a spread on
        /// the requested redraw.
        /// </summary>
        void UpdateDisplayPage()
        {
            int index = 0;
            foreach (Draw draw in this._drawer)
            {
                if (index < this._config.DisplayPages)
                {
                    draw.Staff.Visibility = Visibility.Visible;
                }
                else
                {
                    draw.Staff.Visibility = Visibility.Collapsed;
                }
                if (this._currentfile != "")
                {
                    draw.Drawer.Page = this.GetDrawPage() + index;
                }
                index++;
            }
            // Forces layout now so a newly shown staff has its size before the next draw tick uses
            // it.
            this._staffs.UpdateLayout();
            this._redraw = true;
        }

        /// <summary>
        /// The copy keeps only the margin, giving the printed page the same score offset as on
        /// screen.
        /// </summary>
        Canvas CopyGrid(Grid src)
        {
            return new Canvas() 
            {
                Margin = src.Margin,
            };
        }

        /// <summary>
        /// Copies layout and font properties but not the text, which the print code sets per page.
        /// </summary>
        TextBlock CopyTextBlock(TextBlock src)
        {
            return new TextBlock()
            {
                Width = src.Width,
                Height = src.Height,
                Margin = src.Margin,
                VerticalAlignment = src.VerticalAlignment,
                HorizontalAlignment = src.HorizontalAlignment,
                FontFamily = src.FontFamily,
                FontSize = src.FontSize,
                FontWeight = src.FontWeight,
                TextAlignment = src.TextAlignment,
                TextWrapping = src.TextWrapping,
            };
        }

        /// <summary>
        /// Starts a hand drag only in hand mode and when none is running; capturing the mouse keeps
        /// move and release events arriving even outside the pane.
        /// </summary>
        private void OnMouseDown(Object sender, MouseButtonEventArgs e)
        {
            if (this._mousemode == MouseMode.MouseHand && this._ishand == false)
            {
                this._staffpane.Cursor = this._cursor_handclose;
                this._staffpane.CaptureMouse();
                this._handlast = e.GetPosition(this._staffpane);
                this._ishand = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends the drag, releases the capture and returns to the open-hand cursor.
        /// </summary>
        private void OnMouseUp(Object sender, MouseButtonEventArgs e)
        {
            if (this._mousemode == MouseMode.MouseHand && this._ishand == true)
            {
                this._staffpane.Cursor = this._cursor_handopen;
                this._staffpane.ReleaseMouseCapture();
                this._ishand = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Scrolls opposite to the mouse movement, so the content follows the pointer: dragging 10
        /// pixels right lowers the horizontal offset by 10.
        /// </summary>
        private void OnMouseMove(Object sender, MouseEventArgs e)
        {
            if (this._ishand == false) { return; }
            Point newpoint = e.GetPosition(this._staffpane);
            this._staffpane.ScrollToHorizontalOffset(this._staffpane.HorizontalOffset + this._handlast.X - newpoint.X);
            this._staffpane.ScrollToVerticalOffset(this._staffpane.VerticalOffset + this._handlast.Y - newpoint.Y);
            this._handlast = newpoint;
        }
    }
}
