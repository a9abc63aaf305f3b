/*
 * Tests GYUntil's database helpers against the stub SQL server and its seeded shop database.
 * databaseStr resolves a customer code into a UserModel and also sets the static connection that
 * GetMyCon returns, which later calls such as ServersFixture.Shop depend on. FYHardPlateResult
 * builds the plate model from the latest visit, and its output depends on the isWeChatUser and
 * oneDataBase settings. The reader, DataSet and transaction helpers are checked against the seeded
 * row counts.
 */
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace VzClientSDKDemo.Tests
{
    [Collection("servers")]
    public class DatabaseTests
    {
        /// <summary>
        /// The connection string that the seed's customer code resolves to.
        /// </summary>
        private const string ShopCon = "server=127.0.0.1,1433;uid=sa;pwd=sa;database=shop";

        [Fact]
        public void DatabaseStrConnectsTheShopOfACustomerCode()
        {
            GYUntil until = new GYUntil();
            GYUntil.UserModel user = (GYUntil.UserModel)until.databaseStr("DEMO01");
            Assert.Equal("示例汽修", user.company);
            Assert.Equal("shop", user.khsjkm);
            Assert.Equal(1, user.lx);
            Assert.Equal(ShopCon, user.dataStr);
            // A successful lookup also stores the connection both statically and on the instance.
            Assert.Equal(ShopCon, GYUntil.GetMyCon());
            Assert.Equal(ShopCon, until.mycon);

            GYUntil.UserModel unknown = (GYUntil.UserModel)new GYUntil().databaseStr("NOBODY");
            // An unknown code yields a model with no connection string, and the static connection
            // keeps its earlier value.
            Assert.Null(unknown.dataStr);
            Assert.Equal(ShopCon, GYUntil.GetMyCon());
        }

        [Fact]
        public void FYHardPlateResultReturnsTheLatestVisitOfAPlate()
        {
            FYPlateCarSearchModel model = new GYUntil().FYHardPlateResult("粤A12345");
            Assert.Equal("粤A12345", model.CarNumber);
            // The work number is factory, visit date as yyMMdd, then a three-digit daily sequence.
            Assert.Equal("3-261201-001", model.WorkNumber);
            Assert.Equal(1, model.Zt);
            Assert.Equal("1", model.CarId);
            Assert.Equal("大众", model.LogMoel);
            Assert.Equal("帕萨特", model.CarMode);
            Assert.Equal("张伟", model.CarContentName);
            Assert.Equal("李顾问", model.SA);
            Assert.Equal("9", model.MeansCompletepercentage);
            Assert.Equal("左前门异响", model.HistoryQue);
            Assert.Equal("0", model.IsNewUser);
            // Without the isWeChatUser setting, WeChatUser holds "NO" rather than an id.
            Assert.Equal("NO", model.WeChatUser);
            Assert.Equal("1", model.FacID);

            // A plate with no visit returns null rather than an empty model.
            Assert.Null(new GYUntil().FYHardPlateResult("粤Z00000"));
        }

        [Fact]
        public void FYHardPlateResultFormsForWeChatAndOneDatabase()
        {
            ServersFixture.WithSetting("isWeChatUser", "1", () =>
                Assert.Equal("wx-zhangwei", new GYUntil().FYHardPlateResult("粤A12345").WeChatUser));
            // The oneDataBase path must give the same work number and new-user flag as the default
            // path.
            ServersFixture.WithSetting("oneDataBase", "1", () =>
            {
                FYPlateCarSearchModel model = new GYUntil().FYHardPlateResult("粤A12345");
                Assert.Equal("3-261201-001", model.WorkNumber);
                Assert.Equal("0", model.IsNewUser);
                ServersFixture.WithSetting("isWeChatUser", "1", () =>
                    Assert.Equal("wx-zhangwei", new GYUntil().FYHardPlateResult("粤A12345").WeChatUser));
            });
        }

        [Fact]
        public void QueryHelpersReadRowsAndResultSets()
        {
            GYUntil until = new GYUntil();
            // The third argument changes the query: "0" yields both seeded rows, while "top 1 "
            // limits it to one.
            Assert.Equal(2, Count(until.InitList(new SqlConnection(ShopCon), "ylwt", "0")));
            Assert.Equal(1, Count(until.InitList(new SqlConnection(ShopCon), "ylwt", "top 1 ")));
            // InitialList runs raw SQL and hands back an open reader, which the caller must
            // dispose.
            using (SqlDataReader reader = until.InitialList(new SqlConnection(ShopCon), "select 主题 from ylwt where ok = 0"))
            {
                Assert.True(reader.Read());
                Assert.Equal("左前门异响", reader.GetString(0));
            }

            // Two statements in one batch come back as two tables, in statement order.
            DataSet dataSet = until.SearchSqlWithDataTable("select * from syscont select * from ylwt", ShopCon);
            Assert.Equal(2, dataSet.Tables.Count);
            Assert.Equal("精洗", dataSet.Tables[0].Rows[0]["洗车项目"]);
            Assert.Equal(2, dataSet.Tables[1].Rows.Count);
        }

        [Fact]
        public void UpdateOrInsSqlCommitsOrRollsBackTheBatch()
        {
            GYUntil until = new GYUntil();
            // Both inserts run in one batch, and isChange reports the commit.
            Assert.True(until.UpdateOrInsSql("INSERT INTO fac VALUES(50, 'A') INSERT INTO fac VALUES(51, 'B')").isChange);
            Assert.Equal(2, ServersFixture.Shop("select * from fac where fac_id in (50, 51)").Rows.Count);

            // The second insert names a missing table, so the batch fails and isChange is false.
            Assert.False(until.UpdateOrInsSql("INSERT INTO fac VALUES(52, 'C') INSERT INTO nothing VALUES(1)").isChange);
            // The first insert of the failed batch is rolled back too.
            Assert.Equal(0, ServersFixture.Shop("select * from fac where fac_id = 52").Rows.Count);
        }

        private static int Count(SqlDataReader reader)
        {
            int count = 0;
            // Disposing the reader closes it once all rows are counted.
            using (reader)
            {
                while (reader.Read())
                {
                    count++;
                }
            }
            return count;
        }
    }
}
