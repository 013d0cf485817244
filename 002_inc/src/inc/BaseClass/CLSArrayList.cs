using System.Collections.Generic;

namespace inc.BaseClass {
    /// <summary>
    /// A list of CLSVData, the array of the text form.
    /// </summary>
    public class CLSArrayList : List<CLSVData> {
    }
}
