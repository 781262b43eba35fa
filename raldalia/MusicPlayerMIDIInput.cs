/*
 * Checks live MIDI input against the note-ons a performance expects. ProcTrack records expected
 * notes in _require, OnEvent queues incoming note-ons in _inputs under a lock, and ProcFinal waits
 * until every expected note is matched or the end event is set. Init must run first so that
 * OnEvent receives input.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PrilaLor;
using MusicEvent = PrilaLor.Music.MusicEvent;
using EventType = PrilaLor.Music.EventType;

namespace raldalia
{
	#region クラス

	/// <summary>
	/// MIDI入力処理クラス
	/// </summary>
	public class MusicPlayerMIDIInput
	{
		/// <summary>
		/// Age limit in milliseconds of Environment.TickCount; a queued input older than this
		/// counts as missed.
		/// </summary>
		public const int INTIME = 300;

		private MIDIIn _midiin;
		private EventWaitHandle _endevent;
		private volatile Queue<Input> _inputs = new Queue<Input>();
		private volatile List<Input> _require = new List<Input>();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="midiin">MIDIIn</param>
		/// <param name="endevent">演奏終了イベント</param>
		public MusicPlayerMIDIInput(MIDIIn midiin, EventWaitHandle endevent)
		{
			_midiin = midiin;
			_endevent = endevent;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init()
		{
			_midiin.OnEvent += OnEvent;
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		public void Free()
		{
			_midiin.OnEvent -= OnEvent;
		}

		/// <summary>
		/// 演奏編イベント処理
		/// </summary>
		/// <param name="musicevent">イベント</param>
		public void ProcTrack(MusicEvent musicevent)
		{
			// A note-on with velocity 0 acts as a note-off under the MIDI standard, so it is not
			// expected.
			if (musicevent.Event != EventType.typeNoteOn || musicevent.Data[1] == 0)
			{
				return;
			}
			int note = musicevent.Data[0];
			// A note that is already pending is not added again, so one input settles repeated
			// expectations of the same note.
			if (_require.FindIndex(x => x.Note == note) != -1)
			{
				return;
			}
			_require.Add(new Input() { Note = note, Time = Environment.TickCount });
			LogWriter.Instance.Out("Require:" + note, LogWriter.LogLevel.levelMore);
		}

		/// <summary>
		/// 終了判定
		/// </summary>
		/// <returns></returns>
		public int ProcFinal()
		{
			int basetime = Environment.TickCount;
			while (_require.Count != 0)
			{
				lock (_inputs)
				{
					List<Input> used = new List<Input>();
					foreach (Input input in _inputs)
					{
						// With TickCount at 10000, an input stamped 9650 is older than 9700 and is
						// dropped as a miss.
						if (input.Time < Environment.TickCount - INTIME)
						{
							used.Add(input);
							LogWriter.Instance.Out("Miss:" + input.Note, LogWriter.LogLevel.levelMore);
							continue;

						}

						int inx = _require.FindIndex(x => x.Note == input.Note);
						if (inx != -1)
						{
							_require.RemoveAt(inx);
							used.Add(input);
							LogWriter.Instance.Out("Hit:" + input.Note, LogWriter.LogLevel.levelMore);
							// Only one hit is taken per pass; the outer loop repeats until
							// _require is empty.
							break;
						}
					}
					// Dequeuing exactly Count items and re-enqueuing the unused ones keeps the
					// remaining inputs in arrival order.
					for (int j = _inputs.Count; j > 0; j--)
					{
						Input input = _inputs.Dequeue();
						if (!used.Contains(input))
						{
							_inputs.Enqueue(input);
						}
					}
					// A zero timeout polls without blocking; once the end event is set, waiting
					// stops even if notes are still pending.
					if (_endevent.WaitOne(0))
					{
						_midiin.OnEvent -= OnEvent;
						break;
					}
					Thread.Sleep(1);
				}
			}
			return Environment.TickCount - basetime;
		}

		/// <summary>
		/// 入力イベント処理
		/// </summary>
		/// <param name="state">ステータス</param>
		/// <param name="data1">データ</param>
		/// <param name="data2">データ</param>
		public void OnEvent(int state, int data1, int data2)
		{
			// Masking off the low nibble accepts a note-on on any channel; for example, status
			// 0x93 gives 0x90.
			if ((state & 0xf0) == 0x90 && data2 != 0)
			{
				int note = data1;
				lock (_inputs)
				{
					_inputs.Enqueue(new Input() { Note = note, Time = Environment.TickCount });
					LogWriter.Instance.Out("Input:" + note, LogWriter.LogLevel.levelMore);
				}
			}
		}

		/// <summary>
		/// 入力管理クラス
		/// </summary>
		private class Input
		{
			public int Note { get; set; }
			public int Time { get; set; }
		}
	}
	#endregion
}
