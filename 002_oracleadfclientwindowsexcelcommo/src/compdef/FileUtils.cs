/*
 * Path string helpers that treat null as empty and work on text alone, except IsPathRooted, which
 * defers to Path. FolderPropUtils uses IsChildFolder and GetPathRelativeToParent to turn a chosen
 * absolute folder into one relative to a parent folder.
 */
using System;
using System.IO;

namespace oracle.adf.client.windows.excel.common.compdef
{
  /// <summary>
  /// Class having utility methods for file paths.
  /// </summary>
  internal static class FileUtils
  {
    /// <summary>
    /// The platform separator as a one-character string, used by the StartsWith and EndsWith checks
    /// that strip separators.
    /// </summary>
    private static readonly string DirectorySepStr = new string(Path.DirectorySeparatorChar, 1);
    private static readonly int DirectorySepLen = DirectorySepStr.Length;

    /// <summary>
    /// Null arguments become empty strings, so Combine(null, "a") gives "a" instead of failing
    /// inside Path.Combine.
    /// </summary>
    public static string Combine(string path1, string path2)
    {
      // Handle nulls gracefully.
      return Path.Combine(path1 != null ? path1 : String.Empty, path2 != null ? path2 : String.Empty);
    }

    /// <summary>
    /// Determines if the child folder starts with the parent folder, ignoring case.
    /// </summary>
    public static bool IsChildFolder(string parent, string child)
    {
      if (string.IsNullOrEmpty(parent) ||
          string.IsNullOrEmpty(child))
        return false;
      
      // Both sides are upper-cased so the prefix test ignores case; parent C:\Apps and child
      // c:\apps\web match.
      string upperParent = parent.ToUpper();
      string upperChild = child.ToUpper();
      if (!upperChild.StartsWith(upperParent))
        return false;
      // The prefix must end at a separator so that C:\Apps does not match C:\AppsOld.
      return upperChild.Length == upperParent.Length || upperParent.EndsWith(DirectorySepStr) || upperChild[upperParent.Length] == Path.DirectorySeparatorChar;
    }
    
    public static string GetDirectoryRelativeToParent(string parent, string child)
    {
      // Takes the directory part of the relative path, so web\pages\x gives web\pages; a null
      // result stays null.
      string relativePath = GetPathRelativeToParent(parent, child);
      return relativePath == null ? null : Path.GetDirectoryName(relativePath);
    }

    public static string GetPathRelativeToParent(string parent, string child)
    {
      if (string.IsNullOrEmpty(parent) ||
          string.IsNullOrEmpty(child) ||
          child.Length < parent.Length)
        return null;

      // Assumes the child begins with the parent and removes that many leading characters. For
      // example, parent C:\app and child C:\app\web give "\web", which becomes "web" after
      // stripping.
      return RemoveLeadingSeps(child.Substring(parent.Length));
    }

    /// <summary>
    /// Checks if the path is rooted, e.g. C:\, D:\ etc. Returns false for null.
    /// </summary>
    public static bool IsPathRooted(string path)
    {
      return path == null ? false : Path.IsPathRooted(path);
    }

    /// <summary>
    /// Removes leading separator chars from a file path.
    /// </summary>
    /// <param name="filepath">A string containing a file path. May be null.</param>
    /// <returns>The supplied file path string without leading separator characters,
    /// or an empty string if the supplied file path is null or empty.</returns>
    public static string RemoveLeadingSeps(string filepath)
    {
      if (String.IsNullOrEmpty(filepath))
        return String.Empty;

      string s = filepath;
      // Removes separators one at a time until none lead, so "\\a" becomes "a" and a string made
      // only of separators becomes empty.
      while (s.StartsWith(DirectorySepStr))
        s = s.Remove(0, DirectorySepLen);
      return s;
    }

    /// <summary>
    /// Removes trailing separator chars from a file path.
    /// </summary>
    /// <param name="filepath">A string containing a file path. May be null.</param>
    /// <returns>The supplied file path string without trailing separator characters,
    /// or an empty string if the supplied file path is null or empty.</returns>
    public static string RemoveTrailingSeps(string filepath)
    {
      if (String.IsNullOrEmpty(filepath))
        return String.Empty;

      string s = filepath;
      while (s.EndsWith(DirectorySepStr))
        s = s.Remove(s.Length - DirectorySepLen, DirectorySepLen);
      return s;
    }
  }
}
