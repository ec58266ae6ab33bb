/*
 * Reads and writes UTF-8 text files in folders relative to the process's current directory, not
 * the application base, and appends timestamped lines to one log file per day under logs.
 */
using System;
using System.IO;
using System.Text;

namespace OtherHelper
{
    /// <summary>
    /// 本地文件存储（相对当前目录）与日志
    /// </summary>
    public static class LogWrite
    {
        static readonly object LogLock = new object();

        static string FilePath(string folder, string name, string ext)
        {
            return Path.Combine(Directory.GetCurrentDirectory(), folder, name + ext);
        }

        /// <summary>写入文件（覆盖）</summary>
        public static void FileCreate(string folder, string content, string name, string ext)
        {
            string path = FilePath(folder, name, ext);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Content goes first to a temp file with a GUID in its name, so parallel writers never
            // share a temp file and the target is replaced only after the whole text is written.
            string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, content, Encoding.UTF8);
            File.Move(temp, path, true);
        }

        public static bool FileExist(string folder, string name, string ext)
        {
            return File.Exists(FilePath(folder, name, ext));
        }

        public static string FileRead(string folder, string name, string ext)
        {
            // Throws if the file is absent, so call FileExist first.
            return File.ReadAllText(FilePath(folder, name, ext), Encoding.UTF8);
        }

        /// <summary>追加日志：logs/yyyyMMdd.log</summary>
        public static void LogCreate(string message, string tag)
        {
            string dir = Path.Combine(Directory.GetCurrentDirectory(), "logs");
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + tag + "] " + message + Environment.NewLine;
            // The lock serialises appends only within this process.
            lock (LogLock)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"), line, Encoding.UTF8);
            }
        }
    }
}
