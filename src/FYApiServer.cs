using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace VzClientSDKDemo.Untils
{
    /// <summary>
    /// Calls of the company's API server at the fyConURL setting.
    /// </summary>
    public class FYApiServer
    {
        public static string ImgToBase64String(string file)
        {
            return Convert.ToBase64String(File.ReadAllBytes(file));
        }

        /// <summary>
        /// The push users (managers and advisors) of the company setting, as an ArrayList of
        /// PushUserModel.
        /// </summary>
        public static object SearchPushUser()
        {
            Dictionary<string, object> postData = new Dictionary<string, object>();
            postData.Add("company", ConfigHelper.GetAppConfig("company"));
            string str = FYHttpServer.SendPost(GYUntil.serverURL + "api/PushUser", postData, "post");
            return new ArrayList(JsonConvert.DeserializeObject<List<PushUserModel>>(str));
        }
    }
}
