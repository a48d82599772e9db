/*
 * Groups process-wide settings, held as static fields that any window can read and write, with the
 * plain classes the data service's JSON answers are read into. The settings values last for the
 * life of the process and are shared by every window that sets them. The service classes are
 * matched to JSON by property name, so renaming a property changes which member fills it.
 */
using System;
using System.IO;

namespace SharedLibraries
{
    /// <summary>
    /// The settings and the data service's types, shared by DalsaTro's windows and classes.
    /// </summary>
    public class ShareTypes
    {
        public static class settings
        {
            public static string JalmetixLangFolder;
            public static string CurrentLang;
            public static bool bRunOnStartup;
            public static bool bStartListener;
            /// <summary>
            /// The DalsaTro.ini section of the program's values, and its auto-start entry's name.
            /// </summary>
            public static string DATA_TRANSFER = "DATA_TRANSFER";
            public static string BaseAddressUrl;
            public static string ServerIP;
            public static string UserName;
            public static string PassWord;
            public static string OWNER = string.Empty;
            public static string DataTempFolder;
            /// <summary>
            /// The temp folder, with its trailing separator.
            /// </summary>
            public static string TEMPPATH = Path.GetTempPath();
            /// <summary>
            /// Both working folders are fixed subfolders of the temp folder, fixed when settings is
            /// first used.
            /// </summary>
            public static string ProcessTempFolder = Path.Combine(TEMPPATH, "DalsaTroProcess");
            public static string UnProcessedFileTempFolder = Path.Combine(TEMPPATH, "DalsaTroUnProcessed");
            public static bool isFromDicomDashboard;
            public static bool isDicomListener;
            /// <summary>
            /// Set while an upload window is open; StartFrom checks it before opening another one
            /// for a mailslot message.
            /// </summary>
            public static bool bUploadOpen;

            public enum sendState
            {
                success,
                cancel,
                sendError,
                mergeError
            }
        }

        public class ServiceStatus
        {
            public bool Success { get; set; }
            public string Message { get; set; }
            public string Owner { get; set; }
        }

        public class ServiceResult<T>
        {
            /// <summary>
            /// Filled on every answer; when the proxy catches a failure only Status is set and
            /// Result stays null.
            /// </summary>
            public ServiceStatus Status { get; set; }
            public T Result { get; set; }
        }

        public class AppUserCredentail
        {
            public string UserName { get; set; }
            public string Password { get; set; }
            public string ServerIP { get; set; }
        }

        public class Patient
        {
            public string Birthdate { get; set; }
            public string MRN { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string MI { get; set; }
            public string Sex { get; set; }
        }

        public class Source
        {
            public string source { get; set; }
            public string mrnprefix { get; set; }
            public string accprefix { get; set; }
            public string mrnsuffix { get; set; }
            public string accsuffix { get; set; }
        }
    }
}
