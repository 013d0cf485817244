/*
 * Holds the shared default encoding and DatabaseBase, which describes a SQL Server database
 * reached either by Windows integrated security or by user name and password. ParseByCHTNode
 * builds one from a configuration node with the keys ip, db, user, pass and ntlm.
 */
using System.Data.SqlClient;
using System.Text;

namespace incbase {
    public class ConfigBase {
        /// <summary>
        /// Static and writable, so a change affects every reader in the process.
        /// </summary>
        public static Encoding DefaultEncoding = Encoding.UTF8;

        public class DatabaseBase {
            protected string Server = "";
            protected string User = "";
            protected string Pass = "";
            protected string DBName = "";
            protected bool NTLM = false;

            private string connectionstring = "";

            public DatabaseBase() {
            }

            /// <summary>
            /// Only this constructor sets NTLM, selecting integrated security; User and Pass stay
            /// empty.
            /// </summary>
            public DatabaseBase(string Server, string DBName)
                : this() {
                this.Server = Server;
                this.DBName = DBName;
                this.NTLM = true;
            }

            /// <summary>
            /// Leaves NTLM false, so the connection string carries User ID and Password.
            /// </summary>
            public DatabaseBase(string Server, string User, string Pass, string DBName)
                : this() {
                this.Server = Server;
                this.User = User;
                this.Pass = Pass;
                this.DBName = DBName;
            }

            /// <summary>
            /// 供构造数据库连接对象使用
            /// </summary>
            public string ConnectionString {
                get {
                    // Built on the first read and cached. Later changes to the protected fields
                    // have no effect on the string. The builder quotes each value, so a ";", "="
                    // or quote in one stays part of it.
                    if (connectionstring == null || connectionstring == "") {
                        // Integrated security omits the user and password; the other form also
                        // sets PersistSecurityInfo and a 4096-byte packet size.
                        if (NTLM)
                            connectionstring = new SqlConnectionStringBuilder { DataSource = this.Server, InitialCatalog = this.DBName, IntegratedSecurity = true }.ConnectionString;
                        else
                            connectionstring = new SqlConnectionStringBuilder { UserID = this.User, Password = this.Pass, DataSource = this.Server, PersistSecurityInfo = true, InitialCatalog = this.DBName, PacketSize = 4096 }.ConnectionString;
                    }
                    return connectionstring;
                }
            }

            public static DatabaseBase ParseByCHTNode(object obj_cht_dbdefault) {
                // Any argument that is not a CLSHashtable, null included, gives null.
                if (!(obj_cht_dbdefault is inc.BaseClass.CLSHashtable))
                    return null;

                inc.BaseClass.CLSHashtable cht_dbdefault = (inc.BaseClass.CLSHashtable)obj_cht_dbdefault;
                string ip = cht_dbdefault["ip"].ValueString;
                string db = cht_dbdefault["db"].ValueString;
                string user = cht_dbdefault["user"].ValueString;
                string pass = cht_dbdefault["pass"].ValueString;
                bool ntlm = cht_dbdefault["ntlm"].ValueBool;

                // When ntlm is true, the user and pass values are read but ignored.
                return ntlm ? new DatabaseBase(ip, db) : new ConfigBase.DatabaseBase(ip, user, pass, db);
            }


        }

    }
}
