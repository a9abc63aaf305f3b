/*
 * Tests what SaveMyCarAndApnsPush writes to the shop database when a camera reports a plate. It
 * adds a wash line (workzj) to an open order, opens a new order (jcd, dtjcd) for a finished visit,
 * and creates car, carinfo and carxsz rows for an unknown plate. The settings isAutoJcd,
 * isAutoNewJcd and isAppointYwy change these paths. The writes happen in the background, so tests
 * poll with WaitFor, or use Arrive to sleep when they expect no row. InsertJcdWxgh runs
 * synchronously and numbers new orders from the wxgh counter.
 */
using System;
using System.Data;
using System.Threading;
using Xunit;

namespace VzClientSDKDemo.Tests
{
    [Collection("servers")]
    public class WorkOrderTests
    {
        [Fact]
        public void OpenVisitGetsTheWashLineOnce()
        {
            // The seeded visit is open (Zt 1), so a wash arrival adds a line to its existing
            // order.
            GYUntil.SaveMyCarAndApnsPush(new GYUntil().FYHardPlateResult("粤A12345"), Camera("洗车"), false);
            string lines = "select * from workzj where 工号 = '3-261201-001'";
            ServersFixture.WaitFor(() => ServersFixture.Shop(lines).Rows.Count == 1);
            DataRow line = ServersFixture.Shop(lines).Rows[0];
            Assert.Equal("精洗", line["项目名称"]);
            // The amount and item come from the wash price row.
            Assert.Equal(30.0, line["金额"]);
            // The line's operator is the visit's advisor, not the camera's Ywy.
            Assert.Equal("李顾问", line["操作员"]);

            Arrive(new GYUntil().FYHardPlateResult("粤A12345"), Camera("美容"));
            // A second arrival, of another repair type, leaves the line count at one.
            Assert.Equal(1, ServersFixture.Shop(lines).Rows.Count);
        }

        [Fact]
        public void FinishedVisitGetsANewOrder()
        {
            FYPlateCarSearchModel model = new GYUntil().FYHardPlateResult("粤B67890");
            // Zt 3 marks the visit as finished, so an arrival must open a new order.
            Assert.Equal(3, model.Zt);
            GYUntil.SaveMyCarAndApnsPush(model, Camera("洗车"), false);
            string orders = "select * from jcd where 车牌号 = '粤B67890' and zt = 1";
            ServersFixture.WaitFor(() => ServersFixture.Shop(orders).Rows.Count == 1);
            string workNumber = (string)ServersFixture.Shop(orders).Rows[0]["工号"];
            // New work numbers start with factory 3 and today's date.
            Assert.StartsWith("3-" + DateTime.Now.ToString("yyMMdd") + "-", workNumber);
            Assert.Equal(1, ServersFixture.Shop("select * from dtjcd where 工号 = '" + workNumber + "'").Rows.Count);
            Assert.Equal(1, ServersFixture.Shop("select * from workzj where 工号 = '" + workNumber + "'").Rows.Count);
        }

        [Fact]
        public void UnknownCarIsCreatedAndGetsAnOrder()
        {
            GYUntil.SaveMyCarAndApnsPush(NewCar("粤D00001"), Camera("洗车"), false);
            string orders = "select * from jcd where 车牌号 = '粤D00001'";
            ServersFixture.WaitFor(() => ServersFixture.Shop(orders).Rows.Count == 1);
            // For a new car the order's operator is the camera's Ywy.
            Assert.Equal("赵顾问", ServersFixture.Shop(orders).Rows[0]["操作员"]);
            Assert.Equal(1, ServersFixture.Shop("select * from car where 车牌号 = '粤D00001'").Rows.Count);
            Assert.Equal(1, ServersFixture.Shop("select * from carinfo where 车牌号 = '粤D00001'").Rows.Count);
            Assert.Equal(1, ServersFixture.Shop("select * from carxsz where 车牌号 = '粤D00001'").Rows.Count);
        }

        [Fact]
        public void NothingIsWrittenWhenAutoOrderDoesNotApply()
        {
            FYPlateCarSearchModel model = new GYUntil().FYHardPlateResult("粤A12345");
            // This work number has no lines, so any row written for it would come from this test.
            model.WorkNumber = "3-261201-T02";
            // The settings stay until the background work has read them.
            ServersFixture.WithSetting("isAutoJcd", "0", () => Arrive(model, Camera("洗车")));
            ServersFixture.WithSetting("isAutoNewJcd", "0", () => Arrive(NewCar("粤D00002"), Camera("洗车")));
            // The repair type "维修" triggers no automatic order writes.
            Arrive(model, Camera("维修"));
            Assert.Equal(0, ServersFixture.Shop("select * from workzj where 工号 = '3-261201-T02'").Rows.Count);
            Assert.Equal(0, ServersFixture.Shop("select * from car where 车牌号 = '粤D00002'").Rows.Count);
        }

        [Fact]
        public void CameraRegionUpdatesTheCarWithTheLine()
        {
            // Seeds a car through app_car and an open order with its mileage, so the line path
            // runs on it.
            new GYUntil().UpdateOrInsSql("exec app_car '粤C55555','','','' INSERT INTO jcd(工号, 车牌号, 进厂日期, 里程, zt, fac_id) VALUES('3-261210-009', '粤C55555', '2026-12-10 08:00:00', '61000', 2, 1)");
            FYPlateCarSearchModel model = new GYUntil().FYHardPlateResult("粤C55555");
            model.Fzrq = "2020-05-01";
            GYCameraTypeModel camera = Camera("洗车");
            camera.SyDq = "深圳";
            GYUntil.SaveMyCarAndApnsPush(model, camera, false);
            ServersFixture.WaitFor(() => ServersFixture.Shop("select * from workzj where 工号 = '3-261210-009'").Rows.Count == 1);
            Assert.Equal("深圳", ServersFixture.Shop("select 地区 from car where 车牌号 = '粤C55555'").Rows[0][0]);
            DataRow info = ServersFixture.Shop("select * from carinfo where 车牌号 = '粤C55555'").Rows[0];
            // Mileage is copied from the order into carinfo, and the last date is set to today.
            Assert.Equal("61000", info["里程"]);
            Assert.Equal(DateTime.Today, ((DateTime)info["最后日期"]).Date);
            // The model's Fzrq is stored as the issue date in carxsz.
            Assert.Equal(new DateTime(2020, 5, 1), ServersFixture.Shop("select 发证日期 from carxsz where 车牌号 = '粤C55555'").Rows[0][0]);
        }

        [Fact]
        public void AppointedAdvisorOperatesTheLine()
        {
            FYPlateCarSearchModel model = new GYUntil().FYHardPlateResult("粤A12345");
            model.WorkNumber = "3-261201-T01";
            // With isAppointYwy "1", the camera's Ywy operates the line. The wait stays inside
            // WithSetting so the background work still reads "1".
            ServersFixture.WithSetting("isAppointYwy", "1", () =>
            {
                GYUntil.SaveMyCarAndApnsPush(model, Camera("洗车"), false);
                ServersFixture.WaitFor(() => ServersFixture.Shop("select * from workzj where 工号 = '3-261201-T01'").Rows.Count == 1);
            });
            Assert.Equal("赵顾问", ServersFixture.Shop("select 操作员 from workzj where 工号 = '3-261201-T01'").Rows[0][0]);
        }

        [Fact]
        public void InsertJcdWxghNumbersTheOrdersOfTheDay()
        {
            GYUntil until = new GYUntil();
            // Clearing the counter makes numbering start at 001.
            until.UpdateOrInsSql("DELETE FROM wxgh");
            FYPlateCarSearchModel model = NewCar("粤E66666");
            string today = "3-" + DateTime.Now.ToString("yyMMdd") + "-";

            // Writes the new work number back onto the model.
            GYUntil.InsertJcdWxgh(until, model, until.SelectXc(), Camera("洗车"), false);
            Assert.Equal(today + "001", model.WorkNumber);
            Assert.Equal(1, ServersFixture.Shop("select wxgh from wxgh").Rows[0][0]);

            GYUntil.InsertJcdWxgh(until, model, until.SelectXc(), Camera("洗车"), false);
            Assert.Equal(today + "002", model.WorkNumber);
            DataTable counter = ServersFixture.Shop("select wxgh from wxgh");
            // The counter stays a single row that is incremented on each call.
            Assert.Equal(1, counter.Rows.Count);
            Assert.Equal(2, counter.Rows[0][0]);
            Assert.Equal(2, ServersFixture.Shop("select * from jcd where 车牌号 = '粤E66666'").Rows.Count);

            // A wash item with no price row still gets its order.
            until.UpdateOrInsSql("INSERT INTO syscont VALUES(2, '普洗', '洗车', '洗车组', '王师傅')");
            // Factory 2 only has the new wash item, which has no price row.
            ServersFixture.WithSetting("SelectFac", "2", () => GYUntil.InsertJcdWxgh(until, model, until.SelectXc(), Camera("洗车"), false));
            Assert.Equal(1, ServersFixture.Shop("select * from jcd where 工号 = '" + today + "003'").Rows.Count);
        }

        private static void Arrive(FYPlateCarSearchModel model, GYCameraTypeModel camera)
        {
            GYUntil.SaveMyCarAndApnsPush(model, camera, false);
            // No row is expected, so a fixed pause lets the background work finish first.
            Thread.Sleep(1500);
        }

        private static GYCameraTypeModel Camera(string repairType)
        {
            // Every camera uses the same Ywy and an empty region, so results depend only on the
            // repair type.
            return new GYCameraTypeModel { RepairType = repairType, Ywy = "赵顾问", SyDq = "" };
        }

        /// <summary>A plate with no car row, as the camera program builds it.</summary>
        private static FYPlateCarSearchModel NewCar(string plate)
        {
            // NowTime uses the yyyy-MM-dd HH:mm:ss format. No CarId is set, which marks the plate
            // as unknown.
            return new FYPlateCarSearchModel { CarNumber = plate, NowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), IsNewUser = "1", FacID = "1" };
        }
    }
}
