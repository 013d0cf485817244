namespace inc {
    public class E {
        /// <summary>
        /// What a side of a SQL_MakeWhere5 condition is: a constant, or a field of table 1 or 2.
        /// </summary>
        public enum EUQT {
            常数,
            表1字段,
            表2字段
        }
    }

    /// <summary>
    /// Raised with the name of the config file that changed.
    /// </summary>
    public delegate void EventOnConfigChange(string inifilename);
}
