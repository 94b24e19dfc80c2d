/*
 * The same two-level reply shape as DataModel, except that the inner payload is an untyped list,
 * so each item's shape is left to the code that reads it. Msg starts as "" and Data as an empty
 * object or empty list, so a reply lacking those fields still gives non-null values.
 */
using System.Collections.Generic;

namespace ZalleRix.Model
{
    public class JsonModel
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
        private JsonDataModel _data = new JsonDataModel();
        public JsonDataModel Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }

    public class JsonDataModel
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
        /// <summary>
        /// Items are plain objects; nothing here fixes their type.
        /// </summary>
        private List<object> _data = new List<object>();
        public List<object> Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
