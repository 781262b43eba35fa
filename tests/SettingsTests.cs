/*
 * Tests the program's settings round trips. ConfigRaldalia saves to and loads from a file beside
 * the assembly. MusicTrackInfo asks its handlers before changing IsDisplay or IsRecord.
 * MusicFileInfoList writes and reads its records through text writers and readers, and matches
 * records to files with FindFileInfo. Each test that writes a file deletes it in a finally block,
 * so a failed assertion leaves no file behind, and the static constructor touches Smf before any
 * test runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace raldalia.Tests
{
    public class SettingsTests
    {
        static SettingsTests()
        {
            // Reads a format-1 file with no tracks and 480 ticks per quarter; any use of Smf first
            // runs its static constructor, which sets LogWriter.Instance.
            Smf.Read(Smf.File(1, 480));
        }

        [Fact]
        public void ConfigSavesAndLoadsWindowViewAndMidiSettings()
        {
            // The test treats this path as the file Save writes: it overwrites it with broken XML
            // below and deletes it at the end.
            string file = Path.GetDirectoryName(typeof(ConfigRaldalia).Assembly.Location) + "\\" + Properties.Resources.ConfigFile;
            try
            {
                var saved = new ConfigRaldalia { WindowX = 10, WindowY = 20, WindowWidth = 800, WindowHeight = 600, DisplayPages = 2,
                                                 Zoom = 1.5, ShowCursor = false, MIDIin = 3, MIDIout = 2, Volume = 0.5, PlayListWidth = 320 };
                saved.Save();
                var loaded = new ConfigRaldalia();
                loaded.Load();
                // Assert.Equal compares the boxed values by type as well as value, so the literals
                // carry the property types: double for position, size, zoom, volume and list
                // width, int for DisplayPages, bool for ShowCursor and uint for the MIDI ports.
                Assert.Equal(new object[] { 10.0, 20.0, 800.0, 600.0, 2, 1.5, false, 3u, 2u, 0.5, 320.0 },
                             new object[] { loaded.WindowX, loaded.WindowY, loaded.WindowWidth, loaded.WindowHeight, loaded.DisplayPages,
                                            loaded.Zoom, loaded.ShowCursor, loaded.MIDIin, loaded.MIDIout, loaded.Volume, loaded.PlayListWidth });

                // a broken file is written anew by the next save
                System.IO.File.WriteAllText(file, "<Config>");
                // Load must not throw on the broken XML, or the test fails here; the values it
                // reads are not checked.
                new ConfigRaldalia().Load();
                // A WindowWidth of -1 and a DisplayPages of 3 are expected to read back as 773 and
                // 1, while the valid Zoom of 1.5 comes back unchanged.
                saved.WindowWidth = -1;
                saved.DisplayPages = 3;
                saved.Save();
                loaded = new ConfigRaldalia();
                loaded.Load();
                Assert.Equal(773, loaded.WindowWidth);
                Assert.Equal(1, loaded.DisplayPages);
                Assert.Equal(1.5, loaded.Zoom);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void RefusedDisplayAndRecordChangesLeaveTheTrackAsItWas()
        {
            var track = new MusicTrackInfo();
            var changed = new List<string>();
            bool accept = false;
            // Every PropertyChanged is recorded by name, so the test sees both whether and in
            // which order changes were announced.
            track.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Both guard handlers answer with the same flag, so one switch refuses or allows both
            // setters.
            track.CanChangeDisplay += (s, e) => e.Result = accept;
            track.CanChangePlayerType += (s, e) => e.Result = accept;

            track.IsDisplay = true;
            track.IsRecord = true;
            Assert.False(track.IsDisplay);
            Assert.False(track.IsRecord);
            // A refused set leaves the value as it was and raises no PropertyChanged.
            Assert.Empty(changed);

            accept = true;
            track.IsDisplay = true;
            track.IsRecord = true;
            Assert.True(track.IsDisplay);
            Assert.True(track.IsRecord);
            // Once allowed, each set raises exactly one event, in the order the properties were
            // set.
            Assert.Equal(new[] { "IsDisplay", "IsRecord" }, changed);
        }

        [Fact]
        public void FileInfoListSavesAndLoadsRecords()
        {
            var list = new MusicFileInfoList();
            var info = new MusicFileInfo { Title = "Song", FileName = "C:\\music\\song.mid", HashValue = "ABCD" };
            info.TrackInfos.Add(new MusicTrackInfo { No = 0, IsDisplay = true, IsMute = false, Volume = 100 });
            info.TrackInfos.Add(new MusicTrackInfo { No = 1, IsDisplay = false, IsMute = true, Volume = 40 });
            list.Record.Add(info);
            var writer = new StringWriter();
            // Save accepts any TextWriter, so a StringWriter keeps this round trip in memory.
            list.Save(writer);

            var loaded = new MusicFileInfoList();
            loaded.Load(new StringReader(writer.ToString()));
            MusicFileInfo record = loaded.Record.Single();
            Assert.Equal(new[] { "Song", "C:\\music\\song.mid", "ABCD" }, new[] { record.Title, record.FileName, record.HashValue });
            // SelectMany flattens each track into No, IsDisplay, IsMute and Volume, so the
            // expected array holds track 0's four values followed by track 1's.
            Assert.Equal(new object[] { 0, true, false, 100, 1, false, true, 40 },
                         record.TrackInfos.SelectMany(t => new object[] { t.No, t.IsDisplay, t.IsMute, t.Volume }).ToArray());

            // a broken file, and a save that fails, leave the file closed: the next save can write it
            string file = Path.GetTempFileName();
            try
            {
                System.IO.File.WriteAllText(file, "<FileInfo>");
                // ThrowsAny also accepts exception types derived from XmlException.
                Assert.ThrowsAny<System.Xml.XmlException>(() => new MusicFileInfoList().Load(new StreamReader(file)));
                info.Title = null;
                // A null Title makes Save throw ArgumentNullException; restoring the title next
                // lets the same record save normally.
                Assert.Throws<System.ArgumentNullException>(() => list.Save(new StreamWriter(file)));
                info.Title = "Song";
                list.Save(new StreamWriter(file));
                loaded = new MusicFileInfoList();
                loaded.Load(new StreamReader(file));
                Assert.Equal("Song", loaded.Record.Single().Title);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void FindFileInfoAddsFindsAndReplacesRecords()
        {
            string file = Path.GetTempFileName();
            try
            {
                System.IO.File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
                var list = new MusicFileInfoList();
                bool newitem = false;

                // For a file not yet listed, FindFileInfo sets newitem and adds a record with one
                // track info per requested track, numbered from 0.
                MusicFileInfo added = list.FindFileInfo("Song", file, 3, ref newitem);
                Assert.True(newitem);
                Assert.Equal(new[] { 0, 1, 2 }, added.TrackInfos.Select(t => t.No));
                Assert.Same(added, list.Record.Single());

                // The same title, path and contents return the stored record and clear newitem.
                Assert.Same(added, list.FindFileInfo("Song", file, 3, ref newitem));
                Assert.False(newitem);

                // Changing one byte gives the file a new HashValue, so the lookup builds a fresh
                // record and puts it in place of the old one, leaving a single record.
                System.IO.File.WriteAllBytes(file, new byte[] { 1, 2, 4 });
                MusicFileInfo replaced = list.FindFileInfo("Song", file, 2, ref newitem);
                Assert.True(newitem);
                Assert.NotSame(added, replaced);
                Assert.NotEqual(added.HashValue, replaced.HashValue);
                Assert.Same(replaced, list.Record.Single());
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }
    }
}
