using System.Reflection;

public class Lib {
    /// <summary>
    /// The value of obj's public property or field of that name; null when it has none.
    /// </summary>
    public static object EvaluateValue(object obj, string name) {
        if (obj == null || string.IsNullOrEmpty(name)) return null;
        name = name.Trim();
        PropertyInfo pi = obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        if (pi != null && pi.GetIndexParameters().Length == 0) return pi.GetValue(obj, null);
        FieldInfo fi = obj.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
        return fi == null ? null : fi.GetValue(obj);
    }
}
