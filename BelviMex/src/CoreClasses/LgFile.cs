using System;
using System.IO;
using UnityEngine;

namespace BelviMex.CoreClasses {

  /// <summary>
  /// LgFile contains a series of of file and path utility methods to help you
  /// read and write to a local file.
  ///
  /// Local files are not available on the WebPlayer or WebGL.
  /// Here's a list of methods that assert when called on those platforms.
  ///
  ///
  /// *** WebPlayer / WebGL specific ***
  /// GetFileSize()
  /// </summary>
  public class LgFile : LgBaseClass {
    /// <summary>
    /// Used only by the web branch of CreateStreamingAssetsPath. Null or empty falls back to the
    /// StreamingAssets folder under the data path.
    /// </summary>
    static private string SAPathOverride;

    // Strip the path to get just the filename
    public static string TrimFileName(string fileWithPath) {
      return Path.GetFileName(fileWithPath);
    }

    // Test if a file exists
    public static bool DoesFileExist(string fileWithPath) {
      // FileInfo throws on a null, empty or malformed path instead of returning false.
      FileInfo file = new FileInfo(fileWithPath);
      return (file != null && file.Exists);
    }

    // Find out how big the file is in bytes
    public static long GetFileSize(string fileWithPath) {
      // A missing file reports 0, the same as an empty file.
      long s = 0;
      DebugAssert(!IsWeb(), "GetFileSize(): This method is not available in the web player!");
      DebugAssert(!IsWebGL(), "GetFileSize(): This method is not available in the webgl player!");

      FileInfo file = new FileInfo(fileWithPath);
      if (file != null && file.Exists)
        s = file.Length;
      return s;
    }

    // Delete local file from the persistent datapath on your Unity device build
    // Returns false if the file could not be deleted.
    public static bool DeleteFile(string fileWithPath) {
      bool succeeded = false;
      try {
        // File.Delete doesn't throw for a missing file, so that case also returns true.
        File.Delete(fileWithPath);
        succeeded = true;
      } catch {
      } // ignore exceptions

      return succeeded;
    }

    public static void SetStreamingAssetsPathOverride(string path) {
      SAPathOverride = path;
    }

    // Creates a url that can be used by a UnityEngine.WWW class to load a local file
    // actualPath is  path relative to project assets folder
    public static string CreateStreamingAssetsPath(string fileWithRelativePath) {
      if ((IsWeb() || IsWebGL()) && !IsEditor()) {
        //works on windows standalone, but it does not work for android.

        if (fileWithRelativePath.StartsWith("\\")) {
          fileWithRelativePath = "\\" + fileWithRelativePath.Substring(1);
        } else if (!fileWithRelativePath.StartsWith("/")) {
          fileWithRelativePath = "/" + fileWithRelativePath;
        }

        if (String.IsNullOrEmpty(SAPathOverride)) {
          fileWithRelativePath = Application.dataPath + "/StreamingAssets" + fileWithRelativePath;
        } else {
          fileWithRelativePath = SAPathOverride + fileWithRelativePath;
        }
      } else if (IsAndroid() && !IsEditor()) {
        //Unity gives the path for loading files in android directly.

        fileWithRelativePath = Application.streamingAssetsPath +
          (fileWithRelativePath.StartsWith(Path.DirectorySeparatorChar.ToString()) ? String.Empty : Path.DirectorySeparatorChar.ToString()) +
          fileWithRelativePath;
      } else if (IsIos() && !IsEditor()) {
        //ios needs the file: prefix in front of the streaming assets path.
        fileWithRelativePath = "file:" +
          Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + Application.streamingAssetsPath +
          (fileWithRelativePath.StartsWith(Path.DirectorySeparatorChar.ToString()) ? string.Empty : Path.DirectorySeparatorChar.ToString()) + fileWithRelativePath;
      } else {
        fileWithRelativePath = "file://" + Application.streamingAssetsPath + "/" + fileWithRelativePath;
      }

      return fileWithRelativePath;
    }

    // Creates a local file path relative to the persistent data path
    public static string CreatePersistentDataPath(string fileWithRelativePath) {
      // A separator is added only when the argument doesn't already start with one; the web branch
      // accepts either slash. Example: "save.txt" gives persistentDataPath + separator +
      // "save.txt".
      if ((IsWeb() || IsWebGL()) && !IsEditor()) {
        fileWithRelativePath = Application.persistentDataPath +
        (fileWithRelativePath.StartsWith("/") || fileWithRelativePath.StartsWith("\\") ? string.Empty : Path.DirectorySeparatorChar.ToString()) +
        fileWithRelativePath;
      } else if (IsAndroid() && !IsEditor()) {
        fileWithRelativePath = Application.persistentDataPath +
          (fileWithRelativePath.StartsWith(Path.DirectorySeparatorChar.ToString()) ? String.Empty : Path.DirectorySeparatorChar.ToString()) +
          fileWithRelativePath;
      } else if (IsIos() && !IsEditor()) {
        fileWithRelativePath =
          Application.persistentDataPath +
          (fileWithRelativePath.StartsWith(Path.DirectorySeparatorChar.ToString()) ? string.Empty : Path.DirectorySeparatorChar.ToString()) +
          fileWithRelativePath;
      } else {
        fileWithRelativePath = Application.persistentDataPath +
          (fileWithRelativePath.StartsWith(Path.DirectorySeparatorChar.ToString()) ? string.Empty : Path.DirectorySeparatorChar.ToString()) +
          fileWithRelativePath;
      }
      return fileWithRelativePath;
    }
  }
}
