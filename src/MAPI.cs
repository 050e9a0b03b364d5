/*
 * Recipients and attachment paths are collected first. SendMailPopup then copies them into
 * unmanaged arrays, calls MAPISendMail with a dialog, and frees the arrays whatever the outcome.
 * The result code is kept, so GetLastError can turn it into text afterwards; before any send it
 * reads "OK".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace ToolboxAnalyzer {
    /// <summary>
    /// A mail message sent through Simple MAPI, in the mail client's own window, so that the user
    /// sees and sends it.
    /// </summary>
    public class MAPI {
        const int MAPI_LOGON_UI = 0x00000001;
        const int MAPI_DIALOG = 0x00000008;
        const int MAPI_TO = 1;
        /// <summary>
        /// Indexed by the MAPISendMail result: entry 1 is "User abort", and the 27 entries cover
        /// codes 0 to 26.
        /// </summary>
        static readonly string[] errors = new string[] {
            "OK", "User abort", "General MAPI failure", "MAPI login failure", "Disk full", "Insufficient memory",
            "Access denied", "Unknown error", "Too many sessions", "Too many files were specified",
            "Too many recipients were specified", "A specified attachment was not found", "Attachment open failure",
            "Attachment write failure", "Unknown recipient", "Bad recipient type", "No messages", "Invalid message",
            "Text too large", "Invalid session", "Type not supported", "A recipient was specified ambiguously",
            "Message in use", "Network failure", "Invalid edit fields", "Invalid recipients", "Not supported"
        };
        List<MapiRecipDesc> recipients = new List<MapiRecipDesc>();
        List<string> attachments = new List<string>();
        int lastError;

        public void AddRecipientTo(string email) {
            // Only the display name is set, from the given text; the address stays null.
            recipients.Add(new MapiRecipDesc { recipClass = MAPI_TO, name = email });
        }

        public void AddAttachment(string filePath) {
            attachments.Add(filePath);
        }

        public int SendMailPopup(string subject, string body) {
            var message = new MapiMessage { subject = subject, noteText = body };
            message.recips = ToArrayPointer(recipients, out message.recipCount);
            // A position of -1 tells MAPI not to place the attachment inside the body text; the
            // name shown is the bare file name.
            var files = attachments.ConvertAll(path => new MapiFileDesc { position = -1, path = path, name = Path.GetFileName(path) });
            message.files = ToArrayPointer(files, out message.fileCount);
            try {
                // With no session handle MAPI opens a temporary one; MAPI_LOGON_UI lets it prompt
                // for a logon, and MAPI_DIALOG opens the compose window.
                lastError = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            finally {
                // In finally so the arrays and the ANSI strings marshalled into them are released
                // even when the call throws, as when MAPI32.DLL cannot be loaded.
                FreeArrayPointer<MapiRecipDesc>(message.recips, message.recipCount);
                FreeArrayPointer<MapiFileDesc>(message.files, message.fileCount);
            }
            return lastError;
        }

        public string GetLastError() {
            // Codes outside 0..26, negative ones included, fall through: 27 gives "MAPI error
            // [27]".
            if (lastError >= 0 && lastError < errors.Length)
                return errors[lastError];
            return string.Format("MAPI error [{0}]", lastError);
        }

        /// <summary>
        /// Packs the list into one AllocHGlobal block holding count marshalled copies, the C array
        /// MAPI expects; an empty list gives a null pointer and a count of 0.
        /// </summary>
        static IntPtr ToArrayPointer<T>(List<T> items, out int count) {
            count = items.Count;
            if (count == 0)
                return IntPtr.Zero;
            int size = Marshal.SizeOf(typeof(T));
            IntPtr pointer = Marshal.AllocHGlobal(size * count);
            for (int i = 0; i < count; i++)
                Marshal.StructureToPtr(items[i], new IntPtr(pointer.ToInt64() + i * size), false);
            return pointer;
        }

        static void FreeArrayPointer<T>(IntPtr pointer, int count) {
            if (pointer == IntPtr.Zero)
                return;
            int size = Marshal.SizeOf(typeof(T));
            // DestroyStructure frees the strings that StructureToPtr allocated for each item,
            // before the block itself is freed.
            for (int i = 0; i < count; i++)
                Marshal.DestroyStructure(new IntPtr(pointer.ToInt64() + i * size), typeof(T));
            Marshal.FreeHGlobal(pointer);
        }

        [DllImport("MAPI32.DLL")]
        static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// These classes mirror the Simple MAPI structures field by field, in order, with ANSI
        /// strings; a class argument reaches MAPISendMail as a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        class MapiMessage {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        class MapiFileDesc {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        class MapiRecipDesc {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }
    }
}
