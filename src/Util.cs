using System;
using System.IO;

namespace wav2mp3
{
    class Util
    {
        public static string logFile = "";

        private static object _logLock = new object();

        /// <summary>
        /// Returns the text before the last separator, so C:\a\b.wav gives C:\a. A name without a
        /// separator makes Substring throw.
        /// </summary>
        public static string getSourceFileDir(string fileName)
        {
            int pos = fileName.LastIndexOf(Path.DirectorySeparatorChar);
            return fileName.Substring(0, pos);
        }

        /// <summary>
        /// C:\a\b.wav becomes C:\a\b.mp3.
        /// </summary>
        public static String getOutputFileName(String fileName)
        {
            return Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".mp3");
        }

        /// <summary>
        /// Opens, appends and closes the log for every line, so each line reaches the file at once.
        /// It is called from several threads, so one line is written at a time.
        /// </summary>
        public static void log(String str)
        {
            lock (_logLock)
            {
                Console.WriteLine(str);

                //Log檔
                if (logFile != "")
                {
                    StreamWriter sw = new StreamWriter(logFile, true);
                    sw.WriteLine(str);
                    sw.Close();
                }
            }
        }
    }
}
