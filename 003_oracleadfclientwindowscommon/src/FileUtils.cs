/*
 * Converts '/' paths to the platform separator, joins paths that may be null into an absolute
 * path, and finds the first file with a given extension. The upward search checks the starting
 * directory and then each parent up to the drive root. The extension must include its leading dot,
 * as in ".xml", because matching is against Path.GetExtension.
 */
using System;
using System.IO;

namespace oracle.adf.client.windows.common
{
    /// <summary>
    /// A utility class that helps by normalizing paths to "java format"
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Given a java path (with '/' separators) replace them with the platform specific
        /// directory separator and return the result.
        /// </summary>
        public static string NormalizeJavaPath(string path)
        {
            if(path == null)
                throw new ArgumentNullException("path is null");

            // For example, on Windows "a/b/c" becomes "a\b\c".
            return path.Replace( '/' , Path.DirectorySeparatorChar );
        }

        /// <summary>
        /// Returns the combining of two possibly null path parts as a full path.
        /// </summary>
        public static string CombinePaths( String path1, String path2 )
        {
            if (path1 == null && path2 == null)
            {
                // Only the both-null case returns null. Any other input yields an absolute path.
                return null;
            }

            String combined;

            if ( path1 == null )
            {
                combined = path2;
            }
            else if ( path2 == null )
            {
                combined = path1;
            }
            else
            {
                // If path2 is rooted, Path.Combine returns path2 alone.
                combined = Path.Combine(path1, path2);
            }

            // Resolves a relative result against the current working directory and collapses
            // segments. For example, C:\a with ..\b gives C:\b.
            return Path.GetFullPath(combined);
        }

        /// <summary>
        /// Creates the filename path (could be null if directory does not contain such a file)
        /// </summary>
        public static string GetFileByExtension(string directory, string extension)
        {
            if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(extension))
            {
                throw new ArgumentException("arguments are null or empty");
            }
            if (!Directory.Exists(directory))
            {
                throw new ArgumentException("directory specified does not exist: " + directory);
            }

            // The search pattern alone is not enough, because a three-letter extension pattern
            // such as *.xls also matches longer extensions like .xlsx. The loop below re-checks
            // the exact extension.
            string[] files = Directory.GetFiles(directory, "*" + extension);
            foreach (var file in files)
            {
                var targetExt = Path.GetExtension(file);
                // Case-insensitive exact match. An extension given without its dot, such as "xml",
                // never matches, because GetExtension returns ".xml".
                if (targetExt != null && targetExt.Equals(extension, StringComparison.OrdinalIgnoreCase))
                {
                    // Returns the first match in the order Directory.GetFiles reports, which may
                    // differ between runs when a folder holds several matches.
                    return file;
                }
            }
            
            return null;
        }


        public static string FindFileFromParents(string directory, string extension)
        {
            if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(extension))
            {
                throw new ArgumentException("arguments are null or empty");
            }
            if (!Directory.Exists(directory))
            {
                throw new ArgumentException("directory specified does not exist: " + directory);
            }

            // The walk stops at this exact string. For example, C:\a\b checks C:\a\b, then C:\a,
            // then C:\.
            string pathRoot = Path.GetPathRoot(directory);
            while (true)
            {
                string file = string.IsNullOrEmpty(directory) ? null : GetFileByExtension(directory, extension);
                if (file != null)
                {
                    return file;
                }

                // Compared as an exact, case-sensitive string against the root from GetPathRoot.
                if (directory.Equals(pathRoot))
                {
                    break;
                }

                // Each step drops the last path segment. GetFileByExtension re-checks that the
                // parent exists before searching it.
                directory = Path.GetDirectoryName(directory);
            }

            return null;
        }
    }
}
