using System;
using System.IO;
using System.Text;

namespace BelviMex.CoreClasses {

  /// <summary>
  /// LgTxtFileWrite is a utility class to write to a local text file from
  /// the current's platforms persistent data storage.
  ///
  /// LgTxtFileWrite only supports simple writing methods, it is
  /// not intended to be used as a platform indepedendent class to write
  /// text to any file (that will require platform dependent code).
  /// </summary>
  public class LgTxtFileWriter : LgFile {
    private FileStream fs;
    private StreamWriter sw;

    public LgTxtFileWriter() {
    }

    public bool Open(string filename) {
      return Open(filename, false);
    }

    // Opens a file for writing, true on success, false on failure
    // false will overwrite previous version
    public bool Open(string filename, bool bAppend) {
      // Create truncates an existing file. Append adds to its end and creates the file if it is
      // absent.
      FileMode fm = FileMode.Create;
      if (bAppend) {
        fm = FileMode.Append;
      }

      bool success = true;
      // *** need to use a direct file stream to control character encoding ***
      fs = new FileStream(filename, fm, FileAccess.Write);
      // The FileStream above throws on a path it can't open, so success stays true on every path
      // that returns. Encoding.UTF8 writes a byte-order mark at the start of the file, which
      // StreamReader skips when reading.
      sw = new StreamWriter(fs, Encoding.UTF8);
      if (fs == null || sw == null)
        success = false;
      return success;
    }

    public void Close() {
      if (sw != null) {
        sw.Close();
        sw = null;
      }

      if (fs != null) {
        fs.Close();
        fs = null;
      }
    }

    // Write text to current file, must call Open before hand.
    public void Write(string text) {
      // output display code looking for utf-8
      sw.Write(text);
    }

    // Write Line to current file. Must call Open before hand.
    public void WriteLine(string text) {
      // Always "\n", whatever the platform's line ending.
      sw.Write(text + "\n");
    }

    // Write newline
    public void WriteNewline() {
      sw.Write("\n");
    }

    public void WriteBytes(byte[] bytes) {
      // The text written so far goes out first; the bytes then land in the file as they are.
      sw.Flush();
      fs.Write(bytes, 0, bytes.Length);
    }
  }
}
