/*
 * Reads rows from one table by passing the inherited orderby, Fields and ObjWheres settings to
 * SQL_GetSomeLine; Base returns this same object typed as AFSQLHelper.
 */
using System.Collections;
using System.Collections.Generic;
using incbase;

namespace inc.HelpClass {
    public class AFSQLGetSome : AFSQLHelper {

        public AFSQLHelper Base {
            get { return this; }
        }

        public AFSQLGetSome(OperatorClass Operator, string table) {
            this.Operator = Operator;
            this.table = table;
        }

        public override List<Hashtable> Func_Exec() {
            return FuncClassBase.SQL_GetSomeLine(Operator, table, orderby, Fields, ObjWheres);
        }

    }
}
