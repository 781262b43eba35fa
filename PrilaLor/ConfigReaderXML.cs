/*
 * Reads an XML settings document into a Config. Each Item under each Section is stored through
 * SetString, keyed by the two Name attributes, with the item's text as its value.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace PrilaLor {
	/// <summary>
	/// XML形式の設定のリーダ
	/// </summary>
	public class ConfigReaderXML : IConfigReader {
		
		/// <summary>
		/// Constructor
		/// </summary>
		public ConfigReaderXML() {
		}
		
		/// <summary>
		/// 読み込む
		/// </summary>
		/// <param name="config">設定</param>
		/// <param name="reader">入力ストリーム</param>
		public void Read(Config config, TextReader reader) {
			using (reader) {
				// With DTD processing prohibited and no resolver, a document containing a DTD
				// fails to load.
				XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
				XElement root = XElement.Load(XmlReader.Create(reader, settings));
				var sections = from e1 in root.Descendants("Section") select e1;
				foreach(XElement section in sections) {
					var root_items = from e2 in section.Descendants("Item") select e2;
					foreach (XElement item in root_items) {
						// A repeated section and item name overwrites the earlier value.
						config.SetString(section.Attribute("Name").Value, item.Attribute("Name").Value, item.Value);
					}
				}
			}
		}
	}
}
