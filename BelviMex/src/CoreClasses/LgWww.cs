/*
 * Wraps HTTP requests for Unity, reads spreadsheet data stored as JSON, and serves localized
 * strings with placeholder and plural handling. A request is built with CreateRequest and optional
 * AddField and SetCallbacks calls, then run as a coroutine through ServiceRequest; LgWwwUnity
 * turns the finished UnityEngine.WWW into HandleSuccess or HandleError, which store the results
 * and fire the matching callback. LgSerializedXls unpacks a workbook whose "Contents" array holds
 * one base64 JSON payload per sheet and turns sheets into keyed rows or key/value params.
 * LgStringsData.Init loads the "Strings" sheet into shared static state, and Init must run before
 * KeyExists or Lookup, which read that table.
 */
#define BELVIMEX_DEBUG_ASSERT

using System;
using System.Collections;
using System.Collections.Generic;


//-----------------------------------
// BelviMex

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// Subclasses do the network work in ServiceRequest and report only through HandleSuccess or
    /// HandleError, which set _bServiced before running a callback.
    /// </summary>
    public abstract class LgWww : LgBaseClass
    {
        /// <summary>
        /// Filled by the constructor with the default WWWForm headers; LgWwwUnity reads its
        /// "Content-Type" entry to choose between a JSON body and a form body.
        /// </summary>
        public Dictionary<string, string> Headers;
        /// <summary>
        /// Stays null until a result handler runs, and a cancelled request also stores null here.
        /// </summary>
        public Dictionary<string, string> ResponseHeaders;

        protected WwwVerb _Verb;
        protected string _Url;
        /// <summary>
        /// Stays 0 until HandleSuccess, HandleError or PopulateWwwResults writes it.
        /// </summary>
        private int _StatusCode;
        protected bool _bCreated;
        protected bool _bServiced;
        private string _ErrorString;
        private string _TextResultString;
        private UnityEngine.Texture _Texture;
        /// <summary>
        /// Created on the first accepted field; while it is null LgWwwUnity sends no body at all.
        /// </summary>
        protected Dictionary<string, System.Object> _PostData;
        private Action<LgWww> _SuccessCallback;
        private Action<LgWww> _FailureCallback;

        public abstract IEnumerator ServiceRequest();
        public abstract void Cancel();

        public LgWww()
        {
            Headers = GetDefaultHeaders();
        }

        public int StatusCode
        {
            get {
                return _StatusCode;
            }
        }

        public WwwVerb Verb
        {
            get {
                return _Verb;
            }
        }

        public string Url
        {
            get {
                return _Url;
            }
        }

        public string ErrorString
        {
            get {
                return _ErrorString;
            }
        }

        public Dictionary<string, System.Object> PostData
        {
            get {
                return _PostData;
            }
        }

        public string TextResultString
        {
            get {
                return _TextResultString;
            }
        }

        public UnityEngine.Texture TextureResult
        {
            get {
                return _Texture;
            }
        }

        public bool bWasServiced
        {
            get {
                return _bServiced;
            }
        }

        /// <summary>
        /// Both arguments default to null, so a call with no arguments clears callbacks set
        /// earlier; each callback gets this request after its results are stored.
        /// </summary>
        public void SetCallbacks(Action<LgWww> successCallback = null, Action<LgWww> failureCallback = null)
        {
            _SuccessCallback = successCallback;
            _FailureCallback = failureCallback;
        }

        public void AddField(string fieldName, System.Object value)
        {
            _AddField(fieldName, value);
        }

        /// <summary>
        /// A byte array is kept as an array, so LgWwwUnity sends it as binary form data rather than
        /// text.
        /// </summary>
        public void AddField(string fieldName, byte[] data)
        {
            _AddField(fieldName, data);
        }

        /// <summary>
        /// The flags are reset first so a rejected call leaves the request marked as neither
        /// created nor serviced.
        /// </summary>
        public virtual bool CreateRequest(string url, WwwVerb verb)
        {
            _bCreated = false;
            _bServiced = false;

            LgBaseClass.DebugAssert(!String.IsNullOrEmpty(url), "Null or empty url supplied");
            // An empty url or WwwVerb.None returns false and leaves the earlier _Verb and _Url
            // untouched.
            if ( !String.IsNullOrEmpty(url) && verb != WwwVerb.None )
            {
                _Verb = verb;
                _Url = url;

                if ( !IsFileReference() && !IsHttpReference() )
                {
                    _Url = "http://" + _Url;
                }

                _bCreated = true;
            }

            return _bCreated;
        }

        /// <summary>
        /// Wraps the post fields as a read-only JSON dictionary; LgWwwUnity sends this text as the
        /// body when the content type is JSON.
        /// </summary>
        public string SerializePostData()
        {
            LgJsonNode postNode = LgJsonNode.CreateFromJson<LgJsonDictionary>(_PostData, LgJsonNode.Permissions.READONLY);
            return postNode.Serialize();
        }

        /// <summary>
        /// Takes the headers of a fresh, empty WWWForm, so every new request starts from Unity's
        /// form defaults.
        /// </summary>
        public Dictionary<string, string> GetDefaultHeaders()
        {
            UnityEngine.WWWForm form = new UnityEngine.WWWForm();
            return form.headers;
        }

        private bool IsHttpReference()
        {
            if ( _Url != null )
            {
                if ( _Url.ToLower().StartsWith("http://") || _Url.ToLower().StartsWith("https://") )
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsFileReference()
        {
            if ( _Url != null && _Url.ToLower().StartsWith("file://") )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A request counts as failed when the status is 400 or more or any error text is set;
        /// status 200 with error text "timeout" is an error, and the assert only reports a call
        /// made before servicing.
        /// </summary>
        public bool IsError()
        {
            LgBaseClass.DebugAssert(_bServiced, "Checking error before request has been serviced.");
            bool bError = true;
            if ( StatusCode < 400 && String.IsNullOrEmpty(ErrorString) )
            {
                bError = false;
            }
            return bError;
        }

        public bool IsSuccess()
        {
            return !IsError();
        }

        /// <summary>
        /// Writes the three values without marking the request serviced or running callbacks, and
        /// leaves the texture and response headers as they were.
        /// </summary>
        internal void PopulateWwwResults(int status, string error, string text)
        {
            _ErrorString = error;
            _TextResultString = text;
            _StatusCode = status;
        }

        protected void HandleError(int statusCode, string error, Dictionary<string, string> responseHeaders)
        {
            // Marking serviced before the callback lets a failure callback call IsError without
            // tripping its assert; text and texture from an earlier success stay readable.
            _bServiced = true;
            _StatusCode = statusCode;
            _ErrorString = error;
            ResponseHeaders = responseHeaders;

            if ( _FailureCallback != null )
            {
                _FailureCallback(this);
            }
        }

        /// <summary>
        /// Error text left over from a previous run is cleared, so IsError sees this run alone.
        /// </summary>
        protected void HandleSuccess(int statusCode, string text, UnityEngine.Texture2D texture, Dictionary<string, string> responseHeaders)
        {
            // Set before the callback for the same reason as in HandleError, so the callback can
            // query IsSuccess.
            _bServiced = true;
            _ErrorString = null;
            _TextResultString = text;
            _StatusCode = statusCode;
            _Texture = texture;
            ResponseHeaders = responseHeaders;

            if ( _SuccessCallback != null )
            {
                _SuccessCallback(this);
            }
        }

        /// <summary>
        /// An empty name or a null value is dropped without notice, and a repeated name overwrites
        /// the earlier value.
        /// </summary>
        protected void _AddField(string fieldName, System.Object value)
        {
            if ( !String.IsNullOrEmpty(fieldName) && value != null )
            {
                if ( _PostData == null )
                {
                    _PostData = new Dictionary<string, System.Object>();
                }

                if ( _PostData.ContainsKey(fieldName) )
                {
                    _PostData[fieldName] = value;
                }
                else
                {
                    _PostData.Add(fieldName, value);
                }
            }
        }
    }

    /// <summary>
    /// The root JSON has a "Contents" array of entries, each with a "Class" naming the sheet and a
    /// base64 "SerializedData" holding that sheet's own "Contents" array of row dictionaries; each
    /// lookup decodes its sheet again.
    /// </summary>
    public class LgSerializedXls : LgBaseClass
    {
        /// <summary>
        /// Rows keyed by one chosen column; data is internal so MergeOverridesToSheet can change it
        /// in place.
        /// </summary>
        public class DictionarySheet : LgBaseClass
        {
            internal LgJsonDictionary data;

            internal DictionarySheet(LgJsonDictionary sourceData)
            {
                LgBaseClass.DebugAssert(sourceData != null, "No source data");
                data = sourceData;
            }

            public string[] GetKeys()
            {
                return data.GetKeys();
            }

            public T GetRow<T>(string key) where T : LgJsonNode, new()
            {
                T row = data.GetNode<T>(key);
                return row;
            }
        }

        //-----------------------------------
        // Private parts:

        class XlsWrapper : LgJsonDictionary
        {
            public XlsWrapper()
            {
                
            }

            /// <summary>
            /// Read from the JSON on each access, so loops over it fetch the node once per use.
            /// </summary>
            public LgJsonArray<SerializedSheetWrapper> contents
            {
                get {
                    return GetNode<LgJsonArray<SerializedSheetWrapper>>("Contents");
                }
            }
        }

        class SerializedSheetWrapper : LgJsonDictionary
        {
            public SerializedSheetWrapper() {}
            public string SerializedData {
                get {
                    return GetValue<string>("SerializedData", String.Empty);
                }
            }

            public string Class {
                get {
                    return GetValue<string>("Class", String.Empty);
                }
            }
        }

        class SheetWrapper : LgJsonDictionary
        {
            public SheetWrapper() {}
            public LgJsonArray<LgJsonDictionary> contents
            {
                get {
                    return GetNode<LgJsonArray<LgJsonDictionary>>("Contents");
                }
            }
        }

        //-----------------------------------
        // Vars:
        XlsWrapper _XlsWrapper;

        /// <summary>
        /// Decompression and base64 decoding are each tried in turn and any exception is swallowed,
        /// so compressed, encoded, both or plain JSON input all reach the parser in whatever form
        /// the last successful step left.
        /// </summary>
        public LgSerializedXls(string data)
        {
            LgBaseClass.DebugAssert(!String.IsNullOrEmpty(data), "Null data passed to LgSerializedXls");
            try
            {
                string decompStr;
                LgCompressor.DecompressString(data, out decompStr);
                data = decompStr;
            }
            catch
            {
                // could already be decompressed, ignore exceptions
            }

            try
            {
                string decodedStr;
                LgCompressor.DecodeBase64(data, out decodedStr);
                data = decodedStr;
            }
            catch
            {
                // ignore, can be more than one encoding
            }

            _XlsWrapper = LgJsonNode.CreateFromJsonString<XlsWrapper>(data, LgJsonNode.Permissions.READONLY, true);
        }

        /// <summary>
        /// The range is checked only by a debug assert, so a bad index reaches the array indexer.
        /// </summary>
        public string GetSheetName(int index)
        {
            LgBaseClass.DebugAssert(index >= 0 && index < _XlsWrapper.contents.Count, "GetSheetName(): Index is out of range.");
            return _XlsWrapper.contents[index].Class;
        }

        public int GetSheetCount()
        {
            return _XlsWrapper.contents.Count;
        }

        /// <summary>
        /// Exact, case-sensitive match on the sheet name, stopping at the first hit.
        /// </summary>
        public bool IsSheet(string sheetName)
        {
            bool bFound = false;
            for ( int i = 0; i < _XlsWrapper.contents.Count; i++)
            {
                if ( _XlsWrapper.contents[i].Class == sheetName)
                {
                    bFound = true;
                    break;
                }
            }

            return bFound;
        }

        /// <summary>
        /// Gets the sheet according to parameters into a dictionary of dictionarys.  Each entry expected to be a dictionary, using the key column provided to perform the dictionary key lookup.
        /// </summary>
        /// <returns>The sheet.</returns>
        /// <param name="sheet">Sheet.</param>
        /// <param name="keyColumn">Key column.</param>
        public DictionarySheet GetDictionarySheet(string sheet, string keyColumn)
        {
            // Returns null when the sheet is missing or its payload empty; otherwise each row is
            // stored under its keyColumn value, so a row {Key:"ok", EnglishValue:"OK"} keyed by
            // "Key" becomes entry "ok".
            DictionarySheet outputDic = null;
                
            SheetWrapper columnWrapper = GetSheet(sheet);
            if ( columnWrapper != null )
            {
                // Made creatable because rows are added to it, unlike the read-only parsed sheets.
                LgJsonDictionary outDic = LgJsonNode.Create<LgJsonDictionary>(LgJsonNode.Permissions.CREATABLE);
                LgJsonArray<LgJsonDictionary> entries = columnWrapper.contents;
                for (int j = 0; j < entries.Count; j++)
                {
                    string key = entries[j].GetValue<string>(keyColumn, null);
                    LgBaseClass.DebugAssert(!String.IsNullOrEmpty(key), "Xls column does not contain specified key: " + keyColumn );
        
                    // A duplicate key is reported only by a debug assert before SetNode runs on
                    // it.
                    LgBaseClass.DebugAssert(!outDic.Contains(key), "Multiple entries of key: " + keyColumn + " with value " + key);
                    outDic.SetNode(key, entries[j] );
                }
            
                outputDic = new DictionarySheet(outDic);
            }
            
            return outputDic;
        }

        /// <summary>
        /// Each override replaces a whole row rather than single cells: the old row is removed
        /// first, and an override row whose only field is "Remove" deletes that key without adding
        /// anything back.
        /// </summary>
        public void MergeOverridesToSheet( DictionarySheet sheet, LgJsonDictionary overrides)
        {
            LgBaseClass.DebugAssert(sheet != null, "Null sheet provided");

            if ( overrides != null && !overrides.IsNullOrEmpty() )
            {
                string[] keys = overrides.GetKeys();
                for ( int i = 0; i < keys.Length; i++ )
                {
                    if ( sheet.data.Contains(keys[i]) )
                    {
                        // it's already here, so remove and replace it
                        sheet.data.Remove(keys[i]);
                    }

                    LgJsonDictionary newDicRow = overrides.GetNode<LgJsonDictionary>(keys[i]);
                    if ( newDicRow.Count == 1 && newDicRow.Contains("Remove"))
                    {
                        // don't re-add it
                        continue;
                    }

                    // re-add it
                    sheet.data.SetNode(keys[i], newDicRow);
                }
            }
        }

        //-----------------------------------
        // Returns a single column, keyed by the keyColumn and returning the corresponding valueColumn as the value.
        public LgJsonParamsDictionary GetSheetAsParams(string sheet, string keyColumn, string valueColumn)
        {
            // Created before the sheet lookup, so a missing sheet yields an empty params
            // dictionary instead of null.
            LgJsonParamsDictionary outDic = LgJsonNode.Create<LgJsonParamsDictionary>(LgJsonNode.Permissions.CREATABLE);

            SheetWrapper columnWrapper = GetSheet(sheet);
            LgBaseClass.DebugAssert(columnWrapper != null, "Can't locate expected xls sheet: " + sheet);
            if ( columnWrapper != null )
            {
                LgJsonArray<LgJsonDictionary> entries = columnWrapper.contents;
                for (int j = 0; j < entries.Count; j++)
                {
                    string key = entries[j].GetValue<string>(keyColumn, null);
                    LgBaseClass.DebugAssert(!String.IsNullOrEmpty(key), "Xls column does not contain specified key: " + keyColumn );

                    LgBaseClass.DebugAssert(!outDic.Contains(key), "Multiple entries of key: " + keyColumn + " with value " + key);

                    // Read as an object so numbers and booleans keep their own type in the params
                    // dictionary.
                    var val = entries[j].GetValue<System.Object>(valueColumn, null);
                    LgBaseClass.DebugAssert(val != null, "Null value for key: " + key);
                    outDic.SetObjectValue(key, val);
                }
            }
            
            return outDic;
        }

        /// <summary>
        /// Finds the first sheet whose Class matches, decodes its base64 payload and parses it
        /// read-only; an unknown name gives null after a debug assert.
        /// </summary>
        private SheetWrapper GetSheet(string name)
        {
            SheetWrapper sheet = null;
            string sheetSerializedData = null;
            
            for (int i = 0; i < _XlsWrapper.contents.Count; i++)
            {
                if (_XlsWrapper.contents[i].Class == name)
                {
                    sheetSerializedData = _XlsWrapper.contents[i].SerializedData;
                    break;
                }
            }

            LgBaseClass.DebugAssert(sheetSerializedData != null, "Unable to find a sheet with name: " + name);

            if (!String.IsNullOrEmpty(sheetSerializedData))
            {
                string outData;
                LgCompressor.DecodeBase64(sheetSerializedData, out outData);
                sheet = LgJsonNode.CreateFromJsonString<SheetWrapper>(outData, LgJsonNode.Permissions.READONLY, true);
            }
            return sheet;
        }
    }

    /// <summary>
    /// Drives UnityEngine.WWW from a coroutine and maps its outcome onto the base class result
    /// handlers.
    /// </summary>
    public class LgWwwUnity : LgWww
    {
        private UnityEngine.WWW _www;
        private bool bCancelled = false;
        
        public LgWwwUnity() {}
        
        public override IEnumerator ServiceRequest()
        {
            // The verb is not passed on: WWW posts whenever a body is supplied and uses GET
            // otherwise, so post fields decide the method.
            LgBaseClass.DebugAssert(_Verb == WwwVerb.GET || _Verb == WwwVerb.POST, "Unsupported verb: "+ _Verb.ToString());
            
            // Cleared so a reused request is not reported as cancelled from an earlier run.
            bCancelled = false;
            
            if (_PostData != null)
            {

                // Only the exact value "application/json" sends the serialized fields as a UTF-8
                // JSON body with these headers; any other content type builds a form.
                if ( Headers["Content-Type"] == "application/json")
                { 
                    var encoding = new System.Text.UTF8Encoding();
                    _www = new UnityEngine.WWW(this._Url, encoding.GetBytes(SerializePostData()), this.Headers);
                }
                else
                {
                    // assumption is that we went with the default
                    UnityEngine.WWWForm form = new UnityEngine.WWWForm();
                    // Byte arrays go in as binary parts, primitive values as text, and any other
                    // type is left out with a debug assert.
                    foreach ( KeyValuePair<string, System.Object> kvp in _PostData )
                    {
                        if ( kvp.Value is byte[] )
                        {
                            form.AddBinaryData(kvp.Key, kvp.Value as byte[]);
                        }
                        else if ( LgJsonNode.IsPrimitiveType(kvp.Value.GetType()) )
                        {
                            form.AddField(kvp.Key, LgJsonNode.ConvertToString(kvp.Value));
                        }
                        else
                        {
                            LgBaseClass.DebugAssert(false, "Not a convertable type: " + kvp.Value.GetType());
                        }
                    }

                    // Set headers
                    if ( Headers != null )
                    {
                        foreach ( KeyValuePair<string, string> entry in Headers )
                        {
                            form.headers[entry.Key] = entry.Value;
                        }
                    }
                    _www = new UnityEngine.WWW(_Url, form);
                }
                
            }
            else
            {
                // With no post fields the request goes out as a GET without the custom headers.
                _www = new UnityEngine.WWW(_Url);
            }
            
            // Run through Unity's coroutine scheduler, yielding the WWW object suspends here until
            // the download finishes.
            yield return _www;
            
            OnComplete();
        }
        
        /// <summary>
        /// Acts only while the download is still running; the flag is set before Dispose so
        /// OnComplete reports status 408 instead of reading the disposed download.
        /// </summary>
        public override void Cancel()
        {
            if (_www != null && !_www.isDone)
            {
                this.bCancelled = true;
                _www.Dispose();
            }
        }
        
        /// <summary>
        /// Reads no status header: success is given status 200 and any WWW error status 503.
        /// </summary>
        void OnComplete_WebGL()
        {
            try
            {
                if (bCancelled)
                {
                    HandleError(408, "Cancelled request by caller",null);
                }
                else
                {
                    int statusCode = 200; // assumed if nothing came back to begin with
                    
                    if (!String.IsNullOrEmpty(_www.error))
                    {
                        statusCode = 503; // seemed a good error code, right?  :(
                        HandleError(statusCode, _www.error, _www.responseHeaders);
                    }
                    else
                    {
                        HandleSuccess(statusCode, _www.text, _www.texture, _www.responseHeaders);
                    }
                }
                
            }
            catch (Exception e)
            {
                // The try also wraps HandleSuccess, so an exception from the success callback
                // lands here and the failure callback then runs with status 500.
                HandleError(500, e.Message, _www.responseHeaders);
            }
        }

        /// <summary>
        /// Status comes from the "STATUS" response header: "HTTP/1.1 404 Not Found" splits to "404"
        /// in slot 1, giving 404 and an error; a header like "200 OK" fails that parse and is
        /// retried from slot 0.
        /// </summary>
        void OnComplete()
        {
            try
            {
                if (bCancelled)
                {
                    HandleError(408, "Cancelled request by caller", null);
                }
                else
                {
                    // get the status
                    int statusCode = 503; // if we send garbage, status should be set to something at least
                    // With no usable header the status stays 503, so a reply with no error text
                    // but no STATUS header is still handled as a failure.
                    try
                    {
                        string status = _www.responseHeaders["STATUS"];
                        string[] results = status.Split(' ');
                        statusCode = Int32.Parse(results[1]);
                    }
                    catch (Exception)
                    {
                        // weirdness, skip it!
                        try
                        { 
                            string status = _www.responseHeaders["STATUS"];
                            string[] results = status.Split(' ');
                            statusCode = Int32.Parse(results[0]);
                        }
                        catch
                        {
                            // ignore final failure and just let the next statement catch it
                        }
                    }
                    
                    
                    // WWW error text wins first, then any status of 400 or more, and only then is
                    // the reply a success.
                    if (!String.IsNullOrEmpty(_www.error))
                    {
                        HandleError(statusCode, _www.error, _www.responseHeaders);
                    }
                    else if ( statusCode >= 400 )
                    {
                        HandleError(statusCode, "Request status error: " + statusCode, _www.responseHeaders);
                    }
                    else
                    {
                        HandleSuccess(statusCode, _www.text, _www.texture, _www.responseHeaders);
                    }
                }
                
            }
            catch (Exception e)
            {
                // As in the WebGL path, an exception from the success callback is caught here and
                // reported as a 500 failure.
                HandleError(500, e.Message, _www.responseHeaders);
            }
        }
    }
    
    /// <summary>
    /// Static string table shared by all callers; the language and the loaded strings persist until
    /// Init or SetLanguage changes them.
    /// </summary>
    public class LgStringsData : LgBaseClass
    {
        private class LocalizedString : LgJsonDictionary
        {
            public LocalizedString() {}
            public string Key
            {
                get {
                    return GetValue<string>("Key", String.Empty);
                }
                set {
                    SetValue("Key", value);
                }
            }
            
            public string EnglishValue
            {
                get {
                    return GetValue<string>("EnglishValue", String.Empty);
                }
                set {
                    SetValue("EnglishValue", value);
                }
            }
            
            public string SpanishValue
            {
                get {
                    return GetValue<string>("SpanishValue", String.Empty);
                }
                set {
                    SetValue("SpanishValue", value);
                }
            }
        }
        
        // inits back to default starting value
        private static LgTypes.LocalLanguages CurrentLanguage = LgTypes.LocalLanguages.English;

        /// <summary>
        /// Stays null until Init finds a "Strings" sheet, so KeyExists and Lookup throw before
        /// that.
        /// </summary>
        private static Dictionary<string, LocalizedString> _LocalizedStrings;

        /// <summary>
        /// Keys are matched against Unity's SystemLanguage names exactly, so a name not listed maps
        /// to English.
        /// </summary>
        private static Dictionary<string, LgTypes.LocalLanguages> languageDic = new Dictionary<string, LgTypes.LocalLanguages>{ 
            { "English", LgTypes.LocalLanguages.English}, 
            { "French", LgTypes.LocalLanguages.French}, 
            { "Italian", LgTypes.LocalLanguages.Italian}, 
            { "German", LgTypes.LocalLanguages.German},
            { "Spanish", LgTypes.LocalLanguages.Spanish}  };
        
        private static Dictionary<string, LgTypes.LocalLanguages> fbLangDic = new Dictionary<string, LgTypes.LocalLanguages>{ 
            { "en", LgTypes.LocalLanguages.English}, 
            { "fr", LgTypes.LocalLanguages.French}, 
            { "it", LgTypes.LocalLanguages.Italian}, 
            { "de", LgTypes.LocalLanguages.German},
            { "es", LgTypes.LocalLanguages.Spanish}  };
        
        /// <summary>
        /// Only English and Spanish are kept because a row holds only those two columns; German,
        /// for example, is stored as English.
        /// </summary>
        public static void SetLanguage(LgTypes.LocalLanguages lang)
        {
            if ( lang == LgTypes.LocalLanguages.English || lang == LgTypes.LocalLanguages.Spanish )
            {
                CurrentLanguage = lang;
            }
            else
            {
                // fall back case
                CurrentLanguage = LgTypes.LocalLanguages.English;
            }
            
            LgBaseClass.Log("LANGUAGE set to " + CurrentLanguage.ToString());
        }

        /// <summary>
        /// The language is set from the device before strings load; without a "Strings" sheet
        /// nothing is loaded and any earlier table stays in place.
        /// </summary>
        public static void Init(LgSerializedXls xlsdata, LgJsonDictionary overrides = null)
        {
            LgTypes.LocalLanguages sysLang = LgTypes.LocalLanguages.English;
            
            // Detect and set system language
            sysLang = GetLanguage(UnityEngine.Application.systemLanguage.ToString());
            SetLanguage(sysLang);
            
            if ( xlsdata.IsSheet("Strings"))
            {
                LgSerializedXls.DictionarySheet stringsSheet = xlsdata.GetDictionarySheet("Strings", "Key");

                if ( stringsSheet == null)
                {
                    LgBaseClass.LogError("No strings sheet in params xls.");
                }
                else
                {
                    xlsdata.MergeOverridesToSheet( stringsSheet, overrides);
                    _LocalizedStrings = new Dictionary<string, LocalizedString>();

                    string[] keys = stringsSheet.GetKeys();
                    for ( int i = 0; i < keys.Length; i++ )
                    {
                        LocalizedString ls = stringsSheet.GetRow<LocalizedString>(keys[i]);
                        // Stored under the row's own "Key" field rather than the sheet key, and
                        // Add throws if two rows share a Key value.
                        _LocalizedStrings.Add(ls.Key, ls);
                    }
                    
                    LgBaseClass.Log("Loaded " + _LocalizedStrings.Count + " strings from xls.");
                }
            }
        }

        /// <summary>
        /// The key is trimmed, so " title " finds "title"; a null key throws.
        /// </summary>
        public static bool KeyExists(string key)
        {
            return _LocalizedStrings.ContainsKey(key.Trim());
        }

        /// <summary>
        /// Passes no replacements, but plural markers are still resolved.
        /// </summary>
        public static string Lookup(string key)
        {
            return Lookup(key, new object[] {} );
        }

        /// <summary>
        /// Lookup, placeholder insertion and plural fixing run in that order: "You have [0]
        /// coin(s)" with 3 gives "You have 3 coins", and with 1 gives "You have 1 coin".
        /// </summary>
        public static string Lookup(string key, params object[] replacementStrings)
        {
            string outStr = String.Empty;
            
            // set up vars
            if ( replacementStrings == null )
            {
                replacementStrings = new object[] {};
            }

            outStr = FixPluralization(InsertStrings(_LookupString(key),replacementStrings));
  
            return outStr;
        }

        /// <summary>
        /// A key not in the table leaves locStr null, so reading its value throws after the debug
        /// assert; otherwise the cell for the current language is returned.
        /// </summary>
        private static string _LookupString( string key )
        {
            key = key.Trim();
            LocalizedString locStr = null;
            
            bool bl = _LocalizedStrings.TryGetValue(key, out locStr);
            LgBaseClass.DebugAssert(bl, "Missing string with key: " + key);

            // default to english if something is otherwise missing
            string outStr = "missing";
            switch ( CurrentLanguage )
            {
                case LgTypes.LocalLanguages.English:
                    outStr = locStr.EnglishValue;
                    break;
                case LgTypes.LocalLanguages.Spanish:
                    outStr = locStr.SpanishValue;
                    break;
                default:
                    LgBaseClass.DebugAssert(false, "handle language: " + CurrentLanguage);
                    break;
            }

            // still bad:
            if ( String.IsNullOrEmpty(outStr))
            {
                outStr = locStr.EnglishValue;
            }
            
            LgBaseClass.DebugAssert(!String.IsNullOrEmpty(outStr), "Empty return for key: " + key);
            
            return outStr;
        }

        /// <summary>
        /// Each [i] is replaced everywhere it occurs with argument i, so "[0] of [1]" with 2 and 5
        /// gives "2 of 5"; placeholders beyond the argument count stay as written.
        /// </summary>
        private static string InsertStrings( string startingString, object[] replacementStrings )
        {
            for (int i = 0; i < replacementStrings.Length; i++ )
            {
                if (startingString.Contains("["+i+"]"))
                {
                    startingString = startingString.Replace("["+i+"]",replacementStrings[i].ToString());
                }
            }

            return startingString;
        }
              
        private static string FixPluralization( string startingString )
        {
            startingString = ReplaceParenPluralization(startingString, "s");
            startingString = ReplaceParenPluralization(startingString, "es");
            
            return startingString;
        }

        /// <summary>
        /// The text is split on spaces and one marked word is fixed per pass; the loop ends when no
        /// marker is left. A number of 1 just before the word drops the marker, any other number or
        /// no number keeps the suffix: "1 box(es)" becomes "1 box", "box(es)" becomes "boxes".
        /// </summary>
        private static string ReplaceParenPluralization( string startingString, string subString )
        {
            while ( startingString.Contains("("+subString+")") )
            {
                string[] segments = startingString.Split(' ');
                for (int i = 0; i < segments.Length; i++)
                {
                    
                    if (segments[i].Contains("("+subString+")"))
                    {
                        int numParsed = 0;
                        if (i > 0 && Int32.TryParse(segments[i-1], out numParsed))
                        {
                            if ( numParsed != 1  )
                            {
                                // need to pluralize, but remove the parens
                                string newString = segments[i].Replace("("+subString+")",subString);
                                // Replacing across the whole string changes every identical word
                                // at once, not only this one.
                                startingString = startingString.Replace(segments[i],newString);
                                break;
                            }
                            else
                            {
                                // need to remove parens
                                string newString = segments[i].Replace("("+subString+")",string.Empty);
                                startingString = startingString.Replace(segments[i],newString);
                                break;
                            }
                        }
                        else
                        {
                            // need to remove parens
                            string newString = segments[i].Replace("("+subString+")",subString);
                            startingString = startingString.Replace(segments[i],newString);
                            break;
                        }
                    }
                }
            }
            
            return startingString;
        }

        /// <summary>
        /// Relies on ToString giving '.' as the decimal mark and '-' as the sign; 1234567.5 splits
        /// into "1234567" and ".5", then becomes "1,234,567.5".
        /// </summary>
        public static string AddCommas(double num)
        {
            string displayValue = num.ToString();
            string neg = string.Empty;
            string dec = string.Empty;
            
            if (displayValue.Contains("-")){
                neg = "-";
                displayValue = displayValue.Replace("-","");
            }
            
            if (displayValue.Contains(".")){
                string[] vlSplit = displayValue.Split('.');
                displayValue = vlSplit[0];
                // A fraction whose digits parse to zero is dropped, so "5.0" would lose ".0".
                if (System.Convert.ToInt64(vlSplit[1].ToString())>0)
                {
                    dec = "."+vlSplit[1];
                }
                
            }
            
            // Throws OverflowException when the whole part is outside the Int32 range, for example
            // 3000000000.
            int val = System.Convert.ToInt32(displayValue);
            int vLen = displayValue.Length;
            int tmp = vLen%3;
            
            // A length divisible by 3 puts three digits in the first group, so "123456" gives
            // "123" then ",456" and not a leading comma.
            if (tmp==0) tmp = 3;
            
            int nbrCommas = (int)((vLen-tmp)/3);
            
            string valOut = displayValue.Substring(0,tmp);
            int j;
            for(j=0;j<nbrCommas;j++){
                valOut = valOut + "," + displayValue.Substring(tmp+3*j,3);
            }
            
            return neg + valOut + dec;
        }
        
        /// <summary>
        /// A text that does not parse as an integer, such as "1.5", gives 0; "1,234" gives 1234.
        /// </summary>
        public static int RemoveCommas(string numPlusCommas)
        {
            int amt = 0;
            Int32.TryParse(numPlusCommas.Replace(",",""),out amt);
            return amt;
        }    
        
        /// <summary>
        /// Logs the raw OS value as a warning on each call and returns English when no entry
        /// matches exactly.
        /// </summary>
        private static LgTypes.LocalLanguages GetLanguage(string preLocale)
        {
            LgTypes.LocalLanguages locale = LgTypes.LocalLanguages.English;
            
            foreach(string loc in languageDic.Keys)
            {
                if (loc == preLocale)
                {
                    locale = languageDic[loc];
                    break;
                }
            }

            LgBaseClass.LogWarning("LOCALE input from OS: " + preLocale);
  
            return locale;
        }

    }
}
