using System.Runtime.InteropServices;
using PrilaLor.Properties;
using System;
using System.Threading;

namespace PrilaLor
{
	/// <summary>
	/// MIDI出力クラス
	/// </summary>
	public class MIDIOut
	{
		/// <summary>
		/// デバイス
		/// </summary>
		private uint _mididevice;
		
		/// <summary>
		/// MIDI Outハンドル
		/// </summary>
		private IntPtr _midiout = IntPtr.Zero;
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="mididevice">デバイス番号</param>
		public MIDIOut(uint mididevice)
		{
			_mididevice = mididevice;
		}
		
		/// <summary>
		/// 出力を開く
		/// </summary>
		public void Open()
		{
			// Failure is logged with the error code and rethrown. LogWriter.Instance must be set.
			uint ret = Win32MIDI.midiOutOpen(ref _midiout, _mididevice, IntPtr.Zero, IntPtr.Zero, 0);
			if (ret != Win32MIDI.MMSYSERR_NOERROR) {
				LogWriter.Instance.Out("MIDIOut:Open:" + ret, LogWriter.LogLevel.levelError);
				throw new ApplicationException(Resources.MIDIOut_OpenError);
			}
		}
		
		/// <summary>
		/// 出力を閉じる
		/// </summary>
		public void Close()
		{
			// Reset comes before close. The handle is then cleared, so a second call does nothing.
			if (_midiout != IntPtr.Zero) {
				Win32MIDI.midiOutReset(_midiout);
				Win32MIDI.midiOutClose(_midiout);
				_midiout = IntPtr.Zero;
			}
		}

		/// <summary>
		/// 通常のメッセージを送る。
		/// </summary>
		/// <param name="state">送るステータス</param>
		/// <param name="channel">送る送信チャンネル</param>
		/// <param name="data1">送るメッセージデータまたはコントロール番号</param>
		/// <param name="data2">送るコントロールデータ</param>
		public void SendShortMessage(int state, int channel, int data1, int data2)
		{
			// state|channel forms the status byte, data1 the second byte and data2 the third.
			// Channel should be 0-15 and state's low nibble 0. For example, 0x90, 1, 60, 100 gives
			// 0x00643C91.
			uint mword = (uint)(state|channel|(data1<<8));
			mword |= (uint)(data2<<16);
			Win32MIDI.midiOutShortMsg(_midiout, mword);
		}

		/// <summary>
		/// 長いメッセージを送る。
		/// </summary>
		/// <param name="header">長いメッセージ</param>
		public void SendLongMessage(Win32MIDI.MIDIHDR header)
		{
			Win32MIDI.midiOutPrepareHeader(_midiout, ref header, (uint)Marshal.SizeOf(typeof(Win32MIDI.MIDIHDR)));
			Win32MIDI.midiOutLongMsg(_midiout, ref header, (uint)Marshal.SizeOf(typeof(Win32MIDI.MIDIHDR)));

			// Blocks, polling every millisecond, until the driver marks the buffer done. It is
			// unprepared only after that.
			while ((Volatile.Read(ref header.dwFlags) & Win32MIDI.MHDR_DONE) != Win32MIDI.MHDR_DONE) {
				// 再生完了を待つ
				Thread.Sleep(1);
			}

			Win32MIDI.midiOutUnprepareHeader(_midiout, ref header, (uint)Marshal.SizeOf(typeof(Win32MIDI.MIDIHDR)));
		}
		
		/// <summary>
		/// ボリュームを設定する。
		/// </summary>
		/// <param name="left">左音量</param>
		/// <param name="right">右音量</param>
		public void SetVolume(double left, double right) {
			// left and right are 0.0-1.0; right fills the high word and left the low word. For
			// example, 0.5 and 0.5 give 0x7FFF7FFF. Values above 1 spill into the other word.
			Win32MIDI.midiOutSetVolume(_midiout, ((uint)(right * 0xffff) << 16) + (uint)(left * 0xffff));
		}
	}
}
