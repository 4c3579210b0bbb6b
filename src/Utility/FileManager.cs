/*
 * Static file and version helpers: reading an assembly's versions, tidying Windows paths, reading
 * and appending text files, deleting folders and flattening exception chains into one text. Files
 * in the program's folder are found from Settings.GetBaseMampPath().
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace BRADEZO.Utility
{
    public static class FileManager
    {
        public static string GetMAMPBuildVersion(Assembly assembly)
        {
            return assembly.GetName().Version.ToString();
        }

        public static string GetMAMPFileVersion(Assembly assembly)
        {
            return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
        }

        /// <summary>Major.minor of the file version, e.g. "4.0".</summary>
        public static string GetMAMPFileVersionSmall(Assembly assembly)
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);
            return info.FileMajorPart + "." + info.FileMinorPart;
        }

        /// <summary>Collapses runs of backslashes into one, leaving a leading UNC pair alone.</summary>
        public static string ClearExcessBackSlashes(string path)
        {
            if (path == null) return null;
            // The loop repeats because one Replace pass can leave pairs: three backslashes take
            // two passes to become one. A leading pair is also cut to one, and the saved prefix
            // adds the second back.
            string prefix = path.StartsWith("\\\\") ? "\\" : string.Empty;
            while (path.Contains("\\\\"))
                path = path.Replace("\\\\", "\\");
            return prefix + path;
        }

        public static string ChangeSlashToBackSlash(string path)
        {
            return path == null ? null : path.Replace('/', '\\');
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>The file's text, or an empty string when it is missing or unreadable.</summary>
        public static string LoadTextFromFile(string path)
        {
            // A missing and an empty file both give an empty string, so callers cannot tell them
            // apart.
            try
            {
                return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static IEnumerable<string> GetAllMessagesFromExceptionAndInnerException(Exception exc)
        {
            // Walks the InnerException chain; at an AggregateException it instead lists the chain
            // of each flattened inner exception and stops, since its InnerException is only the
            // first of those.
            for (Exception e = exc; e != null; e = e.InnerException)
            {
                yield return e.Message;
                AggregateException ae = e as AggregateException;
                if (ae != null)
                {
                    foreach (Exception inner in ae.Flatten().InnerExceptions)
                        foreach (string msg in GetAllMessagesFromExceptionAndInnerException(inner))
                            yield return msg;
                    yield break;
                }
            }
        }

        public static string GetAllMessagesFromExceptionAndInnerExceptionAsString(Exception exc)
        {
            // Messages are joined with newlines; a null exception gives an empty string.
            return string.Join(Environment.NewLine, GetAllMessagesFromExceptionAndInnerException(exc));
        }

        public static void DeleteDirectory(string path)
        {
            // The delete is recursive; a missing folder is left as it is.
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        public static bool FileExistsInMampFolder(string fileName)
        {
            // The name is appended to the base path by plain concatenation, with no separator
            // added.
            return File.Exists(Settings.GetBaseMampPath() + fileName);
        }

        public static void AppendTextToFile(string file, string text)
        {
            string dir = Path.GetDirectoryName(file);
            // A missing folder is created first, so the first log line can also create logs\; a
            // bare file name has no folder part and is written relative to the current directory.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            File.AppendAllText(file, text);
        }

        /// <summary>A relative file name is taken as relative to basePath.</summary>
        public static string CheckAndCreateRootedPath(string file, string basePath)
        {
            // A rooted file is returned unchanged; e.g. conf\x.ini with base C:\app gives
            // C:\app\conf\x.ini.
            return Path.IsPathRooted(file) ? file : Path.Combine(basePath, file);
        }
    }
}
