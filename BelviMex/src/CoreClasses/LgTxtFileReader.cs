using System;
using System.IO;
using UnityEngine;

namespace BelviMex.CoreClasses {

  /// <summary>
  /// LgTxtFileReader is a utility class to read a local text file from
  /// the current's platforms persistent data storage.
  ///
  /// LgTxtFileReader only supports simple reading methods, it is
  /// not intended to be used as a platform indepedendent class to read
  /// text from any file (that will require platform dependent code).
  /// </summary>
  public class LgTxtFileReader : LgFile {
    private FileStream fs;
    private StreamReader sr;
    private bool silent;

    public LgTxtFileReader() {
    }

    // Opens a file for reading and returns true if the file exists,
    // false if it doesn't
    public bool Open(string filename, bool _silent = true) {
      // A missing or unreadable file returns false. With the default _silent of true, no assertion
      // fires.
      bool read = false;
      silent = _silent;

      try {
        sr = new StreamReader(filename);
        read = true;
      } catch (Exception) {
        // siliently return - don't disrupt the flow
        if (!silent)
          DebugAssert(false, "Problem opening file : " + filename);
      }

      return read;
    }

    // Reads the contents of a file, defaults to closing the file.
    public string ReadContents(bool close = true) {
      // On failure the result is an empty string. With close false the reader stays open, and
      // Close must be called later.
      string buffer = String.Empty;

      DebugAssert(sr != null, "File is not open!");
      try {
        buffer = sr.ReadToEnd();
        if (close)
          Close();
      } catch (Exception) {
        // siliently return - don't disrupt the flow
        if (!silent)
          DebugAssert(false, "Problem reading file");
      }

      return buffer;
    }

    public void Close() {
      if (sr != null) {
        sr.Close();
        sr = null;
      }

      if (fs != null) {
        fs.Close();
        fs = null;
      }
    }

    // *** convenience method for loading from Unity's Resources folder
    public static bool TryReadResourcesFile(string relativefilepath, out string contents) {
      bool bFoundFile = false;
      contents = null;

      // strip off "txt" extension
      if (relativefilepath.EndsWith(".txt")) {
        // Resources.Load takes a path without extension, relative to a Resources folder. Only
        // ".txt" is stripped; other extensions pass through unchanged.
        relativefilepath = relativefilepath.Remove(relativefilepath.Length - 4);
      }

      TextAsset txtAsset = Resources.Load(relativefilepath, typeof(TextAsset)) as TextAsset;
      if (txtAsset != null) {
        contents = txtAsset.text;
        bFoundFile = true;
      }

      return bFoundFile;
    }

    public static string ReadResourcesFile(string relativefilepath) {
      string strContents = null;
      bool success = TryReadResourcesFile(relativefilepath, out strContents);

      // If the assertion doesn't stop execution, a missing file returns null.
      Assert(success, "Text file does not exist at given path: " + relativefilepath);
      if (IsUnity5()) {
        DebugAssert(!relativefilepath.ToLower().Contains("streamingassets"), "This wont work on unity 5 - convert to using AssetManager.LoadStreamingAssetsFile");
      }
      return strContents;
    }
  }
}
