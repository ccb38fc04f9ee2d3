using System.IO;

namespace BelviMex.CoreClasses {
  // This class is only used for development purpose when the content is getting updated
  // this class contains the method to write a binary file containing the updated content.
  public class LgBinaryFileWriter : LgFile {

    // holds the final local path for the file.
    private string filePath;

    //logic to write to the particular platform specific path.
    public LgBinaryFileWriter(string filePath) {
      // The old file is deleted here so WriteBytesFinal's FileMode.CreateNew can succeed. That
      // mode throws if the file exists, so each instance writes only once. filePath needs a
      // directory part.
      if (System.IO.File.Exists(filePath)) {
        System.IO.File.Delete(filePath);
      }
      if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filePath))) {
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
      }

      Log("setting filepath : " + filePath);
      this.filePath = filePath;
    }

    // will be responsible to write to the particular path based on the platform.
    public void WriteBytesFinal(byte[] bytes) {
      using (FileStream fs = new FileStream(filePath, FileMode.CreateNew)) {
        using (BinaryWriter w = new BinaryWriter(fs)) {
          w.Write(bytes, 0, bytes.Length); //writes only the received bytes to file.
        }
      }
    }
  }
}
