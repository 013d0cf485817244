using System.Collections.Generic;

namespace incbase.BaseClass {
    /// <summary>
    /// The named values of one page view, written by FuncClassBase.XML_PageView with the xsl
    /// stylesheet named here.
    /// </summary>
    public class PageViewBase : List<NameValue> {
        public string xsl = "";
    }
}
