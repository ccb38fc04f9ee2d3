/*
 * Tests the data layer without the full game: data sources and their consumers on a bare test
 * core, device data saved to a temporary folder and read back after a simulated restart, the
 * compressor, the serialized workbook with overrides and the strings table, and the file helpers.
 * StandInEngine supplies the app folders, the platform and the system language. Tests that point
 * the folders at a temporary directory delete it recursively in finally. TestScores, its accessor
 * and its consumer are the smallest types that let the data-source manager be exercised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.DataSourceManager;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A JSON dictionary with one int field; reading Best before it is set gives 0.
    /// </summary>
    public class TestScores : LgJsonDictionary
    {
        public int Best
        {
            get { return GetValue("Best", 0); }
            set { SetValue("Best", value); }
        }
    }

    /// <summary>
    /// The accessor type names itself as a type argument, which is how the static GetAccessor below
    /// returns the instance registered for TestScores.
    /// </summary>
    public class TestScoresAccessor : LgDataSourceCreateableAccessor<TestScoresAccessor, TestScores>
    {
        public TestScoresAccessor(LgJsonNode data) : base(data) { }
    }

    public class TestScoresConsumer : LgDataSourceConsumer
    {
        /// <summary>
        /// Every notification is recorded, so the test can count how many arrived and for which
        /// accessor.
        /// </summary>
        public List<LgDataSourceAccessor> Notices = new List<LgDataSourceAccessor>();

        public void DataSourceModified(LgDataSourceAccessor dataAccessor)
        {
            Notices.Add(dataAccessor);
        }

        public string GetName()
        {
            return "TestScoresConsumer";
        }
    }

    [Collection("Engine")]
    public class DataTests
    {
        /// <summary>
        /// A fresh temporary folder used as the persistent data, streaming assets and resources
        /// folders.
        /// </summary>
        private static string TempPaths()
        {
            // The GUID in "N" format is 32 hex digits without hyphens, which gives each call its
            // own folder name.
            string dir = Path.Combine(Path.GetTempPath(), "lgdata_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // StreamingAssets and Resources are subfolders of dir, which is why the file test
            // creates Resources/Data under dir and expects streaming paths below
            // dir/StreamingAssets.
            StandInEngine.SetPaths(dir, Path.Combine(dir, "StreamingAssets"), dir, Path.Combine(dir, "Resources"));
            return dir;
        }

        /// <summary>
        /// LgDeviceData loads its store once, when the class is first used, as at an app start;
        /// running its type initializer's code again is the next start (reflection's Invoke of
        /// a type initializer that has run does nothing).
        /// </summary>
        private static unsafe void ReloadDeviceData()
        {
            ((delegate*<void>)typeof(LgDeviceData).TypeInitializer.MethodHandle.GetFunctionPointer())();
        }

        private static string Base64(string text)
        {
            // ASCII encoding turns any non-ASCII character into '?', so this is only used here on
            // ASCII text.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(text));
        }

        [Fact]
        public void DataSourceConsumersHearOfModificationsOncePerFrame()
        {
            TestCore.Start();
            try
            {
                // Load is called before the manager is fetched from the core.
                LgIDataSourceManager.Load();
                LgIDataSourceManager manager = LgCoreLoader.GetCore().GetManager<LgIDataSourceManager>();
                TestScoresAccessor accessor = new TestScoresAccessor(LgJsonNode.Create<TestScores>(LgJsonNode.Permissions.CREATABLE));
                manager.RegisterDataSource(accessor, "Scores");
                TestScoresConsumer consumer = new TestScoresConsumer();
                manager.RegisterDataSourceConsumer(consumer, TestScoresAccessor.GetAccessor());
                Assert.Same(accessor, TestScoresAccessor.GetAccessor());
                Assert.Equal(new[] { typeof(TestScores) }, manager.GetRegisteredSources());
                Assert.Equal("Scores", manager.GetDebugNameForSource(typeof(TestScores)));

                // This frame passes before the writes, so the writes that follow all fall into one
                // frame.
                StandInEngine.Frame();
                accessor.Modify.Best = 10;
                accessor.Modify.Best = 12;
                // Two writes in one frame have produced no notice yet; consumers hear of changes
                // on the following frame.
                Assert.Empty(consumer.Notices);
                StandInEngine.Frame();
                // One notice for the two writes, e.g. Best 10 then 12 gives a single entry holding
                // the accessor.
                Assert.Equal(new LgDataSourceAccessor[] { accessor }, consumer.Notices);

                StandInEngine.Frame();
                manager.UnregisterAllForDataSourceConsumer(consumer);
                // With the consumer unregistered, this write brings no notice and the count stays
                // at one.
                accessor.Modify.Best = 13;
                StandInEngine.Frame();
                Assert.Single(consumer.Notices);
            }
            finally
            {
                TestCore.Stop();
            }
        }

        [Fact]
        public void DeviceDataIsReadBackAfterAReload()
        {
            StandInEngine.Reset();
            string dir = TempPaths();
            try
            {
                // The store is reloaded against the empty temporary folder, so it starts with no
                // data whatever earlier tests left in memory.
                ReloadDeviceData();
                Assert.False(LgDeviceData.HasLocalData());
                // 400 repeated characters make the JSON long and repetitive enough for compression
                // to pay, and " José" checks that a non-ASCII character survives the round trip.
                string longValue = new string('x', 400) + " José";
                LgDeviceData.WriteValue("Name", "Jo");
                LgDeviceData.WriteValue("Long", longValue);
                Assert.True(LgDeviceData.IsSaveNeeded());
                // The first save writes because values changed; the second returns false as
                // nothing has changed since.
                Assert.True(LgDeviceData.Save());
                Assert.False(LgDeviceData.Save());

                // Saved compressed, as it is shorter.
                string file = Path.Combine(dir, "LgDeviceData.txt");
                // The compressed form is recognised by this prefix at the start of the file.
                Assert.StartsWith(LgCompressor._CLZF2PREFIX, File.ReadAllText(file));
                ReloadDeviceData();
                Assert.Equal("Jo", LgDeviceData.ReadValue("Name"));
                Assert.Equal(longValue, LgDeviceData.ReadValue("Long"));
                Assert.Equal(2, LgDeviceData.GetElementCount());

                // Saved encoded only.
                LgDeviceData.DeleteValue("Long");
                // Here the file holds just the base64 of the JSON, which the next assert compares
                // with the one remaining value.
                Assert.True(LgDeviceData.Save(true, false));
                Assert.Equal(Base64("{\"Name\":\"Jo\"}"), File.ReadAllText(file).Trim());
                ReloadDeviceData();
                string value;
                // The deleted key is gone after the reload, so TryReadValue reports false.
                Assert.False(LgDeviceData.TryReadValue("Long", out value));
                Assert.Equal("Jo", LgDeviceData.ReadValue("Name"));

                // Purging removes the saved file, so the reload below starts with zero values.
                LgDeviceData.PurgeLocalData();
                Assert.False(LgDeviceData.HasLocalData());
                ReloadDeviceData();
                Assert.Equal(0, LgDeviceData.GetElementCount());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CompressorRoundTripsThroughClzf2AndBase64()
        {
            // Twenty identical rows make the text repetitive, so the compressed string comes out
            // shorter.
            string text = "{\"Contents\":[" + string.Join(",", System.Linq.Enumerable.Repeat("{\"Key\":\"Row\",\"Value\":1}", 20)) + "]}";
            string compressed;
            LgCompressor.CompressString(text, out compressed);
            Assert.True(LgCompressor.IsCompressedString(compressed));
            Assert.True(compressed.Length < text.Length);
            string back;
            // Whitespace around the compressed string is tolerated, and text without the prefix
            // passes through unchanged.
            LgCompressor.DecompressString(" " + compressed + "\n", out back);
            Assert.Equal(text, back);
            LgCompressor.DecompressString(text, out back);
            Assert.Equal(text, back);

            byte[] bytes = Encoding.ASCII.GetBytes(text);
            byte[] packed, unpacked;
            LgCompressor.CompressData(bytes, out packed);
            LgCompressor.DecompressData(packed, out unpacked);
            Assert.Equal(bytes, unpacked);

            string encoded, decoded;
            LgCompressor.EncodeBase64(text, out encoded);
            Assert.True(LgCompressor.DecodeBase64(encoded, out decoded));
            Assert.Equal(text, decoded);
            // Text that is not base64 makes DecodeBase64 return false and hand back its input.
            Assert.False(LgCompressor.DecodeBase64("{not base64}", out decoded));
            Assert.Equal("{not base64}", decoded);
        }

        [Fact]
        public void WorkbookSheetsOverridesAndStringLookups()
        {
            StandInEngine.Reset();
            // Bagged has [0], [1], [2] placeholders and (s)/(es) plural marks, and an empty
            // Spanish value to test the English fallback.
            string strings = "{\"Contents\":["
                + "{\"Key\":\"Greeting\",\"EnglishValue\":\"Hello\",\"SpanishValue\":\"Hola\"},"
                + "{\"Key\":\"Bagged\",\"EnglishValue\":\"You bagged [0] buck(s) and [1] fox(es) in [2]\",\"SpanishValue\":\"\"},"
                + "{\"Key\":\"Old\",\"EnglishValue\":\"Gone\"},"
                + "{\"Key\":\"Wanted\",\"EnglishValue\":\"Hunter(s) wanted\"}]}";
            string engine = "{\"Contents\":[{\"Key\":\"PostInterval\",\"Value\":2.5},{\"Key\":\"Enabled\",\"Value\":true},{\"Key\":\"Server\",\"Value\":\"http://127.0.0.1:1\"}]}";
            // The guns sheet stays plain JSON and goes in below as a JSON string literal, not
            // base64.
            string guns = "{\"Contents\":[{\"UniqueId\":\"Gun_1\",\"Price\":10},{\"UniqueId\":\"Gun_2\",\"Price\":20},{\"UniqueId\":\"Gun_3\",\"Price\":30}]}";
            // A sheet may be base64 or plain JSON; the whole workbook is base64, then compressed.
            string workbook = "{\"Contents\":["
                + "{\"Class\":\"Strings\",\"SerializedData\":\"" + Base64(strings) + "\"},"
                + "{\"Class\":\"EngineParams\",\"SerializedData\":\"" + Base64(engine) + "\"},"
                + "{\"Class\":\"Guns\",\"SerializedData\":" + System.Text.Json.JsonSerializer.Serialize(guns) + "}]}";
            string shipped;
            // The shipped form is the base64 workbook, compressed.
            LgCompressor.CompressString(Base64(workbook), out shipped);

            LgSerializedXls xls = new LgSerializedXls(shipped);
            Assert.Equal(3, xls.GetSheetCount());
            Assert.Equal("EngineParams", xls.GetSheetName(1));
            Assert.True(xls.IsSheet("Guns"));
            // Sheet names are matched case-sensitively.
            Assert.False(xls.IsSheet("guns"));

            // Each row's Key column becomes a parameter name and its Value column the value,
            // keeping the number, bool or string type.
            LgJsonParamsDictionary engineParams = xls.GetSheetAsParams("EngineParams", "Key", "Value");
            Assert.Equal(2.5f, engineParams.GetValue<float>("PostInterval", 0));
            Assert.True(engineParams.GetValue<bool>("Enabled", false));
            Assert.Equal("http://127.0.0.1:1", engineParams.GetValue<string>("Server", null));

            LgSerializedXls.DictionarySheet gunSheet = xls.GetDictionarySheet("Guns", "UniqueId");
            LgJsonDictionary gunOverrides = LgJsonNode.CreateFromJsonString<LgJsonDictionary>(
                "{\"Gun_2\":{\"UniqueId\":\"Gun_2\",\"Price\":5},\"Gun_3\":{\"Remove\":1},\"Gun_4\":{\"UniqueId\":\"Gun_4\",\"Price\":40}}", LgJsonNode.Permissions.CREATABLE);
            // Gun_2's price is replaced (20 to 5), Gun_3 is removed by its Remove row, and Gun_4
            // is added; the keys are sorted because their order is not being tested.
            xls.MergeOverridesToSheet(gunSheet, gunOverrides);
            string[] gunKeys = gunSheet.GetKeys();
            Array.Sort(gunKeys);
            Assert.Equal(new[] { "Gun_1", "Gun_2", "Gun_4" }, gunKeys);
            Assert.Equal(5, gunSheet.GetRow<LgJsonDictionary>("Gun_2").GetValue<int>("Price", 0));

            LgJsonDictionary stringOverrides = LgJsonNode.CreateFromJsonString<LgJsonDictionary>(
                "{\"Greeting\":{\"Key\":\"Greeting\",\"EnglishValue\":\"Howdy\",\"SpanishValue\":\"Buenas\"},\"Old\":{\"Remove\":1}}", LgJsonNode.Permissions.CREATABLE);
            LgStringsData.Init(xls, stringOverrides);
            // The key is trimmed before lookup, and the override gives Howdy, not Hello.
            Assert.Equal("Howdy", LgStringsData.Lookup(" Greeting "));
            Assert.False(LgStringsData.KeyExists("Old"));
            // A count of 1 drops the plural mark ("buck", "fox") and any other count keeps it
            // ("foxes"), e.g. 1, 2 gives "1 buck and 2 foxes".
            Assert.Equal("You bagged 1 buck and 2 foxes in Ohio", LgStringsData.Lookup("Bagged", 1, 2, "Ohio"));
            Assert.Equal("You bagged 3 bucks and 1 fox in Ohio", LgStringsData.Lookup("Bagged", 3, 1, "Ohio"));
            // With no arguments the (s) mark still resolves, here to the plural "Hunters".
            Assert.Equal("Hunters wanted", LgStringsData.Lookup("Wanted"));
            // The integer part is grouped by thousands and the fraction keeps all the digits the
            // double formats to.
            Assert.Equal("1,234.3333333333333", LgStringsData.AddCommas(1234 + 1.0 / 3));

            // A strings sheet without rows leaves the table as it was.
            LgStringsData.Init(new LgSerializedXls("{\"Contents\":[{\"Class\":\"Strings\",\"SerializedData\":\"\"}]}"), stringOverrides);
            Assert.Equal("Howdy", LgStringsData.Lookup("Greeting"));

            // The language follows the device's; a missing translation falls back to English.
            StandInEngine.SystemLanguage = SystemLanguage.Spanish;
            LgStringsData.Init(xls, stringOverrides);
            Assert.Equal("Buenas", LgStringsData.Lookup("Greeting"));
            Assert.Equal("You bagged 2 bucks and 2 foxes in Ohio", LgStringsData.Lookup("Bagged", 2, 2, "Ohio"));
            // The language is set back to English for the tests that follow.
            LgStringsData.SetLanguage(LgTypes.LocalLanguages.English);
        }

        [Fact]
        public void FilesAreWrittenReadAndDeletedInTheAppFolders()
        {
            StandInEngine.Reset();
            string dir = TempPaths();
            try
            {
                string path = LgFile.CreatePersistentDataPath("notes.txt");
                Assert.Equal(Path.Combine(dir, "notes.txt"), path);
                Assert.False(LgFile.DoesFileExist(path));

                LgTxtFileWriter writer = new LgTxtFileWriter();
                // Opening with false starts the file afresh; the reopen with true appends, which
                // gives "ab\n\ncd" when read.
                Assert.True(writer.Open(path, false));
                writer.Write("a");
                writer.WriteLine("b");
                writer.WriteNewline();
                writer.Close();
                Assert.True(writer.Open(path, true));
                writer.WriteBytes(new byte[] { (byte)'c', (byte)'d' });
                writer.Close();
                string rawPath = path + ".raw";
                Assert.True(writer.Open(rawPath, false));
                writer.Write("e");
                writer.WriteBytes(new byte[] { 0xE9, 0xFF });
                writer.Close();
                // Bytes are written as they are, after the text's UTF-8 mark and text.
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'e', 0xE9, 0xFF }, File.ReadAllBytes(rawPath));

                LgTxtFileReader reader = new LgTxtFileReader();
                Assert.True(reader.Open(path));
                Assert.Equal("ab\n\ncd", reader.ReadContents());
                // Opening a missing file returns false.
                Assert.False(new LgTxtFileReader().Open(path + ".missing"));
                Assert.Equal(LgFile.GetFileSize(path), new FileInfo(path).Length);
                Assert.Equal("notes.txt", LgFile.TrimFileName(path));

                string binPath = Path.Combine(dir, "bin", "content.dat");
                new LgBinaryFileWriter(binPath).WriteBytesFinal(new byte[] { 1, 2, 3 });
                // Each writer replaces the whole file, so only 4, 5 remain.
                new LgBinaryFileWriter(binPath).WriteBytesFinal(new byte[] { 4, 5 });
                Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(binPath));

                Directory.CreateDirectory(Path.Combine(dir, "Resources", "Data"));
                File.WriteAllText(Path.Combine(dir, "Resources", "Data", "spawns.txt"), "spawn list");
                string contents;
                // Resource paths are relative to the Resources folder, with forward slashes and
                // the extension.
                Assert.True(LgTxtFileReader.TryReadResourcesFile("Data/spawns.txt", out contents));
                Assert.Equal("spawn list", contents);
                Assert.Equal("file://" + Path.Combine(dir, "StreamingAssets") + "/" + "Data.txt", WithPlatform(RuntimePlatform.LinuxEditor, () => LgFile.CreateStreamingAssetsPath("Data.txt")));
                Assert.Equal(Path.Combine(dir, "StreamingAssets", "Data.txt"), LgFile.CreateStreamingAssetsPath("Data.txt"));

                Assert.True(LgFile.DeleteFile(path));
                Assert.False(LgFile.DoesFileExist(path));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static string WithPlatform(RuntimePlatform platform, Func<string> call)
        {
            RuntimePlatform before = StandInEngine.Platform;
            StandInEngine.Platform = platform;
            try
            {
                return call();
            }
            finally
            {
                // The previous platform is restored even when the call throws.
                StandInEngine.Platform = before;
            }
        }
    }
}
