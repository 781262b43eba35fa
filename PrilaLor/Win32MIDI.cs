/*
 * Declares winmm.dll MIDI input and output entry points, with the constants and structures they
 * take. Calls return an MMRESULT code, and MMSYSERR_NOERROR means success. A device is opened by
 * an index below the matching GetNumDevs count to get a handle, which the other calls use and the
 * Close call releases. SuppressUnmanagedCodeSecurity on each import skips the runtime's
 * unmanaged-code permission stack walk per call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PrilaLor
{
    public class Win32MIDI
        
    {
        /// <summary>
        /// The SizeConst 32 in both caps structs must stay equal to this, so that the managed
        /// layout matches the native one.
        /// </summary>
        public const int MAXPNAMELEN = 32;  /* max product name length (including NULL) */

        // Return code	
        public static uint MMSYSERR_NOERROR = 0;   /* no error */
        /// <summary>
        /// Passed as uMsg to an input callback; for example, MM_MIM_DATA comes when a short message
        /// arrives.
        /// </summary>
        public static uint MM_MIM_OPEN = 0x3C1;   /* MIDI input */
        public static uint MM_MIM_CLOSE = 0x3C2;
        public static uint MM_MIM_DATA = 0x3C3;
        public static uint MM_MIM_LONGDATA = 0x3C4;
        public static uint MM_MIM_ERROR = 0x3C5;
        public static uint MM_MIM_LONGERROR = 0x3C6;

        /// <summary>
        /// MM_MOM_DONE signals that a buffer sent with midiOutLongMsg has been played.
        /// </summary>
        public static uint MM_MOM_OPEN = 0x3C7;   /* MIDI output */
        public static uint MM_MOM_CLOSE = 0x3C8;
        public static uint MM_MOM_DONE = 0x3C9;

        // MIDIHDR dwFlags
        public static uint MHDR_DONE = 0x00000001;   /* done bit */

        //For call back 
        public static uint CALLBACK_TYPEMASK = 0x70000;    /* callback type mask */
        /// <summary>
        /// One of these goes in dwFlags or fdwOpen of the open calls to say what dwCallback holds.
        /// With CALLBACK_FUNCTION it is a function pointer, such as one made from a
        /// CallBackDelegate, which must stay referenced while the device is open.
        /// </summary>
        public static uint CALLBACK_NULL = 0x00000; /* no callback */
        public static uint CALLBACK_WINDOW = 0x10000;   /* dwCallback is a HWND */
        public static uint CALLBACK_TASK = 0x20000; /* dwCallback is a HTASK */
        public static uint CALLBACK_FUNCTION = 0x30000; /* dwCallback is a FARPROC */
        public static uint CALLBACK_THREAD = CALLBACK_TASK;/* thread ID replaces 16 bit task */
        public static uint CALLBACK_EVENT = 0x50000;/* dwCallback is an EVENT Handle */

        //
        // MIDIOUTCAPS dwSupport flags
        //
        public static uint MIDICAPS_VOLUME = 0x0001; // supports volume control
        /// <summary>
        /// Bits of MIDIOUTCAPS.dwSupport, tested with a bitwise AND, as in (caps.dwSupport &amp;
        /// MIDICAPS_VOLUME) != 0 before midiOutSetVolume.
        /// </summary>
        public static uint MIDICAPS_LRVOLUME = 0x0002;   // separate left-right volume control
        public static uint MIDICAPS_CACHE = 0x0004;
        public static uint MIDICAPS_STREAM = 0x0008; // driver supports midiStreamOut directly



        //For Message callback		
        public delegate void CallBackDelegate(IntPtr hdrvr, uint uMsg, uint dwUser, uint dw1, uint dw2);


        /// <summary>
        /// Sequential Unicode layout matching what midiInGetDevCapsW writes; pass Marshal.SizeOf of
        /// this type as cbmic.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MIDIINCAPS
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String szPname; //MAXPNAMELEN = 32
            public uint dwSupport; // unused
        }
        /// <summary>
        /// Long-message header: lpData points to dwBufferLength bytes of unmanaged memory. The
        /// header is prepared before midiOutLongMsg and unprepared once MHDR_DONE appears in
        /// dwFlags.
        /// </summary>
        public struct MIDIHDR
        {
            public System.IntPtr lpData;
            public System.UInt32 dwBufferLength;
            public System.UInt32 dwBytesRecorded;
            public System.IntPtr dwUser;
            public System.UInt32 dwFlags;
            public System.IntPtr lpNext;
            public System.IntPtr reserved;
            public System.UInt32 dwOffset;
            public System.IntPtr dwReserved;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MIDIOUTCAPS
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String szPname; //MAXPNAMELEN = 32
            public ushort wTechnology;
            public ushort wVoices;  // unused
            public short wNotes;    // unused
            public ushort wChannelMask; // unused
            public uint dwSupport;
        }
        /// <summary>
        /// On success, lphMidiIn receives the handle used by the other midiIn calls.
        /// </summary>
        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]

       
        public static extern UInt32 midiInOpen(
                                ref System.IntPtr lphMidiIn,
                                uint uDeviceID,
                                System.IntPtr dwCallback,
                                System.IntPtr dwCallbackInstance,
                                uint dwFlags);

        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern UInt32 midiInClose(
                                System.IntPtr hmi);

        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint midiInReset(System.IntPtr hmi);

        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint midiInGetNumDevs();

        #region For MIDI Out
        /// <summary>
        /// Explicit W entry point, matching the Unicode layout of MIDIOUTCAPS; cbmoc is the struct
        /// size.
        /// </summary>
        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern UInt32 midiOutGetDevCapsW(
            System.UInt32 uDeviceID,
            ref MIDIOUTCAPS pmoc,
            System.UInt32 cbmoc);

        /// <summary>
        /// The low word is the left volume and the high word the right, each from 0 to 0xFFFF, so
        /// 0x8000FFFF gives full left and half right.
        /// </summary>
        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern UInt32 midiOutSetVolume(
                            IntPtr hmo,
                            uint dwVolume);

        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern UInt32 midiOutOpen(
            ref IntPtr phmo,
            uint uDeviceID,
            IntPtr dwCallback,
            IntPtr dwInstance,
            uint fdwOpen);

        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern UInt32 midiOutClose(IntPtr hmo);

        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern UInt32 midiOutReset(
            IntPtr hmo);

        /// <summary>
        /// cbmh is the size of MIDIHDR in bytes, and the same size goes to unprepare and
        /// midiOutLongMsg.
        /// </summary>
        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern UInt32 midiOutPrepareHeader(
            IntPtr hmo,
            ref MIDIHDR pmh,
            UInt32 cbmh);

        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern UInt32 midiOutUnprepareHeader(
            IntPtr hmo,
            ref MIDIHDR pmh,
            UInt32 cbmh);

        /// <summary>
        /// Status goes in the low byte with the two data bytes above it: note on channel 0, key 60,
        /// velocity 100 is 0x90 | 60 &lt;&lt; 8 | 100 &lt;&lt; 16 = 0x643C90.
        /// </summary>
        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern UInt32 midiOutShortMsg(
            IntPtr hmo,
            uint dwMsg);


        /// <summary>
        /// Sends a prepared header's buffer, for messages too long for midiOutShortMsg, such as
        /// SysEx.
        /// </summary>
        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint midiOutLongMsg(
            IntPtr hmo,
            ref MIDIHDR pmh,
            uint cbmh);


        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint midiOutGetNumDevs();

        #endregion



        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern UInt32 midiInGetDevCapsW(
            UInt32 uDeviceID,
            ref MIDIINCAPS pmic,
            UInt32 cbmic);

        /// <summary>
        /// Input data reaches the callback only between midiInStart and midiInStop.
        /// </summary>
        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint midiInStart(
            IntPtr hmi);

        [DllImport("winmm.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern UInt32 midiInStop(
            IntPtr hmi);
    }
}
