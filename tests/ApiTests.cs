/*
 * Tests the GYUntil push, image upload and car-logo helpers against the stub servers started by
 * ServersFixture. Pushes re-reads push.log in the fixture's data folder, one JSON object per line.
 * That log grows across every test in the shared collection, so each test counts the entries
 * before a call and checks only the new ones. SendMessage finishes in the background, so its
 * results are polled with WaitFor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VzClientSDKDemo.Tests
{
    [Collection("servers")]
    public class ApiTests
    {
        [Fact]
        public void SendMessagePushesToTheManagerAndTheFacsAdvisor()
        {
            // Builds the model from the seeded latest visit of this plate, so the push fields come
            // from real rows.
            FYPlateCarSearchModel model = new GYUntil().FYHardPlateResult("粤A12345");
            model.Path = Photo();
            // The log is shared and never cleared, so only entries after this count belong to this
            // test.
            int before = Pushes().Count;
            GYUntil.SendMessage(GYUntil.GYPushType.GYPushTypeFormal, model);
            // SendMessage returns before its pushes land, so this polls for up to 30 seconds until
            // exactly two new entries appear.
            ServersFixture.WaitFor(() => Pushes().Count == before + 2);
            // The test relies on order: the manager push is written first and the advisor push
            // second.
            JObject boss = Pushes()[before], sa = Pushes()[before + 1];
            Assert.Equal("BOSS", (string)boss["AppCode"]);
            // ValuesTag holds a JSON array serialized into a string, not a JSON array node.
            Assert.Equal("[\"boss-01\"]", (string)boss["ValuesTag"]);
            Assert.Equal("SA", (string)sa["AppCode"]);
            Assert.Equal("[\"sa-fac1\"]", (string)sa["ValuesTag"]);
            foreach (JObject push in new[] { boss, sa })
            {
                Assert.Equal("示例汽修: 粤A12345 进厂", (string)push["Title"]);
                Assert.Equal("http://127.0.0.1:8090/carLogo/大众.jpg", (string)push["IconImageUrl"]);
                // ImageUrl is a quoted JSON string: the upload folder, then a run of digits, then
                // the plate and .jpg.
                Assert.Matches("^\"http://127.0.0.1:8090/upload/[0-9]+粤A12345.jpg\"$", (string)push["ImageUrl"]);
            }
        }

        [Fact]
        public void PushTextFollowsTheTypeAndTheCustomer()
        {
            FYPlateCarSearchModel model = new GYUntil().FYHardPlateResult("粤A12345");
            model.WeChatUser = "1";
            model.IsNewUser = "1";
            // The test push type prefixes the title, and WeChatUser "1" adds the heart mark before
            // the plate.
            GYUntil.PushToUser(GYUntil.GYPushType.GYPushTypeTest, GYUntil.GYFyPushVerisonType.GYFyPushVerisonTypeBoss, model, new[] { "boss-01" });
            Assert.Equal("推送测试 示例汽修:❤ 粤A12345 进厂", (string)Pushes().Last()["Title"]);
            // With IsNewUser "1", the body is replaced by the new-customer text instead of the
            // visit details.
            Assert.Equal("新客户进厂", (string)Pushes().Last()["MesContent"]);

            model.WeChatUser = "0";
            model.IsNewUser = "0";
            GYUntil.PushToUser(GYUntil.GYPushType.GYPushTypeFormal, GYUntil.GYFyPushVerisonType.GYFyPushVerisonTypeSA, model, new[] { "sa-fac1" });
            Assert.Equal("示例汽修: 粤A12345 进厂", (string)Pushes().Last()["Title"]);
            // A formal advisor push lists the visit fields in a fixed order, ending with the
            // completeness count out of 9.
            Assert.Equal("车主:张伟,品牌型号:大众-帕萨特,单位:个人,服务顾问:李顾问,遗留问题:左前门异响,资料完整度:9/9", (string)Pushes().Last()["MesContent"]);

            model.UserManger = "陈经理";
            // A non-empty UserManger inserts a customer-manager field between the existing fields.
            GYUntil.PushToUser(GYUntil.GYPushType.GYPushTypeFormal, GYUntil.GYFyPushVerisonType.GYFyPushVerisonTypeSA, model, new[] { "sa-fac1" });
            Assert.Contains(",客服经理:陈经理,", (string)Pushes().Last()["MesContent"]);
        }

        [Fact]
        public void SendMessageLeavesOutWhoIsNotThere()
        {
            FYPlateCarSearchModel model = new GYUntil().FYHardPlateResult("粤A12345");
            model.Path = Photo();
            // Factory 3 has no advisor tag, so only the manager push is expected.
            model.FacID = "3";
            int before = Pushes().Count;
            GYUntil.SendMessage(GYUntil.GYPushType.GYPushTypeFormal, model);
            ServersFixture.WaitFor(() => Pushes().Count == before + 1);
            // The extra second lets a late second push show up before the count is checked again.
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(before + 1, Pushes().Count);
            Assert.Equal("BOSS", (string)Pushes().Last()["AppCode"]);

            // With isUpload set to "0", SendMessage adds nothing to the log.
            ServersFixture.WithSetting("isUpload", "0", () => GYUntil.SendMessage(GYUntil.GYPushType.GYPushTypeFormal, model));
            Assert.Equal(before + 1, Pushes().Count);
        }

        [Fact]
        public void UpDataImageStoresThePhoto()
        {
            string photo = Photo();
            // UpDataImage returns an object holding a quoted URL, so it is cast and its quotes are
            // stripped.
            string url = ((string)GYUntil.UpDataImage(photo, "粤A12345")).Trim('"');
            Assert.Matches("^http://127.0.0.1:8090/upload/[0-9]+粤A12345.jpg$", url);
            // The stored file is named by the last URL segment, inside the upload folder of the
            // data directory.
            string stored = Path.Combine(ServersFixture.DataDir, "upload", url.Substring(url.LastIndexOf('/') + 1));
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(stored));
        }

        [Fact]
        public void BackCarLogoFallsBackToTheMappedBrand()
        {
            Assert.Equal("http://127.0.0.1:8090/carLogo/本田.jpg", GYUntil.BackCarLogo("本田"));
            // A name with no logo of its own is mapped to another brand's logo.
            Assert.Equal("http://127.0.0.1:8090/carLogo/大众.jpg", GYUntil.BackCarLogo("桑塔纳"));
        }

        private static string Photo()
        {
            // Writes a fixed eight-byte file into the data folder, overwriting it on each call.
            string file = Path.Combine(ServersFixture.DataDir, "photo.jpg");
            File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x47, 0x59, 0xFF, 0xD9 });
            return file;
        }

        private static List<JObject> Pushes()
        {
            string log = Path.Combine(ServersFixture.DataDir, "push.log");
            return File.Exists(log) ? File.ReadAllLines(log).Select(JObject.Parse).ToList() : new List<JObject>();
        }
    }
}
