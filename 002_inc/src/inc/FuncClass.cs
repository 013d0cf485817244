/*
 * Builds the WHERE text and bound parameters for a query that joins two tables, along with small
 * helpers for XML output and role-flag strings. Callers use Make_ObjForSQLPara to append five-item
 * condition groups (left type, left name, operator, right type, right value) to a list.
 * SQL_MakeWhere5 then reads these groups back in steps of five. SQL_GetSomeLineUnion2 clears the
 * shared command's parameters, lets SQL_MakeWhere5 add new ones while it writes the text, and then
 * sets the command text and hands the command to SQL_GetResults.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using incbase;

namespace inc
{
	/// <summary>
	/// Web业务无关公用类库
	/// </summary>
	public class FuncClass:FuncClassBase
	{
		/// <summary>
		/// Writes an element named NodeName; when SqlClass is null the element is left empty.
		/// </summary>
		public static void XML_SqlClassWeb(string NodeName,BaseClass.SqlClassBaseWeb SqlClass,ref XmlTextWriter WXF)
		{

			WXF.WriteStartElement(NodeName);
		
			if(SqlClass != null)
				SqlClass.XML_ForNode(ref WXF,true,false);

			WXF.WriteEndElement();

		}
		#region 构建sql使用的参数数组
		/// <summary>
		/// Shorthand for a condition whose right side is a constant.
		/// </summary>
		public static void Make_ObjForSQLPara(ref System.Collections.ArrayList AL_Objs,E.EUQT ftype1,string fleft,object fright)
		{
			Make_ObjForSQLPara(ref AL_Objs,ftype1,fleft,E.EUQT.常数,fright);
		}
		public static void Make_ObjForSQLPara(ref System.Collections.ArrayList AL_Objs,E.EUQT ftype1,string fleft,E.EUQT ftype2,object fright)
		{
			// 区分特殊的情况
			string op = "=" ;
			// For constants, a negative int or an empty string adds no group at all, so that
			// condition is dropped; null switches the operator to IS, which SQL_MakeWhere5 writes
			// as "column is null".
			if( ftype2 == E.EUQT.常数  )
			{
				if( fright is int  )
				{
					if((int)fright < 0)
						return;
				}
				else if( fright is string  )
				{
					if((string)fright == "")
						return;
				}
				else if( fright == null )
					op = "IS" ;
			}
			Make_ObjForSQLPara(ref AL_Objs,ftype1,fleft,op,ftype2,fright);
		}
		
		public static void Make_ObjForSQLPara(ref System.Collections.ArrayList AL_Objs,E.EUQT ftype1,string fleft,string oop,E.EUQT ftype2,object fright)
		{
			// The order of these five adds is the layout SQL_MakeWhere5 reads back at offsets i to
			// i+4.
			AL_Objs.Add(ftype1);
			AL_Objs.Add(fleft);
			AL_Objs.Add(oop);
			AL_Objs.Add(ftype2);
			AL_Objs.Add(fright);
		}
		#endregion

		#region SQL_GetSomeLineUnion2专用
		public static List<Hashtable> SQL_GetSomeLineUnion2(OperatorClass Operator,string table1,string table2,string pfiled1,string pfiled2,string orderby,string selectfields,object[] objs)
		{
			// objs must be null, empty or a multiple of five long; for example, 7 items throws and
			// 10 items gives two conditions.
			if(objs != null && ((objs.Length !=0 && objs.Length < 5) || (objs.Length >= 5 && objs.Length % 5 != 0)))
				throw new LibException("参数错误," + objs.Length.ToString(),"incbase.FuncClass.SQL_GetSomeLine");
			
			Operator.DbCmd.Parameters.Clear();

			string where = SQL_MakeWhere5(Operator,table1,table2,pfiled1,pfiled2,objs);

			if( selectfields == "" )
				selectfields = "*";

			if( where != "" )
				where = " WHERE " + where;

			string sql = string.Format("SELECT {0} FROM {1},{2} {3} {4};",selectfields,table1,table2,where,orderby);

			Operator.DbCmd.CommandText = sql;

			return SQL_GetResults(Operator);
		}

		public static string SQL_MakeWhere5(OperatorClass Operator,string table1,string table2,string pfiled1,string pfiled2,object[] objs)
		{
			// The join condition always starts the text, so where is never empty and every later
			// group is prefixed with AND.
			string where = string.Format("{0}.{1}={2}.{3}",table1,pfiled1,table2,pfiled2);
			System.Data.SqlClient.SqlCommand dbCmd = Operator.DbCmd;
		
			if(objs != null && objs.Length != 0)
			{
				
				for(int i=0;i<objs.Length;i+=5)
				{
					// 判断该对象是否属于非法的类型，如果是，则跳过
					if(! (objs[i]   is E.EUQT  
						&& objs[i+3] is E.EUQT)  )
					{
						continue;
					}
					E.EUQT ftype1   = (E.EUQT)objs[i]  ;
					string fleft    = (string)objs[i+1];
					string fop      = (string)objs[i+2];
					E.EUQT ftype2   = (E.EUQT)objs[i+3];
					object fright   = objs[i+4];
					// GUID-based names keep every parameter name unique within the command, even
					// across groups.
					string rtext1 = "@VAR_" + Guid.NewGuid().ToString().Replace("-","");

					if( where != "" )
						where += " AND";

					string left  = SQL_Helper_Union2_1(table1,table2,fleft,ftype1);
					// right is empty when the right side is a constant and is only used when the
					// two sides are compared as columns; a group with a column on neither side
					// throws.
					string right = SQL_Helper_Union2_1(table1,table2,fright,ftype2);

					if( ftype2 == E.EUQT.常数 &&
						(ftype1 == E.EUQT.表1字段 || ftype1 == E.EUQT.表2字段))
					{
						// 右为常数 左不允许为常数
						// 构建IN
						if( fop.Trim().ToUpper().EndsWith("IN"))
						{
							// A string list is inserted into the SQL text as given, not bound.
							if( fright is string)
							{
								where += string.Concat(" ",left,fop,"(",fright.ToString(),")");
							}
							if( fright is Array)
							{
								Array ffs = (Array)fright;
								string wheregen = "";
								foreach(object oitem in ffs)
								{
									string pname = "@VAR_" + Guid.NewGuid().ToString().Replace("-","");
									wheregen += string.Concat(wheregen=="" ? "":",",pname);
									dbCmd.Parameters.AddWithValue(pname,oitem.ToString());
								}
								// An empty array yields the always-false 1=2, so no rows match.
								if(wheregen == "")
									where += " 1=2 ";
								else
									where += string.Concat(" ",left,fop,"(",wheregen,")");
							}
						}
						else if( fop.Trim().ToUpper().EndsWith("LIKE"))
						{
							if( fright is string)
							{
								where += string.Concat(" ",left,fop," ",rtext1);
								dbCmd.Parameters.AddWithValue(rtext1,fright.ToString());
							}
						}
						else if( fop.Trim().ToUpper() == "CONTAINS")
						{
							if( fright is string	)
							{
								where += string.Concat(" CONTAINS(",left,",",rtext1,") ");
								dbCmd.Parameters.AddWithValue(rtext1,fright.ToString());
							}
						}
						else if( fop.Trim().ToUpper().EndsWith("IS"))
						{
							where += string.Format(" {0} is null",left);
						}
						else if( fop.Trim().ToUpper().StartsWith("RAW"))
						{
							// The first three characters are removed, so "RAW>=" becomes ">=", and
							// fright is written into the text unbound.
							string fop_f = fop.Trim().Remove(0,3);
								
							where += string.Format(" {0} {1} {2}",left,fop_f,fright);
						}
						else
						{
							where += string.Concat(" ",left,fop,rtext1);
							// The parameter's SQL type is chosen from the runtime value by
							// GetSqlDbType.
							dbCmd.Parameters.Add(rtext1,FuncClass.GetSqlDbType(fright)).
								Value = fright;
						}
					
					}
					else
					{
						// 左右均为参数标记 
						// 不允许出现告左为常数的情况
						if( ftype1 == E.EUQT.表1字段  || ftype1 == E.EUQT.表2字段 ||
							ftype2 ==  E.EUQT.表1字段 || ftype2 ==  E.EUQT.表2字段)
						{
							where += string.Concat(" ",left,fop,right);
						}
						else
							throw new Exception("左值不允许为常数或其他错误");
					}

				}
			}

			return where;
		}

		static string SQL_Helper_Union2_1(
			string table1,
			string table2,
			object filed,E.EUQT ftype)
		{
			// Qualifies the field with the table chosen by its type; any other type gives an empty
			// string.
			if( ftype == E.EUQT.表1字段 )
				return string.Format("{0}.{1}",table1,filed);
			else if( ftype == E.EUQT.表2字段 )
				return string.Format("{0}.{1}",table2,filed);
			else
				return "";
		}
		#endregion

		#region 权限方法
		/// <summary>
		/// True if any position marked '1' in enumv is also '1' in role; for example, role "0110"
		/// with enumv "0100" matches at index 1. Different lengths always fail.
		/// </summary>
		public static bool Check_Role(string role,string enumv)
		{
			if(role.Length != enumv.Length)
				return false;
			else
			{
				for(int i=0;i<role.Length;i++)
				{
					if(enumv[i] == '1')
					{
						if(enumv[i] == role[i])
							return true;
					}
				}
				return false;
				
			}

		}
		/// <summary>
		/// Checks the single flag at index enumv; an index past the end of role returns false.
		/// </summary>
		public static bool Check_Role(string role,int enumv)
		{
            if (role.Length <= enumv)
                return false;
            else
                return role[enumv] == '1';
		}
		#endregion
	}
}
