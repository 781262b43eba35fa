using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System;

namespace PrilaLor
{
	/// <summary>
	/// MRU: Most Recent Used History List
	/// </summary>
	public class MRU : MenuItem
	{
		/// <summary>
		/// MRUを閲覧する。
		/// </summary>
		/// <remarks>
		/// MRUの項目がクリックされた時に発生します。
		/// </remarks>
		public event OpenMRUEventHandler OpenMRU;
		
		/// <summary>
		/// OpenMRUEventハンドラクラス
		/// </summary>
		public delegate void OpenMRUEventHandler(object sender, OpenMRUEventArgs e);
		
		/// <summary>
		/// OpenMRUイベントの引数のクラス
		/// </summary>
		public class OpenMRUEventArgs : EventArgs
		{
			/// <summary>
			/// 項目名
			/// </summary>
			public string Name { get; set; }
		}
		
		/// <summary>
		/// 最大閲覧数取得/設定プロパティ
		/// </summary>
		public int Maxnum { get; set; }
		
		/// <summary>
		/// 履歴配列
		/// </summary>
		private List<string> _items = new List<string>();
		
		/// <summary>
		/// Constructor
		/// </summary>
		public MRU()
		{
			// With Maxnum 0, UseItem trims the list to empty and Load reads nothing, so set Maxnum
			// before loading.
			Maxnum = 0;
			
			ConstructMenu();
		}
		
		/// <summary>
		/// 項目を使用した場合に呼ぶ
		/// </summary>
		/// <param name="item">項目名</param>
		/// <remarks>
		/// アイテム履歴の一番上に項目名を登録し使用したイベントが発生したことを記憶する。
		/// すでにアイテムがあれば登録し直す。
		/// </remarks>
		public void UseItem(string item)
		{
			// Removing first moves an existing entry to the top instead of duplicating it.
			_items.Remove(item);
			_items.Insert(0, item);
			// The list is trimmed to Maxnum. For example, with Maxnum 4, a fifth item pushes out
			// the oldest.
			if (_items.Count > Maxnum) {
				_items.RemoveRange(Maxnum, _items.Count - Maxnum);
			}
			ConstructMenu();
		}
		
		/// <summary>
		/// 項目を削除する
		/// </summary>
		/// <param name="item">項目名</param>
		public void RemoveItem(string item)
		{
			_items.Remove(item);
			ConstructMenu();
		}
		
		/// <summary>
		/// 設定を読み込む
		/// </summary>
		/// <param name="config">設定</param>
		public void Load(Config config)
		{
			for (int i = 0; i < Maxnum; i++) {
				// Keys run from name1 to name followed by Maxnum. Empty entries are skipped, and
				// items are appended to the current list without clearing it.
				string name = config.GetString("MRU", "name" + (i + 1).ToString());
				if (name != "") {
					_items.Add(name);
				}
			}
			ConstructMenu();
		}

		/// <summary>
		/// 設定を保存する
		/// </summary>
		/// <param name="config">設定</param>
		public void Save(Config config)
		{
			for (int i = 0; i < _items.Count; i++) {
				config.SetString("MRU", "name" + (i + 1).ToString(), _items[i]);
			}
		}
		
		/// <summary>
		/// メニューを構築する。
		/// </summary>
		private void ConstructMenu()
		{
			Items.Clear();
			for (int i = 0; i < Math.Min(Maxnum, _items.Count); i++) {
				// The underscore makes 1 to 9 access keys. From 10 on, no access key is given.
				MenuItem mi = new MenuItem { Header = (i < 9 ? "_" : "") + (i + 1) + " " + _items[i] };
				mi.Click += OnClick;
				Items.Add(mi);
			}
			// The menu is disabled while the history is empty.
			IsEnabled = _items.Count > 0;
		}
		
		/// <summary>
		/// 閲覧クリックのイベントハンドラ
		/// </summary>
		/// <param name="sender">イベント元</param>
		/// <param name="e">イベント引数</param>
		private void OnClick(object sender, RoutedEventArgs e)
		{
			// Splitting at the first space strips the number prefix from ConstructMenu, so names
			// that contain spaces keep them.
			string name = (sender as MenuItem).Header.ToString().Split(new char[]{' '}, 2)[1];
			OpenMRU(this, new OpenMRUEventArgs {Name = name});
		}
	}
}
