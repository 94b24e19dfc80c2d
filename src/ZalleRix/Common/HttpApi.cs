/*
 * Calls a JSON web API whose responses carry an outer Ret and Msg and an inner Data holding Code,
 * Msg and a Data list. Each async method builds its own HttpClient and sends a GET or a form POST,
 * adding a token header where the method takes one. It then checks, in order, the HTTP status, Ret
 * == 200 and the inner Code == 0. Every caught HttpRequestException is shown in a message box and
 * turned into a null result, so callers must test for null. On success the first entry of the
 * inner Data list is converted into the wanted type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZalleRix.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalleRix.Common
{
    static class HttpApi
    {
        /// <summary>
        /// Sends a plain GET with no token header and parses the body directly with JsonConvert.
        /// The first inner data entry becomes the returned VerModel.
        /// </summary>
        public static async Task<VerModel> CallVerAsync(string apiUrl)
        {
            var clientHandler = new HttpClientHandler();
            using (HttpClient client = new HttpClient(clientHandler))
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(apiUrl);
                    // A non-success status code throws HttpRequestException here. It therefore
                    // ends in the same message box and null result as the payload checks below.
                    response.EnsureSuccessStatusCode();
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var jo = JsonConvert.DeserializeObject<JsonModel>(responseBody);
                    if (jo == null)
                    {
                        throw new HttpRequestException("JSON格式异常");
                    }
                    // Outer Ret must be exactly 200 and then inner Code exactly 0. The first check
                    // that fails supplies its own server Msg as the text the user sees.
                    if (jo.Ret != 200)
                    {
                        throw new HttpRequestException(jo.Msg);
                    }

                    if (jo.Data.Code != 0)
                    {
                        throw new HttpRequestException(jo.Data.Msg);
                    }

                    // Round-trips the first inner data entry through JSON so it can be read as the
                    // typed model. Only HttpRequestException is caught, so exceptions from parsing
                    // or from First reach the caller unchanged.
                    var mb = JsonConvert.DeserializeObject<VerModel>(JsonConvert.SerializeObject(jo.Data.Data.First()));
                    if (mb == null)
                    {
                        throw new HttpRequestException("VERJSON格式异常");
                    }
                    return mb;

                }
                catch (HttpRequestException e)
                {
                    // The user sees the message and the caller gets null instead of an exception.
                    MessageBox.Show(e.Message);
                    return null;
                }
            }
        }

        public static async Task<MbModel> CallMbDataAsync(string apiUrl, string token)
        {
            var clientHandler = new HttpClientHandler();
            using (HttpClient client = new HttpClient(clientHandler))
            {
                // The token travels in a custom header named token on this client only. A new
                // client is built per call, so headers never leak between calls.
                client.DefaultRequestHeaders.Add("token", token);
                try
                {
                    HttpResponseMessage response = await client.GetAsync(apiUrl);
                    response.EnsureSuccessStatusCode();
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var jo = GetJsonModel(responseBody);
                    if (jo == null)
                    {
                        throw new HttpRequestException("JSON格式异常");
                    }
                    if (jo.Ret != 200)
                    {
                        throw new HttpRequestException(jo.Msg);
                    }

                    if (jo.Data.Code != 0)
                    {
                        throw new HttpRequestException(jo.Data.Msg);
                    }

                    // A null first entry serializes to "null", which deserializes to null and is
                    // caught by the check below.
                    var mb = GetMbJson(JsonConvert.SerializeObject(jo.Data.Data.First()));
                    if (mb == null)
                    {
                        throw new HttpRequestException("MBJSON格式异常");
                    }
                    return mb;

                }
                catch (HttpRequestException e)
                {
                    MessageBox.Show(e.Message);
                    return null;
                }
            }
        }

        public static async Task<string> SaveMbDataAsync(string apiUrl, string token,string mbxml)
        {
            var clientHandler = new HttpClientHandler();
            using (HttpClient client = new HttpClient(clientHandler))
            {
                client.DefaultRequestHeaders.Add("token", token);
                // The template content is posted form-url-encoded as the single field mb_nr.
                var formContent = new FormUrlEncodedContent(new Dictionary<string, string> { { "mb_nr", mbxml } });
                try
                {
                    HttpResponseMessage response = await client.PostAsync(apiUrl, formContent);
                    response.EnsureSuccessStatusCode();
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var jo = GetJsonModel(responseBody);
                    if (jo == null)
                    {
                        throw new HttpRequestException("JSON格式异常");
                    }
                    if (jo.Ret != 200)
                    {
                        throw new HttpRequestException(jo.Msg);
                    }

                    if (jo.Data.Code != 0)
                    {
                        throw new HttpRequestException(jo.Data.Msg);
                    }
                   
                    // Success returns only the inner message, not any data. A null return means
                    // the failure was already shown to the user.
                    return jo.Data.Msg;

                }
                catch (HttpRequestException e)
                {
                    MessageBox.Show(e.Message);
                    return null;
                }
            }
        }

        public static MbModel GetMbJson(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<MbModel>(json);
        }

        /// <summary>
        /// Null or empty input gives null, so callers treat an empty body the same as an unparsable
        /// one.
        /// </summary>
        public static JsonModel GetJsonModel(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<JsonModel>(json);
        }

        public static async Task<List<Dictionary<string, object>>> CallDataAsync(string apiUrl, string token, string dataids)
        {
            var clientHandler = new HttpClientHandler();
         
            using (HttpClient client = new HttpClient(clientHandler))
            {
                client.DefaultRequestHeaders.UserAgent.TryParseAdd("ZalleRix");
                client.DefaultRequestHeaders.Add("token", token);
                // All ids travel unsplit as one string in the field id, for example "3,7".
                var formContent = new FormUrlEncodedContent(new Dictionary<string, string> { { "id", dataids } });
                try
                {
                    HttpResponseMessage response = await client.PostAsync(apiUrl, formContent);
                    response.EnsureSuccessStatusCode();
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var jo = GetJsonModel(responseBody);
                    if (jo == null)
                    {
                        throw new HttpRequestException("JSON格式异常");
                    }
                    if (jo.Ret != 200)
                    {
                        throw new HttpRequestException(jo.Msg);
                    }
                    if (jo.Data.Code != 0)
                    {
                        throw new HttpRequestException(jo.Data.Msg);
                    }

                    // Reparses the first inner data entry as a JObject and reads its list property
                    // as records, each a dictionary from field name to value. PrintF looks values
                    // up by the template's field_name entries.
                    return JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JObject.Parse(JsonConvert.SerializeObject(jo.Data.Data.First()))["list"].ToString());
                }
                catch (HttpRequestException e)
                {
                    MessageBox.Show(e.Message);
                    return null;
                }
            }
         
        }
    }

 
}
