/*
 * Mirrors a two-level reply: outer Ret and Msg wrap an inner Code, Msg and a ListModel payload.
 * The initializers keep Msg as "" and both Data properties as new objects when nothing assigns
 * them, so readers can go straight to Data.Data without null checks unless a null is set
 * explicitly.
 */
namespace ZalleRix.Model
{
    public class DataModel
    {
        private int _ret;
        public int Ret
        {
            get { return _ret; }
            set { _ret = value; }
        }
        private string _msg = "";
        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
        private DataListModel _data = new DataListModel();
        public DataListModel Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }

    public class DataListModel
    {
        private int _code;
        public int Code
        {
            get { return _code; }
            set { _code = value; }
        }
        private string _msg = "";
        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
        private ListModel _data = new ListModel();
        public ListModel Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
