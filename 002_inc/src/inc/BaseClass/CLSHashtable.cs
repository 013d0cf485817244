using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace inc.BaseClass {
    /// <summary>
    /// A table of CLSVData keyed by string, kept in the order the keys were added. Its text form
    /// (the "NS string") is JSON; Newtonsoft.Json reads and writes it, and this class converts
    /// between its tokens and CLSHashtable, CLSArrayList and plain values.
    /// </summary>
    public class CLSHashtable {
        private readonly OrderedDictionary m_data = new OrderedDictionary();
        private bool m_forceparse = false;

        /// <summary>
        /// The file the table was read from, or is meant to be kept in.
        /// </summary>
        public string FileName = "";

        public CLSHashtable() { }

        /// <summary>
        /// A missing key reads as an empty CLSVData, never null.
        /// </summary>
        public CLSVData this[string key] {
            get {
                CLSVData v = m_data[key] as CLSVData;
                return v ?? new CLSVData();
            }
            set { m_data[key] = value ?? new CLSVData(); }
        }

        public CLSHashtable Set(string key, object value) {
            this[key] = new CLSVData(value);
            return this;
        }

        public int Count {
            get { return m_data.Count; }
        }

        public bool ContainsKey(string key) {
            return m_data.Contains(key);
        }

        public bool Has(string key) {
            return m_data.Contains(key);
        }

        public void Remove(string key) {
            m_data.Remove(key);
        }

        public string[] KeyArray {
            get {
                string[] keys = new string[m_data.Count];
                m_data.Keys.CopyTo(keys, 0);
                return keys;
            }
        }

        /// <summary>
        /// Makes the next initWithNSString throw when the text is not a table, instead of leaving
        /// the table empty.
        /// </summary>
        public CLSHashtable ForceParse {
            get { m_forceparse = true; return this; }
        }

        /// <summary>
        /// Replaces the content with the table the text holds.
        /// </summary>
        public CLSHashtable initWithNSString(string text) {
            m_data.Clear();
            JObject obj;
            try {
                obj = Parse(text) as JObject;
                if (obj == null) throw new FormatException("CLSHashtable.initWithNSString: the text is not a table");
            } catch (Exception) {
                if (m_forceparse) throw;
                return this;
            }
            return Load(obj);
        }

        public string ToNSString() {
            return ToToken(this).ToString(Formatting.None);
        }

        public override string ToString() {
            return ToNSString();
        }

        /// <summary>
        /// Reads a table from a UTF-8 file; a file whose text is not a table gives an empty table.
        /// FileName keeps the path.
        /// </summary>
        public static CLSHashtable ParseByNSFile(string path) {
            CLSHashtable cht = new CLSHashtable().initWithNSString(File.ReadAllText(path, Encoding.UTF8));
            cht.FileName = path;
            return cht;
        }

        private static JToken Parse(string text) {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text ?? ""))) {
                reader.DateParseHandling = DateParseHandling.None;
                JToken token = JToken.ReadFrom(reader);
                while (reader.Read()) {
                    if (reader.TokenType != JsonToken.Comment)
                        throw new FormatException("CLSHashtable: text after the value");
                }
                return token;
            }
        }

        private CLSHashtable Load(JObject obj) {
            foreach (JProperty p in obj.Properties())
                m_data[p.Name] = new CLSVData(FromToken(p.Value));
            return this;
        }

        private static object FromToken(JToken token) {
            switch (token.Type) {
                case JTokenType.Object:
                    return new CLSHashtable().Load((JObject)token);
                case JTokenType.Array:
                    CLSArrayList list = new CLSArrayList();
                    foreach (JToken t in (JArray)token)
                        list.Add(new CLSVData(FromToken(t)));
                    return list;
                case JTokenType.Integer:
                    object o = ((JValue)token).Value;
                    if (o is long && (long)o >= int.MinValue && (long)o <= int.MaxValue) return (int)(long)o;
                    return o;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        internal static JToken ToToken(object value) {
            if (value is CLSVData) value = ((CLSVData)value).Value;
            if (value is CLSHashtable) {
                JObject obj = new JObject();
                foreach (DictionaryEntry de in ((CLSHashtable)value).m_data)
                    obj[(string)de.Key] = ToToken(de.Value);
                return obj;
            }
            if (value is CLSArrayList) {
                JArray arr = new JArray();
                foreach (CLSVData v in (CLSArrayList)value)
                    arr.Add(ToToken(v));
                return arr;
            }
            if (value == null) return JValue.CreateNull();
            if (value is IConvertible) return new JValue(value);
            return JToken.FromObject(value);
        }
    }
}
