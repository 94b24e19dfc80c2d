/*
 * Shows a FastReport preview built from a remote template and remote records. The constructor
 * stores the URLs, token and ids and loads the Simplified Chinese localization file from the
 * Localization folder beside the executable. Print fetches the template through HttpApi, then
 * fetches the records and builds a table of string columns. Finally it binds that table to the
 * template and shows the prepared report.
 */
using System;
using System.Data;
using FastReport;
using ZalleRix.Model;
using FastReport.Export.Pdf;
using System.Windows.Forms;
using FastReport.Design;
using FastReport.Utils;

namespace ZalleRix.Common
{
    class PrintF
    {
        private string token;
        private string mburl;
        private string dataurl;
        private string dataids;
        private Report report;
        public PrintF(string token, string mburl, string dataurl, string dataids)
        {
            this.token = token;
            this.mburl = mburl;
            this.dataurl = dataurl;
            this.dataids = dataids;
            Res.LocaleFolder = AppDomain.CurrentDomain.BaseDirectory + "Localization";
            Res.LoadLocale((AppDomain.CurrentDomain.BaseDirectory + "Localization\\Chinese (Simplified).frl").ToUpper());
        }

        /// <summary>
        /// Being async void, Print returns to its caller at the first await. The caller cannot
        /// await completion or catch its exceptions.
        /// </summary>
        public async void Print()
        {
            report = new Report();

            MbModel mbmodel = await HttpApi.CallMbDataAsync(mburl, token);

            if (mbmodel != null)
            {
                DataTable table = new DataTable();
        
                // One string column is added per template field, named by its field_name entry. A
                // duplicate name makes Columns.Add throw.
                foreach (var item in mbmodel.Zd)
                {
                    table.Columns.Add(item["field_name"], typeof(String));
                }
                var data = await HttpApi.CallDataAsync(dataurl,token, dataids);
                if (data == null)
                {
                    // A failed data call has already shown its message in HttpApi, so this simply
                    // stops without a preview.
                    return;
                }
                foreach (var item in data)
                {
                    DataRow row = table.NewRow();
                    foreach (var zd in mbmodel.Zd)
                    {
                        // Null values become empty strings. Because each record is a Dictionary, a
                        // field_name missing from a record throws KeyNotFoundException.
                        row[zd["field_name"]] = item[zd["field_name"]] == null ? "" : item[zd["field_name"]].ToString();             
                    }
                    table.Rows.Add(row);
                }

                report.LoadFromString(mbmodel.Moban);                //载入屏幕模板文件到报表
                // The template must refer to its data source by the name "a" for the rows to
                // appear.
                report.RegisterData(table, "a");                     //绑定数据源

                report.Prepare();
                report.Show();
            }
        }

    }
}
