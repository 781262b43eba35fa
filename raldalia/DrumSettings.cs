/*
 * Holds an editable list of drum mappings and moves it to and from XML. Each mapping ties an
 * instrument number from DrumMap's fixed name table to a note number and a notehead shape.
 * DrumMapping exposes each value both as a number and in display form (instrument name, note text,
 * brush index), and raises PropertyChanged under the display names so bound views refresh. Load
 * and Save store names rather than numbers and rely on DrumMap and NoteMap to convert both ways.
 * Initialize fills one default row per table entry, and Load and Initialize clear and refill
 * Mappings in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows;

using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace raldalia
{
    /// <summary>
    /// Owns the mapping rows and their XML form; the nested DrumMapping is one row.
    /// </summary>
    public class DrumSettings
    {
        /// <summary>
        /// The constructors create this collection, and Load and Initialize clear and refill this
        /// same instance, so handlers attached to it see every change.
        /// </summary>
        public ObservableCollection<DrumMapping> Mappings { get; set; }

        /// <summary>
        /// One row: an instrument, the note it is drawn on, and the shape of its notehead, each
        /// readable as a number or as display text.
        /// </summary>
        public class DrumMapping : INotifyPropertyChanged
        {
            /// <summary>
            /// Passes NoteMap.Map straight through, so every row shares the same list of note
            /// texts.
            /// </summary>
            public List<string> NoteList { get { return NoteMap.Map; } }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Converts through DrumMap on each read; a number missing from the table, such as the
            /// 0 the constructor sets, reads as null.
            /// </summary>
            public string Instrument
            {
                get
                {
                    return DrumMap.NoToInstrument(_instrumentno);
                }
                set
                {
                    // Goes through InstrumentNo so the change event fires; an unknown name becomes
                    // 0.
                    InstrumentNo = DrumMap.InstrumentToNo(value);
                }
            }

            private int _instrumentno;
            /// <summary>
            /// Raises "Instrument" rather than "InstrumentNo" so views bound to the name refresh,
            /// and it raises on every set, even when the value is unchanged.
            /// </summary>
            public int InstrumentNo
            {
                get { return _instrumentno; }
                set
                {
                    _instrumentno = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Instrument"));
                }
            }

            /// <summary>
            /// Besides converting the text, the setter keeps Type in step with the mapping state,
            /// where a note number of -1 means the row is unmapped.
            /// </summary>
            public string Note { get { return NoteMap.NoToNote(_noteno); }
                set
                {
                    // An unmapped row that gets any text other than the DrumNotMap resource is
                    // preset to Circle so it gets a visible shape.
                    if ((_noteno == -1) && (value != Properties.Resources.DrumNotMap))
                    {
                        Type = DrumType.Circle;
                        if (PropertyChanged != null)
                            PropertyChanged(this, new PropertyChangedEventArgs("TypeIndex"));
                        
                    }
                    // The text is converted by NoteMap, and the NoteNo setter raises "Note".
                    NoteNo = NoteMap.NoteToNo(value);

                    // If the conversion yields -1, the shape falls back to Unknown. For example, a
                    // row at -1 given a real note ends as Circle (TypeIndex 1), while a mapped row
                    // moved to another mapped note keeps its shape.
                    if (_noteno == -1)
                    {
                        Type = DrumType.Unknown;
                        if (PropertyChanged != null)
                            PropertyChanged(this, new PropertyChangedEventArgs("TypeIndex"));
                    }
                            
                    
                }
            }

            private int _noteno;
            public int NoteNo
            {
                get { return _noteno; }
                set
                {
                    _noteno = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Note"));
                }
            }

            /// <summary>
            /// Builds a new list on every read, in the order TypeIndex uses: none, circle, cross. A
            /// resource that is missing or is not a DrawingBrush gives a null entry.
            /// </summary>
            public List<DrawingBrush> TypeList
            {
                get
                {
                    return new List<DrawingBrush>
                    {
                        Application.Current.Resources["DrumNone"] as DrawingBrush,
                        Application.Current.Resources["DrumCircle"] as DrawingBrush,
                        Application.Current.Resources["DrumCross"] as DrawingBrush
                    };
                }
            }

            private DrumType _type;
            /// <summary>
            /// Raises "TypeIndex" because views bind to the index rather than to the enum.
            /// </summary>
            public DrumType Type
            {
                get { return _type; }
                set
                {
                    _type = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("TypeIndex"));
                }
            }
            /// <summary>
            /// Unknown maps to 0, Circle to 1 and Cross to 2, matching the positions in TypeList.
            /// </summary>
            public int TypeIndex
            {
                get
                {
                    if (_type == DrumType.Circle)
                        return 1;
                    else if (_type == DrumType.Cross)
                        return 2;
                    else
                        return 0;

                }
                // Any value other than 1 or 2, including a negative one, stores Unknown.
                set
                {
                    if (value == 1)
                        _type = DrumType.Circle;
                    else if (value == 2)
                        _type = DrumType.Cross;
                    else
                        _type = DrumType.Unknown;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("TypeIndex"));
                }
            }

            /// <summary>
            /// InstrumentNo 0 is not in DrumMap's table, so Instrument reads null until a real
            /// instrument is set.
            /// </summary>
            public DrumMapping()
            {
                InstrumentNo = 0;
                NoteNo = 0;
                Type = DrumType.Unknown;
            }

        }

        public DrumSettings()
        {
            Mappings = new ObservableCollection<DrumMapping>();
        }

        /// <summary>
        /// Builds new rows holding the same numbers and shape, so editing the copy leaves the
        /// source untouched; handlers on the source are not carried over. NoteNo is set directly,
        /// which skips the shape adjustment in the Note setter.
        /// </summary>
        public DrumSettings(DrumSettings copy_from)
        {
            Mappings = new ObservableCollection<DrumMapping>();
            foreach (var m in copy_from.Mappings)
            {
                Mappings.Add(new DrumMapping { InstrumentNo = m.InstrumentNo, NoteNo = m.NoteNo , Type = m.Type});
            }
        }

        
        
        /// <summary>
        /// Reverses DrumTypeToString; any text it does not recognise reads as Unknown.
        /// </summary>
        private DrumType DrumTypeFromString(string s)
        {
            if (s == "Circle") return DrumType.Circle;
            if (s == "Cross") return DrumType.Cross;
            return DrumType.Unknown;
        }

        /// <summary>
        /// Produces the text stored in the Type element, with "Unknown" for everything besides
        /// Circle and Cross.
        /// </summary>
        private string DrumTypeToString(DrumType type)
        {
            if (type == DrumType.Circle) return "Circle";
            if (type == DrumType.Cross) return "Cross";
            return "Unknown";
        }

        /// <summary>
        /// Disposes the reader it is given. The file holds names, which are turned back into
        /// numbers through the Instrument and Note setters.
        /// </summary>
        public void Load( TextReader reader )
        {
            using (reader)
            {
                // Cleared before parsing, so if the XML fails to load, Mappings is left empty.
                Mappings.Clear();
                XElement root;
                // With DTD processing prohibited, a document that contains a DTD throws instead of
                // loading, and no external resources are resolved.
                using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    root = XElement.Load(xmlReader);
                // The query is deferred and runs inside the foreach below. It matches DrumMapping
                // elements at any depth, and a row missing its Instrument, Note or Type child
                // throws a NullReferenceException. Type is assigned last in the initializer, so
                // the stored shape overrides whatever the Note setter chose, and an unknown
                // instrument name becomes 0.
                IEnumerable<DrumMapping> stocks =
                          from el in root.Descendants("DrumMapping")
                          select new DrumMapping { Instrument = el.Element("Instrument").Value, Note = el.Element("Note").Value, Type = DrumTypeFromString(el.Element("Type").Value) };

                foreach (var s in stocks)
                    Mappings.Add(s);
            }
        }

        /// <summary>
        /// Disposes the writer it is given. The output has a DrumSettings root with one DrumMapping
        /// element per row, in collection order.
        /// </summary>
        public void Save(TextWriter writer)
        {
            using (writer)
            {
                var doc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));

                var drumsettings = new XElement("DrumSettings");
                doc.Add(drumsettings);

                foreach (var s in Mappings)
                {
                    var drummap = new XElement("DrumMapping");
                    // Names are written instead of numbers, so a saved file only reads back
                    // correctly while DrumMap and NoteMap keep the same texts. A number missing
                    // from the table writes an empty element, which Load reads back as 0.
                    drummap.Add(new XElement("Instrument", s.Instrument));
                    drummap.Add(new XElement("Note", s.Note));
                    drummap.Add(new XElement("Type", DrumTypeToString(s.Type)));

                    drumsettings.Add(drummap);
                }

                doc.Save(writer);
            }
        }

        /// <summary>
        /// Replaces the rows with 47 defaults, one for each DrumMap number from 35 to 81 in order.
        /// For example, 42 gets note 59 with a cross, 35 and 36 share note 45, and rows with -1 are
        /// unmapped and Unknown.
        /// </summary>
        public void Initialize()
        {
            Mappings.Clear();


            // NoteNo is set directly, so each row's Type is exactly the one written here and not
            // changed by the Note setter.
            foreach (DrumMapping d in new ObservableCollection<DrumMapping>
                {
                    new DrumMapping() { InstrumentNo = 35 , NoteNo = 45 , Type = DrumType.Circle    },
                    new DrumMapping() { InstrumentNo = 36 , NoteNo = 45 , Type = DrumType.Circle    },
                    new DrumMapping() { InstrumentNo = 37 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 38 , NoteNo = 52 , Type = DrumType.Circle    },
                    new DrumMapping() { InstrumentNo = 39 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 40 , NoteNo = 52 , Type = DrumType.Circle    },
                    new DrumMapping() { InstrumentNo = 41 , NoteNo = 48 , Type = DrumType.Circle    },
                    new DrumMapping() { InstrumentNo = 42 , NoteNo = 59 , Type = DrumType.Cross     },
                    new DrumMapping() { InstrumentNo = 43 , NoteNo = 48 , Type = DrumType.Circle    },
                    new DrumMapping() { InstrumentNo = 44 , NoteNo = 41 , Type = DrumType.Cross     },
                    new DrumMapping() { InstrumentNo = 45 , NoteNo = 50 , Type = DrumType.Circle    },
                    new DrumMapping() { InstrumentNo = 46 , NoteNo = 59 , Type = DrumType.Cross     },
                    new DrumMapping() { InstrumentNo = 47 , NoteNo = 53 , Type = DrumType.Circle    },
                    new DrumMapping() { InstrumentNo = 48 , NoteNo = 53 , Type = DrumType.Circle    },
                    new DrumMapping() { InstrumentNo = 49 , NoteNo = 62 , Type = DrumType.Cross     },
                    new DrumMapping() { InstrumentNo = 50 , NoteNo = 55 , Type = DrumType.Circle    },
                    new DrumMapping() { InstrumentNo = 51 , NoteNo = 62 , Type = DrumType.Cross     },
                    new DrumMapping() { InstrumentNo = 52 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 53 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 54 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 55 , NoteNo = 60 , Type = DrumType.Cross     },
                    new DrumMapping() { InstrumentNo = 56 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 57 , NoteNo = 62 , Type = DrumType.Cross     },
                    new DrumMapping() { InstrumentNo = 58 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 59 , NoteNo = 62 , Type = DrumType.Cross     },
                    new DrumMapping() { InstrumentNo = 60 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 61 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 62 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 63 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 64 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 65 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 66 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 67 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 68 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 69 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 70 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 71 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 72 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 73 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 74 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 75 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 76 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 77 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 78 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 79 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 80 , NoteNo = -1 , Type = DrumType.Unknown     },
                    new DrumMapping() { InstrumentNo = 81 , NoteNo = -1 , Type = DrumType.Unknown     },
                })
            {
                Mappings.Add(d);
            }

        }
    }

    /// <summary>
    /// A fixed two-way lookup between instrument names and numbers 35 to 81, searched linearly in
    /// list order.
    /// </summary>
    public class DrumMap
    {
        /// <summary>
        /// Built once by the static constructor and only read after that.
        /// </summary>
        private static List<KeyValuePair<string, int>> _map;
        
        static DrumMap()
        {
            _map = new List<KeyValuePair<string, int>>
            {
               new KeyValuePair<string,int>( "Acoustic Bass Drum",      35 ) ,
               new KeyValuePair<string,int>( "Bass Drum 1"       ,      36 ) ,
               new KeyValuePair<string,int>( "Side Stick"        ,      37 ) ,
               new KeyValuePair<string,int>( "Acoustic Snare"    ,      38 ) ,
               new KeyValuePair<string,int>( "Hand Clap"         ,      39 ) ,
               new KeyValuePair<string,int>( "Electric Snare"    ,      40 ) ,
               new KeyValuePair<string,int>( "Low Floor Tom"     ,      41 ) ,
               new KeyValuePair<string,int>( "Closed Hi-Hat"     ,      42 ) ,
               new KeyValuePair<string,int>( "High Floor Tom"    ,      43 ) ,
               new KeyValuePair<string,int>( "Pedal Hi-Hat"      ,      44 ) ,
               new KeyValuePair<string,int>( "Low Tom"           ,      45 ) ,
               new KeyValuePair<string,int>( "Open Hi-Hat"       ,      46 ) ,
               new KeyValuePair<string,int>( "Low-Mid Tom"       ,      47 ) ,
               new KeyValuePair<string,int>( "High-Mid Tom"      ,      48 ) ,
               new KeyValuePair<string,int>( "Crash Cymbal 1"    ,      49 ) ,
               new KeyValuePair<string,int>( "High Tom"          ,      50 ) ,
               new KeyValuePair<string,int>( "Ride Cymbal 1"     ,      51 ) ,
               new KeyValuePair<string,int>( "Chinese Cymbal"    ,      52 ) ,
               new KeyValuePair<string,int>( "Ride Bell"         ,      53 ) ,
               new KeyValuePair<string,int>( "Tombourine"        ,      54 ) ,
               new KeyValuePair<string,int>( "Splash Cymbal"     ,      55 ) ,
               new KeyValuePair<string,int>( "Cowbell"           ,      56 ) ,
               new KeyValuePair<string,int>( "Crash Cymbal 2"    ,      57 ) ,
               new KeyValuePair<string,int>( "Vibraslap"         ,      58 ) ,
               new KeyValuePair<string,int>( "Ride Cymbal 2"     ,      59 ) ,
               new KeyValuePair<string,int>( "High Bongo"        ,      60 ) ,
               new KeyValuePair<string,int>( "Low Bongo"         ,      61 ) ,
               new KeyValuePair<string,int>( "Mute High Conga"   ,      62 ) ,
               new KeyValuePair<string,int>( "Open High Conga"   ,      63 ) ,
               new KeyValuePair<string,int>( "Low Conga"         ,      64 ) ,
               new KeyValuePair<string,int>( "High Timbale"      ,      65 ) ,
               new KeyValuePair<string,int>( "Low Timbale"       ,      66 ) ,
               new KeyValuePair<string,int>( "High Agogo"        ,      67 ) ,
               new KeyValuePair<string,int>( "Low Agogo"         ,      68 ) ,
               new KeyValuePair<string,int>( "Cabasa"            ,      69 ) ,
               new KeyValuePair<string,int>( "Maracas"           ,      70 ) ,
               new KeyValuePair<string,int>( "Short Whistle"     ,      71 ) ,
               new KeyValuePair<string,int>( "Long Whistle"      ,      72 ) ,
               new KeyValuePair<string,int>( "Short Guiro"       ,      73 ) ,
               new KeyValuePair<string,int>( "Long Guiro"        ,      74 ) ,
               new KeyValuePair<string,int>( "Clavas"            ,      75 ) ,
               new KeyValuePair<string,int>( "High Wood Block"   ,      76 ) ,
               new KeyValuePair<string,int>( "Low Wood Block"    ,      77 ) ,
               new KeyValuePair<string,int>( "Mute Cuica"        ,      78 ) ,
               new KeyValuePair<string,int>( "Open Cuica"        ,      79 ) ,
               new KeyValuePair<string,int>( "Mute Triangle"     ,      80 ) ,
               new KeyValuePair<string,int>( "Open Triangle"     ,      81 ) 
           };
        }


        public static string NoToInstrument(int instrument)
        {
            // List.Find returns a default pair when nothing matches, so an unknown number gives a
            // null name.
            return _map.Find(x => x.Value == instrument).Key;
        }

        public static int InstrumentToNo(string note)
        {
            // Takes an instrument name; an unknown name gives the default pair's value, 0.
            return _map.Find(x => x.Key == note).Value;

        }

    }
}
