/*
 * Holds three strings, Ver, Url and Msg, each defaulting to an empty string so an unset field
 * reads as "" instead of null.
 */
namespace ZalleRix.Model
{
    public class VerModel
    {
        private string _ver = "";
        public string Ver
        {
            get { return _ver; }
            set { _ver = value; }
        }
        private string _url = "";
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        private string _msg = "";
        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
    }
}
