using System;
using System.IO;
using System.Collections.ObjectModel;

namespace raldalia {
    /// <summary>
    /// Music File info
    /// </summary>
    public class MusicFileInfo {
        
        /// <summary>
        /// title of music
        /// </summary>
        public String Title {
            get;
            set;
        }

        /// <summary>
        /// file name
        /// </summary>
        public String FileName {
            get;
            set;
        }

        /// <summary>
        /// hash value of music file
        /// </summary>
        public String HashValue {
            get;
            set;
        }

        /// <summary>
        /// track infos
        /// </summary>
        public ObservableCollection<MusicTrackInfo> TrackInfos {
            get;
            set;
        }

        /// <summary>
        /// constructor
        /// </summary>
        public MusicFileInfo() {
            // HashValue starts non-null, but Title and FileName start null and must be set before
            // MusicFileInfoList.Save, since XAttribute rejects a null value.
            HashValue = "";
            TrackInfos = new ObservableCollection<MusicTrackInfo>();
        }
    }
    /// <summary>
    /// Draggable list for music file info
    /// </summary>
    public class DraggableListMusicFileInfo : PrilaLor.DraggableList<MusicFileInfo> {

        /// <summary>
        /// Copy items
        /// </summary>
        public override MusicFileInfo CopyItem(MusicFileInfo src)
        {
            MusicFileInfo r = new MusicFileInfo();
            r.Title = src.Title;
            r.FileName = src.FileName;
            r.HashValue = src.HashValue;
            // Only the reference is copied, so the copy and src share one TrackInfos collection.
            r.TrackInfos = src.TrackInfos;
            return r;
        }

        /// <summary>
        /// Initialize items
        /// </summary>
        public override void InitItem(MusicFileInfo item)
        {
        }

        /// <summary>
        /// Free items
        /// </summary>
        public override void FreeItem(MusicFileInfo item)
        {
        }

    }
}   
