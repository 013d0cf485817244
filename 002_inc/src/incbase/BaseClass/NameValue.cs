namespace incbase.BaseClass {
    /// <summary>
    /// A named value for the XML writers, with optional attributes (Attributes) and one extra
    /// attribute pair (NV).
    /// </summary>
    public class NameValue {
        public string Name;
        public object Value;
        public NameValue[] Attributes;
        public NameValue NV;

        public NameValue(string name, object value) {
            Name = name;
            Value = value;
        }
    }
}
