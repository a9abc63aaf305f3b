using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace VzClientSDKDemo.Untils
{
    /// <summary>
    /// HTTP calls to the company's API server.
    /// </summary>
    public class FYHttpServer
    {
        /// <summary>
        /// Sends postData as a JSON body with the given method and returns the reply body.
        /// </summary>
        public static string SendPost(string url, Dictionary<string, object> postData, string method)
        {
            byte[] body = Encoding.UTF8.GetBytes(Serialize(postData));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method.ToUpper();
            request.ContentType = "application/json; charset=utf-8";
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
