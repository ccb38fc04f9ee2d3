/*
 * Builds a JSON dictionary holding scalars, an enum, string arrays and nested dictionaries,
 * serializes it, and parses the text back read-only to check that keys, values and a second
 * serialization all match. A second test reads typed values out of a parsed params dictionary,
 * with string-to-number and string-to-bool conversion and defaults for missing or null keys. It
 * also checks that a child node asked for under a missing key stays outside its parent until its
 * first write.
 */
using BelviMex.CoreClasses;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so this class never runs in
    /// parallel with other classes marked "Engine".
    /// </summary>
    [Collection("Engine")]
    public class JsonModelTests
    {
        /// <summary>
        /// Dark is the second member, so its numeric value 1 is what the serialized text holds for
        /// "shade".
        /// </summary>
        private enum Shade { Light, Dark }

        [Fact]
        public void DictionaryWithNestedArraysSerializesAndParsesBack()
        {
            LgJsonDictionary save = LgJsonNode.Create<LgJsonDictionary>(LgJsonNode.Permissions.CREATABLE);
            save.SetValue("name", "Hunter \"One\"");
            save.SetValue("level", 12);
            save.SetValue("accuracy", 0.75f);
            save.SetValue("shade", Shade.Dark);
            // GetNode makes the "tags" array when the key is missing, so Add can be called on it
            // straight away.
            save.GetNode<LgJsonArray<string>>("tags").Add("first");
            // The second argument is an index, so "zero" goes in front of "first" and the array
            // reads ["zero","first"].
            save.GetNode<LgJsonArray<string>>("tags").Add("zero", 0);
            // AddNew appends an empty dictionary to "guns" and returns it, so the writes below
            // land inside the array's first element.
            LgJsonDictionary gun = save.GetNode<LgJsonArray<LgJsonDictionary>>("guns").AddNew();
            gun.SetValue("id", "rifle");
            gun.GetNode<LgJsonArray<int>>("parts").Add(3);

            string text = save.Serialize();
            // Keys keep their insertion order, the inner quotes come out as \", 0.75f is written
            // as 0.75 and the enum as its number.
            Assert.Equal("{\"name\":\"Hunter \\\"One\\\"\",\"level\":12,\"accuracy\":0.75,\"shade\":1,"
                + "\"tags\":[\"zero\",\"first\"],\"guns\":[{\"id\":\"rifle\",\"parts\":[3]}]}", text);

            LgJsonDictionary loaded = LgJsonNode.CreateFromJsonString<LgJsonDictionary>(text, LgJsonNode.Permissions.READONLY);
            Assert.Equal(new[] { "name", "level", "accuracy", "shade", "tags", "guns" }, loaded.GetKeys());
            Assert.Equal("Hunter \"One\"", loaded.GetValue<string>("name"));
            Assert.Equal(Shade.Dark, loaded.GetValue("shade", Shade.Light));
            Assert.Equal(new[] { "zero", "first" }, loaded.GetNode<LgJsonArray<string>>("tags").AsArray());
            LgJsonDictionary loadedGun = loaded.GetNode<LgJsonArray<LgJsonDictionary>>("guns")[0];
            Assert.Equal(3, loadedGun.GetNode<LgJsonArray<int>>("parts")[0]);
            // Serializing the parsed copy gives back the exact text, so parsing keeps both key
            // order and number formatting.
            Assert.Equal(text, loaded.Serialize());
        }

        [Fact]
        public void TypedValuesConvertAndFallBackToDefaults()
        {
            LgJsonParamsDictionary data = LgJsonNode.CreateFromJsonString<LgJsonParamsDictionary>(
                "{\"count\":\"5\",\"ratio\":2,\"on\":\"TRUE\",\"levels\":\"1, 2, 3\",\"none\":null}");

            // The stored value is the string "5", and GetValue converts it to the type of the
            // default.
            Assert.Equal(5, data.GetValue("count", 0));
            Assert.Equal(2.0f, data.GetValue("ratio", 0.0f));
            Assert.True(data.GetValue<bool>("on"));
            Assert.Equal(new[] { 1, 2, 3 }, data.GetAsIntArray("levels"));
            Assert.Equal(7, data.GetValue("missing", 7));
            // An explicit JSON null reads the same as a missing key and falls back to the default.
            Assert.Equal("dflt", data.GetValue("none", "dflt"));
            Assert.Null(data.TryGetAsStringArray("missing"));
            Assert.Equal(5, data.TryGetValue("count", -1));

            // A child asked for under a missing key reads as null and joins its parent on the
            // first write.
            LgJsonDictionary child = data.GetNode<LgJsonDictionary>("child");
            Assert.True(child.IsNull());
            // The call is made on a null reference and still returns true, so IsNullOrEmpty needs
            // no instance.
            Assert.True(((LgJsonDictionary)null).IsNullOrEmpty());
            Assert.False(data.Contains("child"));
            child.SetValue("x", 1);
            Assert.True(data.Contains("child"));
            Assert.Equal(1, data.GetNode<LgJsonDictionary>("child").GetValue("x", 0));
        }
    }
}
