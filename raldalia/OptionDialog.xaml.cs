/*
 * Settings window that binds its controls to its own properties. It lists the MIDI input and
 * output device names found through the Win32 MIDI API and exposes the selected indexes with
 * change notification. It also forwards drum mappings to a DrumSettings object that the caller
 * sets. OK and Cancel close it through DialogResult, and the default button passes the dialog to
 * OnDefault subscribers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using PrilaLor;

namespace raldalia
{
	/// <summary>
	/// OptionDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class OptionDialog : Window, INotifyPropertyChanged
	{
		public delegate void DefaultHandler(OptionDialog sender);

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Does nothing when no handler is attached.
		/// </summary>
		protected void OnPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		public List<string> MIDI_ins { get; set; }
		public List<string> MIDI_outs { get; set; }

		private int _midi_in;
		public int MIDI_in
		{
			get { return _midi_in; }
			set { _midi_in = value; OnPropertyChanged("MIDI_in"); }
		}

		private int _midi_out;
		public int MIDI_out
		{
			get { return _midi_out; }
			set { _midi_out = value; OnPropertyChanged("MIDI_out"); }
		}

		/// <summary>
		/// Starts as null, and DrumMappings reads through it, so it must be assigned before the
		/// mappings are bound or read.
		/// </summary>
		public DrumSettings DrumSettings { get; set; }
		public System.Collections.ObjectModel.ObservableCollection<raldalia.DrumSettings.DrumMapping> DrumMappings
		{
			get { return this.DrumSettings.Mappings; }
			set { this.DrumSettings.Mappings = value; }
		}

		public event DefaultHandler OnDefault;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionDialog()
		{
			this.MIDI_ins = new List<string>();
			this.MIDI_outs = new List<string>();
			this.MIDI_in = 0;
			this.MIDI_out = 0;
			this.DrumSettings = null;

			// List<string> raises no change events, so the device lists are filled before
			// DataContext is set and bindings first read them.
			InitializeComponent();
			this.InitMidiInfo();
			this.DataContext = this;
		}

		/// <summary>
		/// MIDI情報を初期化
		/// </summary>
		private void InitMidiInfo()
		{
			// Each list position equals the device ID passed to midiInGetDevCapsW, so the MIDI_in
			// index also identifies the device.
			for (uint count = Win32MIDI.midiInGetNumDevs(), i = 0; i < count; i++)
			{
				Win32MIDI.MIDIINCAPS caps = new Win32MIDI.MIDIINCAPS();
				Win32MIDI.midiInGetDevCapsW(i, ref caps, (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(Win32MIDI.MIDIINCAPS)));
				this.MIDI_ins.Add(caps.szPname);
			}
			for (uint count = Win32MIDI.midiOutGetNumDevs(), i = 0; i < count; i++)
			{
				Win32MIDI.MIDIOUTCAPS caps = new Win32MIDI.MIDIOUTCAPS();
				Win32MIDI.midiOutGetDevCapsW(i, ref caps, (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(Win32MIDI.MIDIOUTCAPS)));
				this.MIDI_outs.Add(caps.szPname);
			}
		}

		/// <summary>
		/// OK処理
		/// </summary>
		/// <param name="sender">使われません</param>
		/// <param name="e">使われません</param>
		private void OnOK(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog
			// return this value.
			DialogResult = true;
		}

		/// <summary>
		/// キャンセル処理
		/// </summary>
		/// <param name="sender">使われません</param>
		/// <param name="e">使われません</param>
		private void OnCancel(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		/// <summary>
		/// 既定値処理
		/// </summary>
		/// <param name="sender">使われません</param>
		/// <param name="e">使われません</param>
		private void OnDefaultButton(object sender, RoutedEventArgs e)
		{
			// With no subscribers the button does nothing.
			if (OnDefault != null)
			{
				this.OnDefault(this);
			}
		}
	}
}
