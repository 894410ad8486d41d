/*
 * Builds a compact text report from an exception, keeps it in a single crash file on external
 * storage, and reads or deletes that file later. CreateReport produces three lines: a title with
 * the UTC time, message and type, then two halves of a shortened stack trace. SaveReportToFile
 * writes that report. CheckForUnsentException reads it back and deletes the file once it splits
 * into parts. Each file operation does nothing, or returns null, when external storage is not
 * mounted.
 */
namespace Briveren.Client.Droid
{
    using System;
    using System.Text;

    using Android.App;
    using Android.OS;

    using Java.IO;

    using Environment = Android.OS.Environment;

    public class ExceptionReporter
    {
        public static string CreateReport(object exceptionObject, bool isFromTask)
        {
            var exception = exceptionObject as Exception;

            // Exceptions raised from tasks get a "(T):" prefix on the message.
            var message = isFromTask ? "(T):" + exception.Message : exception.Message;
            var stackTrace = exception.StackTrace ?? string.Empty;

            // Shortens the trace by replacing common words, with "at " replaced first. For
            // example, "at Briveren.Client.Droid.Service" becomes "@B.C.D.S".
            stackTrace = stackTrace.Replace("at ", "@");
            stackTrace = stackTrace.Replace("Android", "A");
            stackTrace = stackTrace.Replace("Briveren", "B");
            stackTrace = stackTrace.Replace("Client", "C");
            stackTrace = stackTrace.Replace("Droid", "D");
            stackTrace = stackTrace.Replace("Fragments", "F");
            stackTrace = stackTrace.Replace("Runtime", "R");
            stackTrace = stackTrace.Replace("Service", "S");
            stackTrace = stackTrace.Replace("SQLite", "SQ");

            var stackTrace1 = "Empty";
            var stackTrace2 = "Empty";

            // The trace splits at 255 characters. A 300-character trace gives parts of 255 and 45,
            // while a 100-character trace stays whole in the first part and the second stays
            // "Empty".
            if (stackTrace.Length > 255)
            {
                stackTrace1 = stackTrace.Substring(0, 255);
                stackTrace2 = stackTrace.Substring(255);
            }
            else
            {
                stackTrace1 = stackTrace;
            }

            // Report Title
            var report = string.Format("{0}: {1} || {2}", DateTime.UtcNow.ToString(), message, exception.GetType().ToString());
            // The title and each trace half are each followed by a newline, giving the lines
            // CheckForUnsentException later splits.
            var stringBuilder = new StringBuilder().Append(report);
            stringBuilder.Append(System.Environment.NewLine);
            stringBuilder.Append(stackTrace1);
            stringBuilder.Append(System.Environment.NewLine);
            stringBuilder.Append(stackTrace2);
            stringBuilder.Append(System.Environment.NewLine);

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes into a "Prineren" folder under the external storage root, creating the folder if
        /// needed. Each save replaces the previous file's contents.
        /// </summary>
        public static void SaveReportToFile(string report)
        {
            if (global::Android.OS.Environment.ExternalStorageState == global::Android.OS.Environment.MediaMounted)
            {
                var sdCard = Environment.ExternalStorageDirectory.AbsolutePath + "/Prineren";
                new Java.IO.File(sdCard).Mkdirs();

                var file = new Java.IO.File(new Java.IO.File(sdCard), "android-crash-report.txt");
                var fileOutputStream = new FileOutputStream(file);
                fileOutputStream.Write(Encoding.UTF8.GetBytes(report));
                fileOutputStream.Close();
            }
        }

        /// <summary>
        /// Returns null when storage is unmounted or no report exists; otherwise it decodes the
        /// whole file as UTF-8.
        /// </summary>
        public static string ReadReportFromFile()
        {
            if (global::Android.OS.Environment.ExternalStorageState == global::Android.OS.Environment.MediaMounted)
            {
                var sdCard = Environment.ExternalStorageDirectory.AbsolutePath + "/Prineren";
                using (var file = new Java.IO.File(new Java.IO.File(sdCard), "android-crash-report.txt"))
                {
                    if (!file.Exists())
                    {
                        return null;
                    }

                    // The length is cast to int, and a single Read fills the buffer from offset 0.
                    var fileLength = (int)file.Length();
                    System.Console.WriteLine("FileLength: " + fileLength);

                    var result = new byte[fileLength];

                    using (var fis = new FileInputStream(file))
                    {
                        fis.Read(result, 0, fileLength);
                        fis.Close();
                    }

                    return Encoding.UTF8.GetString(result);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Removes the report if it is present, and does nothing when storage is not mounted.
        /// </summary>
        public static void DeleteReportFile()
        {
            if (global::Android.OS.Environment.ExternalStorageState == global::Android.OS.Environment.MediaMounted)
            {
                var sdCard = Environment.ExternalStorageDirectory.AbsolutePath + "/Prineren";
                using (var file = new Java.IO.File(new Java.IO.File(sdCard), "android-crash-report.txt"))
                {
                    if (file.Exists())
                    {
                        file.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Read failures are swallowed, leaving report null so that nothing else happens.
        /// </summary>
        public static void CheckForUnsentException()
        {
            string report = null;
            try
            {
                report = ExceptionReporter.ReadReportFromFile();
            }
            catch
            {
            }

            if (!string.IsNullOrEmpty(report))
            {
                try
                {
                    // The report is split at its first two newlines into a title, the first trace
                    // part and the rest. The file is deleted only if this succeeds; any exception
                    // is swallowed and leaves the file for the next call.
                    var i = report.IndexOf(System.Environment.NewLine);
                    var title = report.Substring(0, i);
                    var j = report.IndexOf(System.Environment.NewLine, i + 1);
                    var message = report.Substring(i + 1, j - i - 1);
                    var stacktrace = report.Substring(j + 1);

                    ExceptionReporter.DeleteReportFile();
                }
                catch
                {
                }
            }
        }
    }
}
