using System.Runtime.InteropServices;
using PrilaLor.Properties;
using System;

namespace PrilaLor
{
	/// <summary>
	/// MIDI入力クラス
	/// </summary>
	public class MIDIIn
	{
		/// <summary>
		/// 割り込みイベントデリゲート
		/// </summary>
		public event EventCallBack OnEvent;
		
		/// <summary>
		/// 割り込みイベントデリゲート
		/// </summary>
		/// <param name="state">割り込み種別</param>
		/// <param name="data1">割り込み内容１</param>
		/// <param name="data2">割り込み内容２</param>
		public delegate void EventCallBack(int state, int data1, int data2);
		
		/// <summary>
		/// デバイス
		/// </summary>
		private uint _mididevice;
		
		/// <summary>
		/// MIDI Inハンドル
		/// </summary>
		private IntPtr _midiin = IntPtr.Zero;
		
		/// <summary>
		/// 割り込みコールバック用のデリゲート
		/// </summary>
		private Win32MIDI.CallBackDelegate _callback;
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="mididevice">デバイス番号</param>
		public MIDIIn(uint mididevice)
		{
			_mididevice = mididevice;
		}
		
		/// <summary>
		/// 入力を開く
		/// </summary>
		public void Open()
		{
			// The delegate is kept in a field so it is not collected while the driver still holds
			// its function pointer. Close drops it only after midiInClose.
			_callback = new Win32MIDI.CallBackDelegate(CallBack);
			uint ret = Win32MIDI.midiInOpen(ref _midiin, _mididevice, Marshal.GetFunctionPointerForDelegate(_callback), IntPtr.Zero, Win32MIDI.CALLBACK_FUNCTION);
			if (ret != Win32MIDI.MMSYSERR_NOERROR) {
				LogWriter.Instance.Out("MIDIIn:Open:midiInOpen:" + ret, LogWriter.LogLevel.levelError);
				throw new ApplicationException(Resources.MIDIIn_OpenError);
			}
			// Input is started only after the open succeeds. Either failure is logged and then
			// thrown.
			ret = Win32MIDI.midiInStart(_midiin);
			if (ret != Win32MIDI.MMSYSERR_NOERROR) {
				LogWriter.Instance.Out("MIDIIn:Open:midiInStart" + ret, LogWriter.LogLevel.levelError);
				throw new ApplicationException(Resources.MIDIIn_OpenError);
			}
		}
		
		/// <summary>
		/// 入力を閉じる
		/// </summary>
		public void Close()
		{
			if (_midiin != IntPtr.Zero) {
				// Stop and reset come before close, because midiInClose fails while input buffers
				// are still pending.
				Win32MIDI.midiInStop(_midiin);
				Win32MIDI.midiInReset(_midiin);
				Win32MIDI.midiInClose(_midiin);
				_midiin = IntPtr.Zero;
				_callback = null;
			}
		}

		/// <summary>
		/// 割り込みコールバック
		/// </summary>
		/// <param name="hdrvr">DriverCallback によって通知元として返されるハンドル。</param>
		/// <param name="uMsg">DriverCallback に返される Message パラメータ。</param>
		/// <param name="dwUser">DriverCallback に返される dwInstance パラメータ。</param>
		/// <param name="dw1">DriverCallback に返される dwParam1 パラメータ。</param>
		/// <param name="dw2">DriverCallback に返される dwParam2 パラメータ。</param>
		private void CallBack(IntPtr hdrvr, uint uMsg, uint dwUser, uint dw1, uint dw2)
		{
			// This runs on the driver's thread. Only short messages are forwarded, and every other
			// message is ignored.
			if (uMsg == Win32MIDI.MM_MIM_DATA) {
				if (OnEvent != null) {
					// dw1 packs the status in its low byte and the two data bytes above it. For
					// example, 0x00403C90 gives 0x90, 0x3C, 0x40.
					int d1 = (int)dw1 & 0xff;
					int d2 = ((int)dw1 >> 8) & 0xff;
					int d3 = ((int)dw1 >> 16) & 0xff;
					OnEvent(d1, d2, d3);
				}
			}
		}
	}
}
