/*
 * Holds the application's window layout, view and MIDI settings, loading them from and saving them
 * to an XML file in the executable's folder through the Config base class. Load first has
 * ConfigReaderXML fill the inherited store, then copies each entry into a typed property through
 * GetDouble, GetInt or GetBool, each given a fallback value, and resets out-of-range values. Save
 * runs the reverse path: it pushes every property back with the Set methods and only then has
 * ConfigWriterXML write the store, so the properties must be current before Save is called.
 */
using PrilaLor;
using System;
using System.Text;
using System.IO;
using System.Reflection;

namespace raldalia
{
    class ConfigRaldalia : Config
    {
        public ConfigRaldalia()
        {
        }

        public double WindowX { get; set; }
        public double WindowY { get; set; }
        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }
        public double ScrollX { get; set; }
        public double ScrollY { get; set; }
        public double MainWidth { get; set; }
        public int DisplayPages { get; set; }
        public double InfoWidth { get; set; }
        public double InfoCommonHeight { get; set; }
        public double InfoTrackHeight { get; set; }
        public double Zoom { get; set; }
        public bool ShowCursor { get; set; }
        public uint MIDIin { get; set; }
        public uint MIDIout { get; set; }
        public double Volume { get; set; }

        public double PlayListX { get; set; }
        public double PlayListY { get; set; }
        public double PlayListWidth { get; set; }
        public double PlayListHeight { get; set; }

        /// <summary>
        /// A missing file is ignored without logging, and any other read error is logged; in both
        /// cases the assignments below still run, so the fallback values take over for entries that
        /// were not read.
        /// </summary>
        public void Load()
        {
            string AppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            ConfigReaderXML Reader = new ConfigReaderXML();

            try
            {
                // The file name comes from the ConfigFile resource, joined to the assembly's
                // directory with a backslash.
                Reader.Read(this, new StreamReader(AppPath + "\\" + Properties.Resources.ConfigFile,
                           System.Text.Encoding.GetEncoding("UTF-8")));
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception Ex)
            {
                LogWriter.Instance.Out("ConfigRaldalia:Load:" + Ex.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(Ex.ToString(), LogWriter.LogLevel.levelError);
            }

            WindowX = GetDouble("UI", "WindowX", 100);
            WindowY = GetDouble("UI", "WindowY", 100);
            WindowWidth = GetDouble("UI", "WindowWidth", 773);
            WindowHeight = GetDouble("UI", "WindowHeight", 580);

            // Each negative window value is replaced by its fallback, e.g. a stored WindowX of -20
            // becomes 100; zero and positive values pass unchanged.
            if (WindowX < 0)
                WindowX = 100;
            if (WindowY < 0)
                WindowY = 100;
            if (WindowWidth < 0)
                WindowWidth = 773;
            if (WindowHeight < 0)
                WindowHeight = 580;

            ScrollX = GetDouble("UI", "ScrollX", 0);
            ScrollY = GetDouble("UI", "ScrollY", 0);

            DisplayPages = GetInt("UI", "DisplayPages", 1);
            // Only 0, 1 or 2 are kept; a stored 3 or -1 becomes 1.
            if (DisplayPages < 0 || DisplayPages > 2)
            {
                DisplayPages = 1;
            }

            MainWidth = GetDouble("UI", "MainWidth", 80);
            InfoWidth = GetDouble("UI", "InfoWidth", 20);
            InfoCommonHeight = GetDouble("UI", "InfoCommonHeight", 40);
            InfoTrackHeight = GetDouble("UI", "InfoTrackHeight", 60);

            Zoom = GetDouble("UI", "Zoom", 1.0);

            ShowCursor = GetBool("UI", "ShowCursor", true);

            PlayListX = GetDouble("UI", "PlayListX", 100);
            PlayListY = GetDouble("UI", "PlayListY", 100);
            PlayListWidth = GetDouble("UI", "PlayListWidth", 640);
            PlayListHeight = GetDouble("UI", "PlayListHeight", 480);

            // The int from GetInt is cast to uint without a range check, so a stored -1 becomes
            // 4294967295; Save casts it back to int, giving -1 again.
            MIDIin = (uint)GetInt("MIDI", "MIDIin", 0);
            MIDIout = (uint)GetInt("MIDI", "MIDIout", 0);
            // The fallback 1.0F is a float literal widened to double.
            Volume = GetDouble("MIDI", "Volume", 1.0F);
        }

        public void Save()
        {
            SetDouble("UI", "WindowX", WindowX);
            SetDouble("UI", "WindowY", WindowY);
            SetDouble("UI", "WindowWidth", WindowWidth);
            SetDouble("UI", "WindowHeight", WindowHeight);

            SetDouble("UI", "ScrollX", ScrollX);
            SetDouble("UI", "ScrollY", ScrollY);

            SetInt("UI", "DisplayPages", DisplayPages);

            SetDouble("UI", "MainWidth", MainWidth);
            SetDouble("UI", "InfoWidth", InfoWidth);
            SetDouble("UI", "InfoCommonHeight", InfoCommonHeight);
            SetDouble("UI", "InfoTrackHeight", InfoTrackHeight);

            SetDouble("UI", "Zoom", Zoom);

            SetBool("UI", "ShowCursor", ShowCursor);

            SetDouble("UI", "PlayListX", PlayListX);
            SetDouble("UI", "PlayListY", PlayListY);
            SetDouble("UI", "PlayListWidth", PlayListWidth);
            SetDouble("UI", "PlayListHeight", PlayListHeight);

            SetInt("MIDI", "MIDIin", (int)MIDIin);
            SetInt("MIDI", "MIDIout", (int)MIDIout);
            SetDouble("MIDI", "Volume", Volume);

            try
            {
                string AppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                ConfigWriterXML Writer = new ConfigWriterXML();
                // The StreamWriter is opened with append set to false, so each save replaces the
                // whole file; write errors are logged and not rethrown, so the caller is not told.
                Writer.Write(this, new StreamWriter(AppPath + "\\" + Properties.Resources.ConfigFile, false,
                             System.Text.Encoding.GetEncoding("UTF-8")));
            }
            catch (Exception Ex)
            {
                LogWriter.Instance.Out("MainWindow:SaveConfig:" + Ex.Message, LogWriter.LogLevel.levelError);
                LogWriter.Instance.Out(Ex.ToString(), LogWriter.LogLevel.levelError);
            }
        }
    }
};
