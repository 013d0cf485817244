/*
 * Pairs a name string with a CLSVData value, set either after the empty constructor or through the
 * two-argument one.
 */
namespace inc.BaseClass
{
    public class CLSNameValue
    {
        private string m_name;

        private CLSVData m_value;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
	
        public CLSVData Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public CLSNameValue()
        {
        }

        public CLSNameValue(string Name, CLSVData Value)
        {
            this.Name = Name;
            this.Value = Value;
        }
    }
}
