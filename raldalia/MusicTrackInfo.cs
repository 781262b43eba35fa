/*
 * Holds the view state of one music track: shown or hidden, mute, volume, and whether it plays to
 * MIDI out or records input. It raises PropertyChanged as these change. Changes to display and
 * record mode are first put to subscribed handlers, which must approve them by setting Result.
 * Static Init and Free events let outside code act on items when DraggableListTrackInfo's InitItem
 * and FreeItem overrides run.
 */
using System;
using System.ComponentModel;

namespace raldalia
{
    public class MusicTrackInfo : INotifyPropertyChanged {
        public delegate void CanChangeDisplayEventHandler(object sender, CanChangeDisplayEventArgs e);
        public class CanChangeDisplayEventArgs : EventArgs {
            public bool Enable { get; set; }
            public bool Result { get; set; }
        }
        public delegate void CanChangePlayerTypeEventHandler(object sender, CanChangePlayerTypeEventArgs e);
        public class CanChangePlayerTypeEventArgs : EventArgs {
            public MusicTrackPlayerType Type { get; set; }
            public bool Result { get; set; }
        }
        /// <summary>
        /// Explicit add/remove accessors route subscriptions to private backing events, so the
        /// setters can null-check and invoke them directly.
        /// </summary>
        private event PropertyChangedEventHandler PropChanged;
        public event PropertyChangedEventHandler PropertyChanged {
            add { PropChanged += value; }
            remove { PropChanged -= value; }
        }

        private event CanChangeDisplayEventHandler CanChangeDispEvent;
        public event CanChangeDisplayEventHandler CanChangeDisplay {
            add { CanChangeDispEvent += value; }
            remove { CanChangeDispEvent -= value; }
        }

        private event CanChangePlayerTypeEventHandler CanChangePlayerTypeEvent;
        public event CanChangePlayerTypeEventHandler CanChangePlayerType {
            add { CanChangePlayerTypeEvent += value; }
            remove { CanChangePlayerTypeEvent -= value; }
        }

        public int No { get; set; }
        /// <summary>
        /// One-based number for display, so No 0 shows as 1.
        /// </summary>
        public int NoDisplay { get { return No + 1; } }
        public PrilaLor.Music.MusicTrack Staff { get; set; }
        /// <summary>
        /// Reads Staff, so Staff must be assigned first. An empty track name falls back to the
        /// NoName resource string.
        /// </summary>
        public string Name {
            get {
                if (Staff.Name == "") {
                    return Properties.Resources.NoName;
                }
                return Staff.Name;
            }
        }
        private bool _isdisplay = false;
        public bool IsDisplay {
            get { return this._isdisplay; }
            set {
                // With no subscriber the value is set outright. With subscribers, all of them
                // share one args object and Result starts false, so unless one sets it true the
                // field stays unchanged and no PropertyChanged is raised.
                if (this.CanChangeDispEvent != null)
                {
                    CanChangeDisplayEventArgs arg = new CanChangeDisplayEventArgs()
                    {
                        Enable = value,
                        Result = false,
                    };
                    this.CanChangeDispEvent(this, arg);
                    if (!arg.Result) return;
                }
                this._isdisplay = value;
                if (this.PropChanged != null) this.PropChanged(this, new PropertyChangedEventArgs("IsDisplay"));
            }
        }
        private bool _ismute = false;
        public bool IsMute {
            get { return this._ismute; }
            set {
                this._ismute = value;
                if (this.PropChanged != null) {
                    this.PropChanged(this, new PropertyChangedEventArgs("IsMute"));
                    // IsPlay is derived from the same field, so bindings to it need their own
                    // notification.
                    this.PropChanged(this, new PropertyChangedEventArgs("IsPlay"));
                }
            }
        }
        public bool IsPlay {
            get { return !this._ismute; }
            set { this.IsMute = !value; }
        }
        private int _volume = 100;
        public int Volume {
            get { return this._volume; }
            set {
                this._volume = value;
                if(this.PropChanged != null) this.PropChanged(this, new PropertyChangedEventArgs("Volume"));
            }
        }
        public enum MusicTrackPlayerType {
            MIDIout,
            Input,
        }
        
        private MusicTrackPlayerType _playertype = MusicTrackPlayerType.MIDIout;
        /// <summary>
        /// Record mode means the Input player type, and false maps back to MIDIout.
        /// CanChangePlayerType handlers receive the requested type rather than a bool and approve
        /// it through Result, as for IsDisplay.
        /// </summary>
        public bool IsRecord {
            get { return this._playertype == MusicTrackPlayerType.Input; }
            set {
                if (this.CanChangePlayerTypeEvent != null) {
                    CanChangePlayerTypeEventArgs arg = new CanChangePlayerTypeEventArgs()
                    {
                        Type = value ? MusicTrackPlayerType.Input : MusicTrackPlayerType.MIDIout,
                        Result = false,
                    };
                    this.CanChangePlayerTypeEvent(this, arg);
                    if (!arg.Result) return;
                }
                this._playertype = value ? MusicTrackPlayerType.Input : MusicTrackPlayerType.MIDIout;
                if (this.PropChanged != null) this.PropChanged(this, new PropertyChangedEventArgs("IsRecord"));
            }
        }

        public delegate void InitHandler(object sender, EventArgs e);
        /// <summary>
        /// Static, so one subscription covers every instance. Init and Free pass the item as sender
        /// with null EventArgs.
        /// </summary>
        private static InitHandler InitItem;
        public static event InitHandler OnInit {
            add { InitItem += value; }
            remove { InitItem -= value; }
        }
        public static void Init(MusicTrackInfo item)
        {
            if (InitItem != null) InitItem(item, null);
        }
        public delegate void FreeHandler(object sender, EventArgs e);
        private static FreeHandler FreeItem;
        public static event FreeHandler OnFree {
            add { FreeItem += value; }
            remove { FreeItem -= value; }
        }
        public static void Free(MusicTrackInfo item)
        {
            if (FreeItem != null) FreeItem(item, null);
        }
        /// <summary>
        /// Staff starts null, so Name cannot be read until Staff is assigned.
        /// </summary>
        public MusicTrackInfo()
        {
            this.No = 0;
            this.Staff = null;
        }
    }
    public class DraggableListTrackInfo : PrilaLor.DraggableList<raldalia.MusicTrackInfo>
    {
        public override MusicTrackInfo CopyItem(MusicTrackInfo src)
        {
            // Builds the copy through the property setters. The fresh object has no veto
            // subscribers yet, so IsDisplay and IsRecord take the source values without asking any
            // handler.
            return new MusicTrackInfo() {
                IsDisplay = src.IsDisplay,
                IsMute = src.IsMute,
                IsRecord = src.IsRecord,
                No = src.No,
                Staff = src.Staff,
                Volume = src.Volume,
            };
        }
        /// <summary>
        /// Forwards to the static OnInit event, so handlers registered there see each item this
        /// list initializes.
        /// </summary>
        public override void InitItem(MusicTrackInfo item)
        {
            MusicTrackInfo.Init(item);
        }
        /// <summary>
        /// Forwards to the static OnFree event in the same way.
        /// </summary>
        public override void FreeItem(MusicTrackInfo item)
        {
            MusicTrackInfo.Free(item);
        }
    }
}
