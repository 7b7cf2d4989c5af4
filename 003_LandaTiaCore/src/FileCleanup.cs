using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LandaTia.Core
{
    /// <summary>
    /// Keeps the newest files matching a pattern and deletes the rest.
    /// </summary>
    public class FileCleanup
    {
        /// <summary>
        ///     Delete files that are older than the No Of Files To preserve based on last modification date
        /// </summary>
        /// <param name="path">the path to do the cleanup</param>
        /// <param name="numberOfFilesToPreserve">Number of File to keep</param>
        /// <param name="pattern">file pattern to delete. Examples '*.zip','*.log'</param>
        /// <returns>empty string if success or the error message</returns>
        public static string DeleteFiles(string path, int numberOfFilesToPreserve, string pattern)
        {
            // validation
            if (string.IsNullOrEmpty(path) || numberOfFilesToPreserve <= 0 || string.IsNullOrEmpty(pattern))
            {
                // Errors are returned as text, never thrown. Callers must treat any non-empty
                // result as failure.
                return string.Format("Invalid parameter Path: {0} NumberOfFilesToPreserve: {1} Pattern: {2}", path,
                    numberOfFilesToPreserve, pattern);
            }

            try
            {
                var directory = new DirectoryInfo(path);

                if (!directory.Exists)
                {
                    return "Directory " + path + " does not exist.";
                }

                // Only the top directory is searched, not subdirectories.
                List<FileInfo> fileInfos = directory.GetFiles(pattern).ToList();

                // sort by modification date descending order
                fileInfos.Sort((x, y) => DateTime.Compare(y.LastWriteTime, x.LastWriteTime));

                //return if number of file is less than the no of file to preserve or zero
                if (fileInfos.Count <= numberOfFilesToPreserve)
                {
                    return string.Empty;
                }

                // After the newest-first sort, indexes below numberOfFilesToPreserve are kept. For
                // example, 7 files with 3 preserved deletes indexes 3–6, the four oldest.
                for (int count = numberOfFilesToPreserve; count <= fileInfos.Count - 1; count++)
                {
                    fileInfos[count].Delete();
                }
            }
            catch (Exception exception)
            {
                // An exception stops the loop: files already deleted stay deleted, and the
                // remaining ones are kept.
                return exception.Message;
            }

            return string.Empty;
        }
    }
}
