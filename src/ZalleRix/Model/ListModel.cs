/*
 * Holds two separate lists of rows, List and Zds, where each row is a dictionary mapping string
 * keys to object values.
 */
using System.Collections.Generic;

namespace ZalleRix.Model
{
    public class ListModel
    {
        private List<Dictionary<string, object>> _list = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> List
        {
            get { return _list; }
            set { _list = value; }
        }

        /// <summary>
        /// Zds reads and writes this field; it starts empty, so a new instance returns an empty
        /// list rather than null.
        /// </summary>
        private List<Dictionary<string, object>> _zd = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> Zds
        {
            get { return _zd; }
            set { _zd = value;}
        }
    }
}
