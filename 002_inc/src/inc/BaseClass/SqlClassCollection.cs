using System.Collections;
using System.Collections.Generic;

namespace inc.BaseClass {
    /// <summary>
    /// The rows of one query, each a SqlClassLite over its Hashtable.
    /// </summary>
    public class SqlClassCollection : List<SqlClassLite> {
        public SqlClassCollection initWithData(OperatorClass Operator, List<Hashtable> data) {
            foreach (Hashtable ht in data)
                Add(new SqlClassLite(Operator, ht));
            return this;
        }
    }
}
