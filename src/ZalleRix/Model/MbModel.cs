/*
 * Groups two strings, Mbmc and Moban, with two lists of dictionaries: Zd, whose values are
 * strings, and Data, whose values are objects.
 */
using System.Collections.Generic;

namespace ZalleRix.Model
{
    public class MbModel
    {
        private string _mbmc = "";
        public string Mbmc
        {
            get { return _mbmc; }
            set { _mbmc = value; }
        }
        private string _moban = "";
        public string Moban
        {
            get { return _moban; }
            set { _moban = value; }
        }
        /// <summary>
        /// Both lists start empty, and each getter returns the stored instance itself, so adding to
        /// the returned list changes this model directly.
        /// </summary>
        private List<Dictionary<string, string>> _zd = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> Zd
        {
            get { return _zd; }
            set { _zd = value; }
        }

        private List<Dictionary<string, object>> _data = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
