/*
 * Bundles seven string fields, Cmd, Mbid, Dataids, Token, Mburl, Baocunurl and Dataurl, into one
 * plain object with no checks or logic linking them.
 */
namespace ZalleRix.Model
{
    public class MqttModel
    {
        /// <summary>
        /// Every field here starts as an empty string, so a freshly created instance gives ""
        /// rather than null from each getter.
        /// </summary>
        private string _cmd = "";
        public string Cmd
        {
            get { return _cmd; }
            set { _cmd = value; }
        }
        private string _mb_id = "";
        public string Mbid
        {
            get { return _mb_id; }
            set { _mb_id = value; }
        }
        /// <summary>
        /// Dataids is kept as one string, and this class neither splits nor parses it.
        /// </summary>
        private string _data_ids = "";
        public string Dataids
        {
            get { return _data_ids; }
            set { _data_ids = value; }
        }
        private string _token = "";
        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }
        private string _mburl = "";
        public string Mburl
        {
            get { return _mburl; }
            set { _mburl = value; }
        }

        private string _baocunurl = "";
        public string Baocunurl
        {
            get { return _baocunurl; }
            set { _baocunurl = value; }
        }

        private string _dataurl = "";
        public string Dataurl
        {
            get { return _dataurl; }
            set { _dataurl = value; }
        }

    }
}
