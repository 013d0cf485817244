/*
 * Treats null, an empty CLSHashtable and an empty CLSArrayList all alike as having no value.
 */
namespace inc.BaseClass
{
	/// <summary>
	/// 处理类
	/// </summary>
	public class CLSHelper
	{
		public static bool ValueIsNull(object value)
		{
			if(value == null)
				return true;
			else if(value is CLSHashtable && ((CLSHashtable)value).Count == 0 )
				return true;
			else if(value is CLSArrayList && ((CLSArrayList)value).Count == 0 )
				return true;
			return false;
		}
	}
}
