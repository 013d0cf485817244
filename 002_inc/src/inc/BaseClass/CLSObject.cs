/*
 * Wraps a string so that null never comes out of it. Both the constructor and the conversion to
 * string turn null into an empty string.
 */
namespace inc.BaseClass {
    /// <summary>
    /// A request or argument value, as text.
    /// </summary>
    public class CLSObject {
        private readonly string m_value;

        public CLSObject(string value) {
            m_value = value ?? "";
        }

        public override string ToString() {
            return m_value;
        }

        public static implicit operator CLSObject(string value) { return new CLSObject(value); }
        public static implicit operator string(CLSObject value) { return value == null ? "" : value.m_value; }
    }
}
