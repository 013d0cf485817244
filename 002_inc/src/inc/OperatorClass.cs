/*
 * Extends the base operator with a return message and an extra-data table, both created on first
 * read. The RetFor overloads wrap their arguments in a ReturnMessage, store it as RetMsg and
 * return its Succeed flag. The RollBackFor overloads do the same after rolling back the current
 * transaction.
 */
using incbase;
namespace inc {
    public class OperatorClass : OperatorClassBase {
        private inc.BaseClass.CLSHashtable m_cht_extdata;

        public inc.BaseClass.ReturnMessage RetMsg {
            get {
                // RetMsg is never read as null: a default ReturnMessage is created on the first
                // read.
                if (retmsg == null)
                    retmsg = new inc.BaseClass.ReturnMessage();
                return retmsg;
            }
            set {
                retmsg = value;
            }
        }
        public inc.BaseClass.CLSHashtable CHT_ExtData {
            get {
                if (m_cht_extdata == null) {
                    m_cht_extdata = new inc.BaseClass.CLSHashtable();
                }
                return m_cht_extdata;
            }
        }
        public OperatorClass() {
        }

        public OperatorClass(ConfigBase.DatabaseBase Database)
            : base(Database) {
        }

        public bool Tran_Commit(inc.HelpClass.AFSQLHelper afsql) {
            // Passes true to Tran_Commit only when the helper, converted to int, is above zero.
            return Tran_Commit((int)afsql > 0);
        }

        public bool RetFor(incbase.BaseClass.SqlClassBase sqlclass) {
            // A filled record gives code 1 with the record as data; a null or unfilled one gives
            // -1 and no data. The message kept is the current RetMsg.Message, read before RetMsg
            // is replaced.
            bool b = sqlclass != null && sqlclass.Fill;
            return RetFor(b, RetMsg.Message, b ? 1 : -1, b ? (object)sqlclass : null);
        }

        public bool RetFor(inc.BaseClass.ReturnMessage RM) {
            RetMsg = RM;
            return RM.Succeed;
        }

        public bool RetFor(bool IsSucceed) {
            return RetFor(new inc.BaseClass.ReturnMessage(IsSucceed));
        }
        public bool RetFor(bool IsSucceed, string Message) {
            return RetFor(new inc.BaseClass.ReturnMessage(IsSucceed, Message));
        }
        public bool RetFor(bool IsSucceed, string Message, int Code) {
            return RetFor(new inc.BaseClass.ReturnMessage(IsSucceed, Message, Code));
        }
        public bool RetFor(bool IsSucceed, string Message, int Code, object Data) {
            return RetFor(new inc.BaseClass.ReturnMessage(IsSucceed, Message, Code, Data));
        }

        public bool RollBackFor(inc.BaseClass.ReturnMessage RM) {
            // The rollback happens whatever RM says, even for a successful message.
            Tran_Rollback();
            RetMsg = RM;
            return RM.Succeed;
        }

        public bool RollBackFor(bool IsSucceed) {
            return RollBackFor(new inc.BaseClass.ReturnMessage(IsSucceed));
        }
        public bool RollBackFor(bool IsSucceed, string Message) {
            return RollBackFor(new inc.BaseClass.ReturnMessage(IsSucceed, Message));
        }
        public bool RollBackFor(bool IsSucceed, string Message, int Code) {
            return RollBackFor(new inc.BaseClass.ReturnMessage(IsSucceed, Message, Code));
        }
        public bool RollBackFor(bool IsSucceed, string Message, int Code, object Data) {
            return RollBackFor(new inc.BaseClass.ReturnMessage(IsSucceed, Message, Code, Data));
        }

    }
}
