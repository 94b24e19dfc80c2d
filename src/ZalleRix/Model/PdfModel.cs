/*
 * Has the same shape as MbModel without Mbmc: the Moban string, plus Zd holding string-valued
 * dictionaries and Data holding object-valued dictionaries.
 */
using System.Collections.Generic;

namespace ZalleRix.Model
{
    public class PdfModel
    {
        private string _moban = "";
        public string Moban
        {
            get { return _moban; }
            set { _moban = value; }
        }
        private List<Dictionary<string, string>> _zd = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> Zd
        {
            get { return _zd; }
            set { _zd = value; }
        }

        /// <summary>
        /// Assigning Data swaps in the given list reference, so the previous list is dropped rather
        /// than copied or merged.
        /// </summary>
        private List<Dictionary<string, object>> _data = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
