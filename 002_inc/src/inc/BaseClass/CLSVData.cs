using System;
using System.Globalization;

namespace inc.BaseClass {
    /// <summary>
    /// One value of a CLSHashtable or CLSArrayList: a string, bool, number, CLSHashtable,
    /// CLSArrayList, null, or any other object. The typed readers never throw: a value that does
    /// not convert reads as "", 0, false or an empty list.
    /// </summary>
    public class CLSVData {
        private object m_value;

        public CLSVData() { }

        public CLSVData(object value) {
            m_value = value is CLSVData ? ((CLSVData)value).m_value : value;
        }

        public object Value {
            get { return m_value; }
        }

        /// <summary>
        /// The held object as it is, for writers that format it themselves.
        /// </summary>
        public object ValueRaw {
            get { return m_value; }
        }

        public string ValueString {
            get {
                if (m_value == null) return "";
                if (m_value is CLSHashtable || m_value is CLSArrayList)
                    return CLSHashtable.ToToken(m_value).ToString(Newtonsoft.Json.Formatting.None);
                return Convert.ToString(m_value, CultureInfo.InvariantCulture);
            }
        }

        public int ValueInt {
            get {
                if (m_value is int) return (int)m_value;
                if (m_value is bool) return (bool)m_value ? 1 : 0;
                if (m_value is string) {
                    int i;
                    if (int.TryParse((string)m_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
                    double d;
                    return double.TryParse((string)m_value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? ToInt(d) : 0;
                }
                if (m_value is IConvertible) {
                    try { return ToInt(Convert.ToDouble(m_value, CultureInfo.InvariantCulture)); } catch { return 0; }
                }
                return 0;
            }
        }

        private static int ToInt(double d) {
            if (double.IsNaN(d) || d > int.MaxValue || d < int.MinValue) return 0;
            return (int)d;
        }

        /// <summary>
        /// true for a true bool, a non-zero number, and the strings "true" (any case) and
        /// non-zero numbers.
        /// </summary>
        public bool ValueBool {
            get {
                if (m_value is bool) return (bool)m_value;
                if (m_value is string) {
                    bool b;
                    if (bool.TryParse(((string)m_value).Trim(), out b)) return b;
                    return ValueInt != 0;
                }
                if (m_value is IConvertible) return ValueInt != 0;
                return false;
            }
        }

        /// <summary>
        /// The list, or an empty list when the value is not one.
        /// </summary>
        public CLSArrayList ValueCLSArrayList {
            get { return m_value as CLSArrayList ?? new CLSArrayList(); }
        }

        /// <summary>
        /// A key of the wrapped table; an empty value when this is not a table or lacks the key.
        /// </summary>
        public CLSVData this[string key] {
            get {
                CLSHashtable cht = m_value as CLSHashtable;
                return cht == null ? new CLSVData() : cht[key];
            }
        }

        public override string ToString() {
            return ValueString;
        }

        public static implicit operator CLSVData(bool value) { return new CLSVData(value); }
        public static implicit operator CLSVData(int value) { return new CLSVData(value); }
        public static implicit operator CLSVData(string value) { return new CLSVData(value); }
        public static implicit operator CLSVData(CLSHashtable value) { return new CLSVData(value); }

        public static explicit operator bool(CLSVData value) { return value != null && value.ValueBool; }
        public static explicit operator int(CLSVData value) { return value == null ? 0 : value.ValueInt; }
        public static explicit operator string(CLSVData value) { return value == null ? "" : value.ValueString; }
    }
}
