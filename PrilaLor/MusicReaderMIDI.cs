/*
 * Parses a Standard MIDI File from a stream into a Music object. Read calls ReadHeader, which
 * checks the MThd chunk, stores the format in _version and sizes music.MusicTracks. It then calls
 * ReadTrack, which fills one track per MTrk chunk with decoded events, and a format 0 file is
 * split per channel by ConvertFormat0 before UpdateMusicTrack runs. Multi-byte values are read
 * big-endian by ReadInt and delta times by ReadLength. Failures are logged through
 * LogWriter.Instance, which must be set beforehand, and raise MusicReaderFormatException or
 * MusicReaderNotSupportException.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;


namespace PrilaLor
{
    public class MusicReaderMIDI : IMusicReader
    {
        /// <summary>
        /// Size of the per-channel tick array in ConvertFormat0; channel numbers come from a
        /// four-bit mask, so they run from 0 to 15.
        /// </summary>
        private const int MAX_CHANNEL = 16;

        /// <summary>
        /// Format word from the header, kept from ReadHeader for Read; only 0 and 1 get past
        /// ReadHeader.
        /// </summary>
        private int _version;

        /// <summary>
        /// 構築
        /// </summary>
        public MusicReaderMIDI()
        {

        }

        /// <summary>
		/// MIDI音楽ファイルの読み込み
		/// </summary>
		/// <param name="music">楽曲のデータを読み込むのに使用</param>
		/// <param name="reader">読み込み</param>
        public void Read(Music music, Stream reader)
        {
			// ヘッダー	
			ReadHeader(music, reader);

			// トラック	
			ReadTrack(music, reader);

			// Conversion runs only after all tracks are read, because it needs the complete single
			// track.
			if (_version == 0)
			{
				LogWriter.Instance.Out("MusicReaderMIDI:ReadHeader:Convert 0->1");
				ConvertFormat0(music);
			}

			// 初期化コールバック	
			music.UpdateMusicTrack();
		}

		/// <summary>
		/// ヘッダーの読み込み
		/// </summary>
		/// <param name="music">MIDIの情報を格納する領域</param>
		/// <param name="reader">ファイルの先頭</param>
		public void ReadHeader(Music music, Stream reader)
		{
			// MThd(4byte)
			byte[] header = new byte[4];
			reader.Read(header, 0, header.Count());
			
			if( string.Compare(Encoding.ASCII.GetString(header),0,"MThd",0,4) != 0) {
				LogWriter.Instance.Out("MusicReaderMIDI:ReadHeader:Invalid Signature", LogWriter.LogLevel.levelError);
				throw new MusicReaderFormatException();
			}

			// size(4byte)
			int size = ReadInt(reader, 4);

			// Length of the header data after the size field; the three words read below need 6
			// bytes, and any surplus is skipped at the end.
			if(size < 6)
			{
				LogWriter.Instance.Out("MusicReaderMIDI:ReadHeader:Invalid HederSize:" + size, LogWriter.LogLevel.levelError);
				throw new MusicReaderFormatException();
			}

			// format(2byte)
			_version = ReadInt(reader, 2);
			if(_version > 1) {
				LogWriter.Instance.Out("MusicReaderMIDI:ReadHeader:Invalid Version:" + _version, LogWriter.LogLevel.levelError);
				throw new MusicReaderNotSupportException();
			}

			// track length(2byte)
			int length = ReadInt(reader, 2);
			// The track count declared here fixes how many chunks ReadTrack reads.
			music.InitMusicTrack(length);

			// Time Unit(2byte)
			music.TimeUnit = ReadInt(reader, 2);
			if(music.TimeUnit > 0xf000) {
				LogWriter.Instance.Out("MusicReaderMIDI:ReadHeader:Invalid TimeUnit:" + music.TimeUnit, LogWriter.LogLevel.levelError);
				throw new MusicReaderNotSupportException();
			}

			// in case of one more headers
			for(int i=6; i < size; i++) {
				// Discards header bytes beyond the first 6, so a size of 8 skips 2 bytes.
				byte[] temp = new byte[1];
				reader.Read(temp, 0, 1);
			}

		}

		/// <summary>
		/// トラックの読み込み
		/// </summary>
		/// <param name="music">MIDIの情報を格納する領域</param>
		/// <param name="reader">ファイルの先頭</param>
		public void ReadTrack(Music music, Stream reader)
		{
			// tracks
			for(int i=0; i<music.MusicTracks.Count; i++) {
                // sflag keeps the last channel status for running status; data_size counts the
                // bytes consumed from this chunk until it reaches size1.
                int sflag = 0, data_size = 0;
				
				// MTrk
				byte[] header = new byte[4];
                reader.Read(header, 0, header.Count());

				// chank size
                int size1 = ReadInt(reader, 4);
				
				// Header and size are read first so an unknown chunk can be skipped by its size;
				// the track index still advances, so that slot gets no events.
				if(string.Compare(Encoding.ASCII.GetString(header),0,"MTrk",0,4) != 0) {
					// not for Track Chank...
					for(int j=0; j<size1; j++) {
						byte[] temp = new byte[1];
						reader.Read(temp, 0, 1);
					}
					continue;
				}

                 //MTrk 以降の文字列から、ここからここまで...という、イベントの切り分けを行い、
                //music.MusicTracks[i]のEventsにイベント(Music.MusicEvent)を追加している 
                // events
				while(size1 > data_size) {
					if(size1 <= data_size) {
						LogWriter.Instance.Out("MusicReaderMIDI:ReadHeader:Invalid TrackSize:" + size1 + ":" + data_size, LogWriter.LogLevel.levelError);
						throw new MusicReaderFormatException();			
					}

					// regist an event
					Music.MusicEvent evt = new Music.MusicEvent();

					// Delta
					evt.Delta = ReadLength(reader, ref data_size);
					

					// State
					int immediate = -1;
					// data_size is advanced by hand because ReadInt does not count bytes.
					evt.State = ReadInt(reader, 1);
					data_size++;
					
					if((evt.State & 0x80) != 0) {
						if(evt.State != 0xff &&
						   evt.State != 0xf0 &&
						   evt.State != 0xf7) {
							// Meta and SysEx statuses do not replace the running status; only
							// channel statuses are remembered.
							sflag = evt.State;
						}
					}else {
						 // Running status: after 90 3C 40, the bytes 3E 40 give State 0x90 with
						 // immediate 0x3E, so only one more data byte is read.
						 immediate = evt.State;
						 evt.State = sflag;
					}


					// get the length of the data referring the event
					int data_length = 0;
					if(evt.State == 0xff) {

						//Meta
						evt.Event = Music.EventType.typeMeta;

						// Get the Meta Type
						int meta = ReadInt(reader, 1);
						data_size++;

						// Unlisted meta types become typeInvalid, but their data is still read by
						// its length, so parsing continues.
						switch (meta) {
						case 0x00:
							evt.Meta = Music.MetaType.typeSequence;
							break;
						case 0x01:
							evt.Meta = Music.MetaType.typeText;
							break;
						case 0x02:
							evt.Meta = Music.MetaType.typeCopyright;
							break;
						case 0x03:
							evt.Meta = Music.MetaType.typeTrackName;
							break;
						case 0x04:
							evt.Meta = Music.MetaType.typeInstName;
							break;
						case 0x05:
							evt.Meta = Music.MetaType.typeSong;
							break;
						case 0x06:
							evt.Meta = Music.MetaType.typeMarker;
							break;
						case 0x07:
							evt.Meta = Music.MetaType.typeQueue;
							break;
						case 0x20:
							evt.Meta = Music.MetaType.typeChannelPrefix;
							break;
						case 0x2f:
							evt.Meta = Music.MetaType.typeEndOfTrack;
							break;
						case 0x51:
							evt.Meta = Music.MetaType.typeSetTempo;
							break;
						case 0x54:
							evt.Meta = Music.MetaType.typeSMPTE;
							break;
						case 0x58:
							evt.Meta = Music.MetaType.typeMeter;
							break;
						case 0x59:
							evt.Meta = Music.MetaType.typeKey;
							break;
						default:
							evt.Meta = Music.MetaType.typeInvalid;
							break;
						}

						// Meta and SysEx payload lengths are variable-length values, and
						// ReadLength adds their bytes to data_size.
						data_length = ReadLength(reader, ref data_size);

					}
					else if(evt.State == 0xf0 || evt.State == 0xf7) {

						// SysEx
						evt.Event = Music.EventType.typeSysEx;
						evt.Meta  = Music.MetaType.typeInvalid;

						data_length = ReadLength(reader, ref data_size);
					}
					else {

						// Conrtol
						evt.Meta  = Music.MetaType.typeInvalid;
						// The low nibble is the channel and the high nibble the message kind, so
						// 0x93 gives channel 3 and NoteOn.
						evt.Channel = evt.State & 0x0f;
						evt.State = evt.State & 0xf0;
						switch (evt.State) {
						case 0x80:
							evt.Event = Music.EventType.typeNoteOff;
							data_length = 2;
							break;
						case 0x90:
							evt.Event = Music.EventType.typeNoteOn;
							data_length = 2;
							break;
						case 0xA0:
							evt.Event = Music.EventType.typeKeyPressure;
							data_length = 2;
							break;
						case 0xB0:
							evt.Event = Music.EventType.typeCtrlChange;
							data_length = 2;
							break;
						case 0xC0:
							evt.Event = Music.EventType.typeProgChange;
							data_length = 1;
							break;
						case 0xD0:
							evt.Event = Music.EventType.typeChannelPreasure;
							data_length = 1;
							break;
						case 0xE0:
							evt.Event = Music.EventType.typePitchCange;
							data_length = 2;
							break;
						}

						// The first channel message of a track sets that track's channel; later
						// messages on other channels leave it unchanged.
						if(music.MusicTracks[i].Channel == Music.MusicTrack.INVALID_CHANNEL) {
							music.MusicTracks[i].Channel = evt.Channel;
						}
					}

					// Data
					int rest_length = data_length - (immediate != -1 ? 1 : 0);
					// Rejects lengths that would read past this chunk's declared size or, on a
					// seekable stream, past its end, before anything is allocated.
					if(data_length < 0 || rest_length < 0 ||
					   rest_length > size1 - data_size ||
					   (reader.CanSeek && rest_length > reader.Length - reader.Position)) {
						LogWriter.Instance.Out("MusicReaderMIDI:ReadTrack:Invalid DataLength:" + data_length + ":" + size1 + ":" + data_size, LogWriter.LogLevel.levelError);
						throw new MusicReaderFormatException();
					}
					// Data holds the full payload, including a running-status byte taken as
					// immediate.
					evt.Data = new byte[data_length];

					int start = 0;
                    int j;
					if(immediate != -1) {
						evt.Data[0] = (byte)immediate;
						start = 1; //スタートのIndexを変更する
					}
					// Bytes are read one at a time so that data_size tracks exactly what was
					// consumed.
					for(j=start; j<data_length; j++) {
						byte[] temp = new byte[1];
						reader.Read(temp,0,1);
						evt.Data[j] = temp[0];
						data_size++;
					}
                    //トラックの配列にイベントを追加
					music.MusicTracks[i].Events.Add(evt);
				}
			}
		}

		/// <summary>
		/// フォーマット0を1に変換 
		/// </summary>
		/// <param name="music"></param>
		private void ConvertFormat0(Music music)
		{

			// No tracks means there is nothing to split; a format 0 file with more than one track
			// is rejected.
			if(music.MusicTracks.Count == 0) {
				return;
			}
			else if(music.MusicTracks.Count != 1) {
				throw new MusicReaderFormatException();
			}
			// マニピュレータ及び読み込み
			Music.MusicTrack track = music.MusicTracks[0];
			// The single track's events are redistributed into new tracks indexed by channel, so
			// MusicTracks[n] holds channel n.
			music.MusicTracks.Clear();

			// 各チャンネル
			int[] tick = new int[MAX_CHANNEL];
			foreach(Music.MusicEvent evt in track.Events) {

				// 該当のチャンネルまで足す
				while(music.MusicTracks.Count <= evt.Channel) {
					// Tracks are created up to this channel, so a channel with no events still
					// gets an empty track.
					music.MusicTracks.Add(new Music.MusicTrack { Channel = music.MusicTracks.Count });
				}

				// 他のチャンネルのティックを合計
				for (int i = 0; i < MAX_CHANNEL; i++)
				{
					// Deltas count from the previous event of any channel, so every other channel
					// accumulates them. Its next event then counts from that channel's own
					// previous event: ch0 10, ch1 5, ch0 3 become ch0 10 and 8, ch1 15.
					if (i != evt.Channel)
					{
						tick[i] += evt.Delta;
					}
				}

                // 自分のチャンネルのティックを合計
                evt.Delta += tick[evt.Channel];
				// Reset because this event, changed in place, is now the channel's reference
				// point.
				tick[evt.Channel] = 0;

				// 追加
				music.MusicTracks[evt.Channel].Events.Add(evt);

			}

		}

        /// <summary>
        /// int型取得
        /// </summary>
        /// <param name="reader">ストリーム</param>
        /// <param name="size">サイズ</param>
        /// <returns>Value</returns>
        private int ReadInt(Stream reader, int size)
        {

            int new_value = 0;
            byte[] num = new byte[4];

            try
            {
                reader.Read(num, 0, size);
            }
            catch (Exception e)
            {
                LogWriter.Instance.Out("MusicReaderMIDI:ReadInt:" + e.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(e.ToString(), LogWriter.LogLevel.levelError);
                throw new MusicReaderFormatException();
            }

            for (int i = 0; i < size; i++)
            {
                // Big-endian: the bytes 00 00 01 E0 with size 4 give 480; only the first size
                // bytes of num, at most 4, are used.
                new_value += num[i] << 8 * (size - i - 1);
            }

            return new_value;
        }

		/// <summary>
		/// 可変長の値を取得
		/// </summary>
		/// <param name="reader">ストリーム</param>
		/// <param name="offset">バッファの読み取り数</param>
		/// <returns>Value</returns>
		private int ReadLength(Stream reader, ref int offset)
		{

            int len = 0;
            int val;
            do {
				val = ReadInt(reader, 1);
				offset += 1;

				// Each byte holds seven bits, and a set high bit means more bytes follow: 81 00
				// gives 1 then 128, adding 2 to offset.
				len = (len << 7) + (val & 0x7f);

			} while((val & 0x80) != 0);	// Get the next Length

			return len;
		}
	}

}
