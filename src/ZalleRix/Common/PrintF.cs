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

        public async void Print()
        {
            report = new Report();

            MbModel mbjson = await HttpApi.CallMbDataAsync(mburl, token);

            if (mbjson != null)
            {
                DataTable table1 = new DataTable();
        
                foreach (var item in mbjson.Zd)
                {
                    table1.Columns.Add(item["field_name"], typeof(String));
                }
                var data = await HttpApi.CallDataAsync(dataurl,token, dataids);
                if (data == null)
                {
                    return;
                }
                foreach (var item in data)
                {
                    DataRow row1 = table1.NewRow();
                    foreach (var itemz in mbjson.Zd)
                    {
                        row1[itemz["field_name"]] = item[itemz["field_name"]] == null ? "" : item[itemz["field_name"]].ToString();             
                    }
                    table1.Rows.Add(row1);
                }

                report.LoadFromString(mbjson.Moban);                //载入屏幕模板文件到报表
                report.RegisterData(table1, "a");                     //绑定数据源

                report.Prepare();
                report.Show();
            }
        }

    }
}
