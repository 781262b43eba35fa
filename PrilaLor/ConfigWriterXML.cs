/*
 * Writes a Config as XML: a Config root with one Section element per section and one Item element
 * per entry. This is the layout the XML reader accepts.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace PrilaLor {
	/// <summary>
	/// XML形式の設定のライタ
	/// </summary>
	public class ConfigWriterXML : IConfigWriter {
		
		/// <summary>
		/// Constructor
		/// </summary>
		public ConfigWriterXML() {
		}
		
		/// <summary>
		/// 書き込む
		/// </summary>
		/// <param name="config">設定</param>
		/// <param name="writer">出力ストリーム</param>
		public void Write(Config config, TextWriter writer) {
			// The writer is disposed when saving ends, so the caller cannot use it afterwards.
			using (writer) {
				XDocument doc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
				XElement root = new XElement("Config");
				foreach(KeyValuePair<string, Dictionary<string, string>> value1 in config.GetRoot()) {
					XElement sect = new XElement("Section", new XAttribute("Name", value1.Key));
					foreach(KeyValuePair<string, string> value2 in value1.Value) {
						sect.Add(new XElement("Item", new XAttribute("Name", value2.Key), value2.Value));
					}
					root.Add(sect);
				}
				doc.Add(root);
				doc.Save(writer);
			}
		}
	}
}
