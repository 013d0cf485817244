/*
 * Updates rows of one table through SQL_UpdateLines and returns the operator's RetMsg.Code on
 * success. With fewer than three entries in ObjWheres or ObjUpdates it returns -1 without running
 * anything.
 */
using System;
using System.Linq;
using incbase;

namespace inc.HelpClass {
    public class AFSQLUpdate : AFSQLHelper {

        public AFSQLHelper Base {
            get { return this; }
        }

        public AFSQLUpdate(OperatorClass Operator, string table) {
            this.Operator = Operator;
            this.table = table;
        }

        public override int Func_ExecNonQuery() {
            if (ObjWheres.Count < 3)
                return -1;
            if (ObjUpdates.Count < 3)
                return -1;
            return FuncClassBase.SQL_UpdateLines(Operator, table, ObjWheres, ObjUpdates) ? Operator.RetMsg.Code : -1;
        }

    }
}
