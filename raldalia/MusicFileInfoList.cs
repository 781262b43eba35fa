/*
 * Keeps per-file records (title, path, content hash and per-track display, mute and volume
 * settings) in an observable collection, saves and loads them as XML, and matches a file on disk
 * to its record by path. FindFileInfo hashes the file's bytes, so a record whose stored hash no
 * longer matches is thrown away and rebuilt with default tracks. Load appends to Record without
 * clearing it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using PrilaLor;

namespace raldalia
{
	/// <summary>
	/// ファイル情報リストクラス
	/// </summary>
	public class MusicFileInfoList
	{
		#region プロパティ
		/// <summary>
		/// ファイル情報
		/// </summary>
		public ObservableCollection<MusicFileInfo> Record { get; set; }
		#endregion

		#region メソッド
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MusicFileInfoList()
		{
			this.Record = new ObservableCollection<MusicFileInfo>();
		}

		/// <summary>
		/// ファイル情報を読み込み
		/// </summary>
		/// <param name="reader">ファイル</param>
		public void Load(TextReader reader)
		{
			// The using block disposes the caller's reader when loading ends, so the reader cannot
			// be reused afterwards.
			using (reader)
			{
				XElement element = XElement.Load(reader);
				// Descendants matches FileInfoRecord elements at any depth, not only direct
				// children of the root.
				IEnumerable<XElement> xloadlist = from xx in element.Descendants("FileInfoRecord") select xx;
				foreach (var xloaditem in xloadlist)
				{
					MusicFileInfo filestat = new MusicFileInfo();
					// If a record lacks one of these attributes, Attribute returns null and
					// reading Value throws, which stops the load and leaves the records read so
					// far in Record.
					filestat.HashValue = xloaditem.Attribute("HashValue").Value;
					filestat.Title = xloaditem.Attribute("Title").Value;
					filestat.FileName = xloaditem.Attribute("FileName").Value;
					IEnumerable<MusicTrackInfo> xloadlist2 = from xx
															  in xloaditem.Descendants("TrackInfo")
															 select new MusicTrackInfo()
															 {
																 // Flags are true only for the text "1", which is
																 // what Save writes; Int32.Parse throws on
																 // non-numeric No or Volume text.
																 No = Int32.Parse(xx.Element("No").Value),
																 IsDisplay = xx.Element("IsDisplay").Value == "1",
																 IsMute = xx.Element("IsMute").Value == "1",
																 Volume = Int32.Parse(xx.Element("Volume").Value),
															 };
					foreach (var xtrack in xloadlist2)
					{
						filestat.TrackInfos.Add(xtrack);
					}
					this.Record.Add(filestat);
				}
			}
		}

		/// <summary>
		/// ファイル情報を保存
		/// </summary>
		/// <param name="writer"></param>
		public void Save(TextWriter writer)
		{
			using (writer)
			{
				XDocument xml = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
				XElement elements = new XElement("FileInfo");
				xml.Add(elements);

				foreach (var filestat in this.Record)
				{
					XElement xentry = new XElement("FileInfoRecord");
					xentry.Add(new XAttribute("Title", filestat.Title));
					xentry.Add(new XAttribute("FileName", filestat.FileName));
					xentry.Add(new XAttribute("HashValue", filestat.HashValue));
					foreach (var track in filestat.TrackInfos)
					{
						XElement xtrack = new XElement("TrackInfo");
						xtrack.Add(new XElement("No", track.No));
						// Booleans are written as "1" or "0" so that Load can read them back.
						xtrack.Add(new XElement("IsDisplay", track.IsDisplay ? "1" : "0"));
						xtrack.Add(new XElement("IsMute", track.IsMute ? "1" : "0"));
						xtrack.Add(new XElement("Volume", track.Volume));
						xentry.Add(xtrack);
					}
					elements.Add(xentry);
				}
				xml.Save(writer);
			}
		}

		/// <summary>
		/// ファイル情報を更新
		/// </summary>
		/// <param name="newitem">ファイル情報</param>
		public void UpdateFileInfo(MusicFileInfo newitem)
		{
			// Matching is by exact FileName; the old record is removed and the new one appended,
			// so an updated entry moves to the end of Record.
			int index = this.Record.ToList().FindIndex(x => x.FileName == newitem.FileName);
			if (index != -1)
			{
				this.Record.RemoveAt(index);
			}
			this.Record.Add(newitem);
		}

		/// <summary>
		/// ファイル情報を取得
		/// </summary>
		/// <param name="title">タイトル</param>
		/// <param name="filename">ファイル名</param>
		/// <param name="tracks">トラック数</param>
		/// <param name="newitem">新規フラグ</param>
		/// <returns>ファイル情報</returns>
		public MusicFileInfo FindFileInfo(string title, string filename, int tracks, ref bool newitem)
		{
			// The file is opened and hashed even when a record exists, so a missing or unreadable
			// file throws here.
			int index = this.Record.ToList().FindIndex(x => x.FileName == filename);
			MusicFileInfo result = (index == -1) ? null : this.Record[index];
			byte[] hash;
			using (HashAlgorithm algo = new SHA1CryptoServiceProvider())
			using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				hash = algo.ComputeHash(stream);
			}
			StringBuilder sb = new StringBuilder();
			foreach (byte b in hash)
			{
				// Each byte becomes two upper-case hex digits, for example 0x0A gives "0A", so the
				// 20-byte SHA-1 digest yields a 40-character string to compare with HashValue.
				sb.AppendFormat("{0:X2}", b);
			}
			// A changed hash means the file content differs from when the record was made, so its
			// track settings are dropped.
			if (result != null && result.HashValue != sb.ToString())
			{
				// ファイル更新
				LogWriter.Instance.Out("MIDIFileInfoList:AddFileInfo:Hash not match", LogWriter.LogLevel.levelError);
				this.Record.RemoveAt(index);
				result = null;
			}
			if (result == null)
			{
				// 新規情報
				result = new MusicFileInfo();
				result.Title = title;
				result.FileName = filename;
				result.HashValue = sb.ToString();
				this.Record.Add(result);
				// Tracks are numbered from 0; with tracks = 3 the new record gets entries No 0, 1
				// and 2 with default settings.
				for (int i = 0; i < tracks; i++)
				{
					result.TrackInfos.Add(new MusicTrackInfo() { No = i });
				}
				newitem = true;
			}
			else
			{
				// 既存情報
				newitem = false;
			}
			return result;
		}
		#endregion
	}
}
