/*
 * Stores values in a non-generic Hashtable keyed by string and reads them back as CLSObject. A
 * missing key yields an empty string converted to CLSObject, and setting a key stores or replaces
 * its value.
 */
using System.Collections;

namespace inc.BaseClass
{
    public class CLSNameValueCollection
    {
        private Hashtable m_cht_data;

        public CLSNameValueCollection()
        {
            m_cht_data = new Hashtable();
        }

        public CLSObject this[string key]
        {
            get
            {
                if (m_cht_data.ContainsKey(key))
                    return (CLSObject)m_cht_data[key];
                else
                    return (CLSObject)"";
            }
            set
            {
                m_cht_data[key] = value;
            }
        }
    }
}
