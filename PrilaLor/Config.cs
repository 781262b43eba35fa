using System.Collections.Generic;
using System;

namespace PrilaLor
{
	/// <summary>
	/// Config入出力を行なうクラスのパブリックインタフェース
	/// </summary>
	public class Config
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public Config()
		{
		}
		
		/// <summary>
		/// セクションのアイテムを設定(int)
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="name">アイテム名</param>
		/// <param name="value">値</param>
		public void SetInt(string section, string name, int value)
		{
			SetString(section, name, value.ToString());
		}

		/// <summary>
		/// セクションのアイテムを設定(bool)
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="name">アイテム名</param>
		/// <param name="value">値</param>
		public void SetBool(string section, string name, bool value)
		{
			// Booleans are stored as "1" or "0". GetBool reads only an exact "1" as true.
			SetString(section, name, value ? "1" : "0");
		}
		
		/// <summary>
		/// セクションのアイテムを設定(double)
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="name">アイテム名</param>
		/// <param name="value">値</param>
		public void SetDouble(string section, string name, double value)
		{
			SetString(section, name, value.ToString());
		}

		/// <summary>
		/// セクションのアイテムを設定(string)
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="name">アイテム名</param>
		/// <param name="value">値</param>
		public void SetString(string section, string name, string value)
		{
			// The section is created on the first write to it. Section and item names are compared
			// case-sensitively.
			if (!_item.ContainsKey(section)) {
				_item.Add(section, new Dictionary<string, string>());
			}
			// Writing the same name again replaces the old value, so a name is never stored twice.
			if (!_item[section].ContainsKey(name)) {
				_item[section].Add(name, value);
			}else{
				_item[section][name] = value;
			}
		}
		
		/// <summary>
		/// セクションのアイテムを取得(int)
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="name">アイテム名</param>
		/// <param name="default_value">デフォルト値</param>
		/// <returns>アイテムのint値</returns>
		public int GetInt(string section, string name, int default_value = 0)
		{
			// A missing item falls back to the default. Only FormatException is caught, so a
			// number outside the Int32 range throws OverflowException to the caller.
			string str = GetString(section, name, default_value.ToString());
			try {
				return Int32.Parse(str);
			} catch(FormatException) {
				return default_value;
			}
		}
		
		/// <summary>
		/// セクションのアイテムを取得(bool)
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="name">アイテム名</param>
		/// <param name="default_value">デフォルト値</param>
		/// <returns>アイテムのbool値</returns>
		public bool GetBool(string section, string name, bool default_value = false)
		{
			string str =  GetString(section, name, default_value ? "1" : "0");
			// Any stored text other than "1" reads as false, including "true". A missing item
			// yields the default.
			if (str == "1") {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// セクションのアイテムを取得(double)
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="name">アイテム名</param>
		/// <param name="default_value">デフォルト値</param>
		/// <returns>アイテムのdouble値</returns>
		public double GetDouble(string section, string name, double default_value = 0.0)
		{
			// ToString and Parse use the current culture, so a value written under one decimal
			// separator may not parse under another.
			string str = GetString(section, name, default_value.ToString());
			try {
				return double.Parse(str);
			} catch(FormatException) {
				return default_value;
			}
		}
		
		/// <summary>
		/// セクションのアイテムを取得(String)
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="name">アイテム名</param>
		/// <param name="default_value">デフォルト値</param>
		/// <returns>アイテムのstring値</returns>
		public string GetString(string section, string name, string default_value = "")
		{
			// A read never creates a section or item. Anything missing returns the default.
			if (!_item.ContainsKey(section)) {
				return default_value;
			}
			if (!_item[section].ContainsKey(name)) {
				return default_value;
			}
			return _item[section][name];
		}

		/// <summary>
		/// 設定を取得する
		/// </summary>
		/// <returns>設定</returns>
		public Dictionary<string, Dictionary<string, string>> GetRoot()
		{
			// This returns the live dictionary, so changes made through it alter this config.
			return _item;
		}

		/// <summary>
		/// 設定
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> _item = new Dictionary<string, Dictionary<string, string>>();
	}
}
