using System;
using UnityEngine;

namespace BelviMex.CoreClasses {

  /// <summary>
  /// LgDeviceData is a persistent local key-value store for your game. It is saved on
  /// the device's persistent memory (unless running on WebPlayer, in which case
  /// it is saved in PlayerPrefs).
  ///
  /// Values are added/edited in LgDeviceData through the ReadValue and WriteValue methods.
  /// (like a Dictionary)
  ///
  /// WARNING - WEB PLAYER: Please keep written data to under 1MB if you want to
  /// guarantee platform compatibility. The max data size that can be written to
  /// PlayerPrefs can vary from platform to platform (up to a max of 1MB).
  /// </summary>
  public class LgDeviceData : LgBaseClass {
    /// <summary>
    /// Serves as the PlayerPrefs key on web builds. With ".txt" appended, it is also the file name
    /// in persistent storage.
    /// </summary>
    private const string _DEVICEDATA_NAME = "LgDeviceData";

    private static LgJsonDictionary _DictionaryValues = null;
    // all key-value pair can be saved into a LgJsonDictionary.

    private static bool _bWasChanged = false;
    // _bWasChanged keeps track of if a value changed since the last save to the local store.

    #region local file/playerpref access

    private static LocalDataAccessor _DataAccessor = null;

    #endregion

    private abstract class LocalDataAccessor {
      public abstract long GetDataSize();
      public abstract void PurgeLocalData();
      public abstract bool HasLocalData();
      public abstract void Save(string data);
      public abstract string Load();
      public abstract string GetDataAccessorName();
    }

    /// <summary>
    /// Everything is stored as one PlayerPrefs string. GetDataSize here reports that string's
    /// character count, not bytes.
    /// </summary>
    private class WebDataAccessor : LocalDataAccessor {
      public override long GetDataSize() {
        return PlayerPrefs.GetString(_DEVICEDATA_NAME, global::System.String.Empty).Length;
      }

      public override void PurgeLocalData() {
        PlayerPrefs.DeleteKey(_DEVICEDATA_NAME);
      }

      public override bool HasLocalData() {
        return PlayerPrefs.HasKey(_DEVICEDATA_NAME);
      }

      public override void Save(string data) {
        if (data != null && data.Length > 1000000) {
          // That's too much data! Data will not be saved on the Web platforms!
          // LgDeviceData has unpredictable results on Web if your save's data is more than 1MB.
          // Please change to a different backing store if you need more that 1MB of persistent data.
          DebugAssert(false, "Data is too long to save on Web : " + data.Length);
        }
        // This is reached even after the size assertion above, if that assertion doesn't halt
        // execution.
        PlayerPrefs.SetString(_DEVICEDATA_NAME, data);
      }

      public override string Load() {
        return PlayerPrefs.GetString(_DEVICEDATA_NAME, global::System.String.Empty);
      }

      public override string GetDataAccessorName() {
        return "Web Data Accessor - uses PlayerPrefs";
      }
    }

    private class DefaultDataAccessor : LocalDataAccessor {
      public override long GetDataSize() {
        return LgFile.GetFileSize(GetDataFileWithPath());
      }

      public override void PurgeLocalData() {
        LgFile.DeleteFile(GetDataFileWithPath());
      }

      public override bool HasLocalData() {
        return LgFile.DoesFileExist(GetDataFileWithPath());
      }

      /// <summary>
      /// The file is recreated on every save, so it holds only the latest snapshot. WriteLine
      /// appends a newline, which the static constructor trims off before decoding.
      /// </summary>
      public override void Save(string data) {
        LgTxtFileWriter fileWriter = new LgTxtFileWriter();
        bool bOpenedFile = fileWriter.Open(GetDataFileWithPath(), false);

        DebugAssert(bOpenedFile, "Failed to open file for writing: " + GetDataFileWithPath());
        fileWriter.WriteLine(data);
        fileWriter.Close();

        if (LgBaseClass.IsDebug()) {
          bool bDataFileExists = LgFile.DoesFileExist(GetDataFileWithPath());
          DebugAssert(bDataFileExists, "File was not saved properly at path : " + GetDataFileWithPath());
        }
      }

      public override string Load() {
        string data = string.Empty;
        LgTxtFileReader fileReader = new LgTxtFileReader();
        bool bOpenedFile = fileReader.Open(GetDataFileWithPath());
        if (bOpenedFile) {
          data = fileReader.ReadContents();
        } else {
          LogWarning("File was not opened at path : " + GetDataFileWithPath());
        }

        return data;
      }

      public override string GetDataAccessorName() {
        return "File Data Accessor - uses PersistentDataPath";
      }
    }

    /// <summary>
    /// Runs on first use of the class. It picks the backing store by platform and loads the stored
    /// dictionary once. A file that can't be opened loads as an empty string.
    /// </summary>
    static LgDeviceData() {
      // init data accessor
      if (IsWeb() || IsWebGL()) {
        _DataAccessor = new WebDataAccessor();
      } else {
        _DataAccessor = new DefaultDataAccessor();
      }

      string loadedContents = _DataAccessor.Load();

      // trim any extra whitespace - shouldn't matter if its compressed or encoded.
      loadedContents = loadedContents.Trim();

      string decodedContents;
      // Both steps run on every load because Save may have written plain, Base64-encoded or
      // compressed JSON, and it records no marker saying which.
      LgCompressor.DecompressString(loadedContents, out decodedContents);
      LgCompressor.DecodeBase64(decodedContents, out decodedContents);
      // With bLogErrorsAndProceed, unreadable contents are logged rather than thrown. The read,
      // write and query members use _DictionaryValues without a null check.
      _DictionaryValues = LgJsonNode.CreateFromJsonString<LgJsonDictionary>(decodedContents, LgJsonNode.Permissions.CREATABLE, bLogErrorsAndProceed: true);
      // _DictionaryValues should be non-null after this line if the file is valid
    }

    #region read and write

    // Asserts if the given key doesn't exist
    public static string ReadValue(string key) {
      string value;

      Assert(TryReadValue(key, out value), "No key found: " + key);
      return value;
    }

    /// <summary>
    /// A missing key returns false and leaves value null. A present key is read through GetValue
    /// with string.Empty as its default.
    /// </summary>
    public static bool TryReadValue(string key, out string value) {
      bool successfulRead = false;
      value = null;

      if (_DictionaryValues.Contains(key)) {
        value = _DictionaryValues.GetValue<string>(key, string.Empty);
        successfulRead = true;
      }

      return successfulRead;
    }

    /// <summary>
    /// Changes stay in memory only until Save is called.
    /// </summary>
    public static void WriteValue(string key, string value) {
      _DictionaryValues.SetValue(key, value);
      _bWasChanged = true;
    }

    public static void DeleteValue(string key) {
      _DictionaryValues.Remove(key);
      _bWasChanged = true;
    }

    // if you want the fastest save speed, disable compression and encoding by passing in false to both parameters
    public static bool Save(bool bEncode = true, bool bCompress = true, bool bForceSave = false) {
      bool bSaved = false;

      // only save if a value was written
      if (_bWasChanged || bForceSave) {
        // Cleared before serializing, so any WriteValue after this point marks the store dirty
        // again for the next Save.
        _bWasChanged = false;

        // use encoding and compression to save space
        string serializedJson = _DictionaryValues.Serialize();

        // only use the compressed string if the result is shorter
        // than uncompressed.
        if (!bCompress) {
          if (bEncode) {
            LgCompressor.EncodeBase64(serializedJson, out serializedJson);
          }
        } else {
          // On this path the result is either compressed or plain JSON, and bEncode has no effect.
          int noCompressLength = serializedJson.Length;
          string compressedJson;
          LgCompressor.CompressString(serializedJson, out compressedJson);
          int compressLength = compressedJson.Length;

          // Example: 500 characters of JSON that compress to 180 store the compressed form. A tie
          // or a longer result keeps the plain JSON.
          if (noCompressLength > compressLength) {
            serializedJson = compressedJson;
          }
        }

        _DataAccessor.Save(serializedJson);
        bSaved = true;
      }

      return bSaved;
    }

    #endregion read and write

    #region file query stuff

    // check if file is saved or not
    public static bool IsSaveNeeded() {
      return _bWasChanged;
    }

    // query if file exists
    public static bool HasLocalData() {
      return _DataAccessor.HasLocalData();
    }

    // delete local file
    public static void PurgeLocalData() {
      // Only the in-memory dictionary is cleared here; _bWasChanged keeps its value. The next
      // unforced Save writes the now-empty dictionary only if a change was still pending.
      if (HasLocalData()) {
        _DataAccessor.PurgeLocalData();
      }
      _DictionaryValues.Clear();
    }

    // How much space is used by LgDeviceData?
    // WARNING, this is a blocking call! only use for debugging
    public static long GetDataSize() {
      long s = _DataAccessor.GetDataSize();

      return s;
    }

    #endregion file query stuff

    #region query stuff

    // How many keys are in the DeviceData
    public static int GetElementCount() {
      return _DictionaryValues.Count;
    }

    // Get the key,value pair for a given index
    // WARNING: This makes an unnecessary copy of the dictionary's array of keys (GC). Use with care!
    public static void GetElementByIndex(int index, out string key, out string value) {
      string[] keys = _DictionaryValues.GetKeys();
      // Only a debug assertion guards the index, and an out-of-range value still throws from the
      // array access.
      DebugAssert(index >= 0 && index < keys.Length, "Out of range index for LgDeviceData: " + index);
      key = keys[index];
      value = _DictionaryValues.GetValue<string>(key, string.Empty);
    }

    // Get the type of DataAccessor you are using
    public static string GetDataAccessorName() {
      return _DataAccessor.GetDataAccessorName();
    }

    #endregion

    // Get the file path to where LgDeviceData's file exists in persistent storage
    private static string GetDataFileWithPath() {
      // Example: "LgDeviceData" becomes persistentDataPath joined with "LgDeviceData.txt".
      return LgFile.CreatePersistentDataPath(_DEVICEDATA_NAME + ".txt");
    }
  }
}
