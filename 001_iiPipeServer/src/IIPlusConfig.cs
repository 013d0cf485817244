/*
 * Builds the service addresses from Config.Instance.ServiceUrl. Each read rebuilds the string, so
 * a changed ServiceUrl applies to later reads.
 */
namespace iiPipeServer
{
    class IIPlusConfig
    {
        public static string host
        {
            get { return Config.Instance.ServiceUrl; }
        }
        public static string iface
        {
            get { return host + "/secret/ForIIPlus.aspx"; }
        }
        public static string maillist
        {
            get { return host + "/secret/IIPlus/MailList.aspx"; }
        }
        public static string mailone
        {
            get { return host + "/secret/IIPlus/MailOne.aspx"; }
        }
    }
}
