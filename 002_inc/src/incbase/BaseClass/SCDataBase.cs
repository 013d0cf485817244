using System.Collections;

namespace incbase.BaseClass {
    /// <summary>
    /// The shown fields of one row: a NameValue for each property whose flag in propertysview is
    /// set, or for every property when there are no flags.
    /// </summary>
    public class SCDataBase : IEnumerable {
        private readonly Hashtable m_data;
        private readonly string[] m_propertys;
        private readonly bool[] m_propertysview;

        public SCDataBase(Hashtable data, string[] propertys, bool[] propertysview) {
            m_data = data;
            m_propertys = propertys ?? new string[0];
            m_propertysview = propertysview;
        }

        public IEnumerator GetEnumerator() {
            for (int i = 0; i < m_propertys.Length; i++) {
                if (m_propertysview != null && (i >= m_propertysview.Length || !m_propertysview[i])) continue;
                yield return new NameValue(m_propertys[i], m_data[m_propertys[i]]);
            }
        }
    }
}
