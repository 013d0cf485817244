/*
 * Wraps a SqlClassBase entity so that its columns can be read as strings and written back through
 * indexers. A write sends only the changed name/value pairs to SQL_ExecUpdate. When an object[]
 * value was written and ReFill is on, the entity is then reloaded. ModeOnlyWrite and ModeNoPrimary
 * set those flags and return the same object, so they chain with AddSQLHelper.
 */
using System;
using System.Text;

namespace incbase.BaseClass
{
	/// <summary>
	/// 应用类的通用父类
	/// </summary>
	public class LibObject
	{
		inc.HelpClass.AFSQLHelper m_afsql;
		public bool ReFill = true;
		public bool NoPrimary = false;

		public static LibObject operator +(LibObject libobj,int value)
		{
			return null;
		}

		SqlClassBase SqlClass ;
		
		public LibObject(SqlClassBase SqlClass)  
		{
			this.SqlClass = SqlClass;
		}

		public LibObject AddSQLHelper(inc.HelpClass.AFSQLHelper afsql) 
		{
			m_afsql = afsql;
			return this;
		}

		public LibObject SetProbability(float probability) 
		{
			return this;
		}
		public LibObject ModeOnlyWrite
		{
			get
			{
				ReFill = false;
				return this;
			}
		}
		public LibObject ModeNoPrimary
		{
			get
			{
				NoPrimary = true;
				return this;
			}
		}


		//属性访问
		public object this[params System.Enum[] es]
		{
			set
			{
				StringBuilder sb = new StringBuilder();
				foreach(System.Enum e in es)
				{
					// Each enum's integer value indexes SqlClass.propertys, and the names are
					// joined with commas for the string indexer.
					sb.Append((sb.Length==0?"":",")+SqlClass.propertys[(int)Convert.ChangeType(e,typeof(int))]);
				}
				this[sb.ToString()] = value;
			}
		}

		//属性访问
		public object this[string name]
		{
			get
			{
				object obj = SqlClass[name];
				// Null and DBNull both read as an empty string; anything else reads as its
				// ToString text.
				if(obj == null || obj is System.DBNull)
					return "";
				else
				{
					return obj.ToString();
				}
			}
			set
			{

				// Writing needs an entity that has already been filled with data.
				if(!SqlClass.Fill)
					throw new Exception("SQL_SOP异常,当前实体类并无数据,请检查");
				if(name == null || name=="")
					return;

				string[] names = name.Split(",".ToCharArray());
				// Several comma-separated names need an object[] or ArrayList of the same length;
				// anything else is ignored without error.
				if(names.Length > 1)
				{
					if(!(value is object[]) && !(value is System.Collections.ArrayList))
						return;
				}

				System.Collections.ArrayList param = new System.Collections.ArrayList();
				bool refillEnabled = false;


				if(names.Length == 1)
				{
					// != on object compares references, so only the very same instance counts as
					// unchanged.
					if(SqlClass[name] != value)
					{
						if(value is object[])
							refillEnabled = true;
						param.Add(name);
						param.Add(value);
					}
				}
				else
				{
					object[] values;
					if(value is object[])
						values = (object[])value;
					else if(value is System.Collections.ArrayList)
						values = FuncClassBase.Convert_Objs((System.Collections.ArrayList)value);
					else
						return;
				
					if(values.Length != names.Length)
						return;

					for(int i=0;i<names.Length;i++)
					{
						if(SqlClass[names[i]] != values[i])
						{
							param.Add(names[i]);
							param.Add(values[i]);
							if(values[i] is object[])
								refillEnabled = true;
						}
					}
				}
			
				// param alternates name and value; m_afsql is null unless AddSQLHelper was called.
				SqlClass.SQL_ExecUpdate(NoPrimary,m_afsql,FuncClassBase.Convert_Objs(param));

				if(refillEnabled && ReFill)
				{
					SqlClass.SQL_ReFill();
				}
			
			}
		}
	

	}
}
