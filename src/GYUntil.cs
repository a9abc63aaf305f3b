/*
 * Looks up cars by plate in a SQL Server shop database, opens wash or beauty work orders
 * automatically when a car is reported arriving, and pushes arrival notices to staff through an
 * HTTP API. SaveMyCarAndApnsPush is the entry point: on a pool thread it reads config flags, reads
 * wash settings and existing orders through SearchSqlWithDataTable, and writes orders through SQL
 * batches built by the static string builders and run by UpdateOrInsSql in one transaction. Work
 * numbers come from a per-day counter table that InsertJcdWxgh reads and advances under the static
 * WxghLock. Connection strings come from encrypted config through GetMyCon, and databaseStr can
 * replace that setting. SendMessage then uploads the car picture and posts the notices, and
 * SendTextAndSound drives an LED screen separately.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using VzClientSDKDemo.Untils;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Drawing;

namespace VzClientSDKDemo
{


    /// <summary>
    /// Mixes instance methods that hold a connection in SqlDrConn with static SQL builders and push
    /// helpers; the static helpers create their own GYUntil when they need to query.
    /// </summary>
    public class GYUntil
    {

        /// <summary>
        /// Set by FYHardPlateResult, which resets it to null first so a plate with no rows yields
        /// null.
        /// </summary>
        private FYPlateCarSearchModel FyPlatemodel;

        /// <summary>
        /// Pool limits appended to every connection string by GetConnString.
        /// </summary>
        private const int MaxPool = 10, MinPool = 5;
        private const bool Mars = true;
        /// <summary>
        /// Fifteen seconds, used as the Connect Timeout and by MyInitList as the command timeout;
        /// Conn_Lifetime is the pooled connection lifetime in seconds.
        /// </summary>
        private const int Conn_Timeout = 15, Conn_Lifetime = 15;
        //缓存数据库连接池
        private SqlConnection SqlDrConn = null;

        /// <summary>
        /// Static, so InsertJcdWxgh callers on any instance and any thread share one lock around
        /// the daily counter.
        /// </summary>
        private static readonly object WxghLock = new object();

        /// <summary>
        /// Filled by databaseStr with the decrypted connection string it has just written to
        /// config.
        /// </summary>
        public string mycon = "";

        /// <summary>
        /// Read once when the type is first used; "carLogo/", "api/Upfile" and "api/BossPush" are
        /// appended with no separator, so the setting has to end with a slash.
        /// </summary>
        public static string serverURL = ConfigHelper.GetAppConfig("fyConURL");

        /// <summary>
        /// Sent as "isProduction" in every push; SendMessage rewrites it from the "isTest" setting
        /// before each push ("1" gives "false", anything else "true").
        /// </summary>
        public static string isProduct = "false";
        /// <summary>
        /// Appends the pool and timeout settings to a full connection string, e.g.
        /// "server=s;database=d" becomes "server=s;database=d;Max Pool Size=10;Min Pool
        /// Size=5;Connect Timeout=15;Connection Lifetime=15;".
        /// </summary>
        private string GetConnString(string database)
        {
            return database +
                   ";Max Pool Size=" + MaxPool +
                   ";Min Pool Size=" + MinPool +
                   ";Connect Timeout=" + Conn_Timeout +
                   ";Connection Lifetime=" + Conn_Lifetime + ";";
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil; null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }


        /// <summary>
        /// Here database is a table name. number is placed verbatim between "Select " and "*", so
        /// it must carry its own keyword and trailing space; the exact string "0" drops it and
        /// selects every row.
        /// </summary>
        public SqlDataReader InitList(SqlConnection mysql, string database, string number)
        {

            string sqlStr = "Select " + number + "* from " + database;

            sqlStr = number.Equals("0") ? "Select * from " + database : sqlStr;

            return MyInitList(mysql, sqlStr);
        }

        /// <summary>
        /// Runs an already complete statement through the same path as InitList.
        /// </summary>
        public SqlDataReader InitialList(SqlConnection mysql, string sqlStr)
        {
            return MyInitList(mysql, sqlStr);
        }

        /// <summary>
        /// A failed Open is only logged, so an already open connection is still used, while a
        /// closed one makes ExecuteReader throw. The reader is returned open, and the caller must
        /// close it and the connection.
        /// </summary>
        private SqlDataReader MyInitList(SqlConnection mysql, String sqlStr)
        {
            SqlCommand command;
            try
            {
                mysql.Open();//建立连接 
            }
            catch (Exception e)
            {
                Console.WriteLine("连接错误：" + e.Message);
            }

            command = new SqlCommand();
            command.Connection = mysql;
            command.CommandType = CommandType.Text;
            command.CommandTimeout = Conn_Timeout;
            command.CommandText = sqlStr;

            return command.ExecuteReader();
        }
        /// <summary>
        /// 得到时间串
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp(DateTime time)
        {
            // Seconds since 1970-01-01 as text, using time as given with no UTC conversion, e.g.
            // 1970-01-02 00:00 gives "86400". Convert.ToInt64 rounds a fractional second to the
            // nearest whole value, with halves going to the even value.
            return Convert.ToInt64((time - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        /// <summary>
        /// Sends to the LED controller at Ip_Address on port 8800; if InitLibrary returns false
        /// nothing is sent. type is compared with object.Equals, so it only matches when a string
        /// "sound" or "screen" is passed.
        /// </summary>
        public static void SendTextAndSound(object Ip_Address, object screenText, object soundText, object type)
        {
            //初始化的时候分配大小与TCP口，初始化成功后不要动态更改TCP口，当TCP被其他进程占用时，
            //TCP口需要切换使用时，先将其他进程关闭，否侧会报错
            if (LED.InitLibrary(1, 1500, false))
            {
                //初始化成功,开始正常对LED屏操作
                //存储当前正在通讯的IP字符具体请参考控制器的手册
                StringBuilder strIP = new StringBuilder(100000);
                // Ip_Address is appended through its ToString, so any object holding the IP text
                // works.
                strIP.Append(Ip_Address);
                // Parameters are set, then Control and SetTime with the current local clock,
                // before any text or sound is sent.
                LED.SetParams(1, 1500, true, strIP);

                LED.Control(strIP, 8800, 1, 16);
                LED.SetTime(strIP, 8800, DateTime.Now);
                //因 语音与文字分开播报，则需要判断 
                //发送文字
                // type "sound" sends voice only, "screen" sends text only, and any other value
                // sends both.
                if (!type.Equals("sound"))
                {
                    // screenText is appended through its ToString; the numeric display arguments
                    // of SendText are passed through unchanged.
                    StringBuilder _text = new StringBuilder();

                    _text.Append(screenText);
                    //发送文字时先选择要发送的程序
                    LED.SendText(strIP, 8800, 1, _text, 1, 3, 0, 2, 1, 2, 64, 16, 1, 3, 2);
                }
                // Skipped only for "screen", so "sound" and any other type reach the voice branch.
                if (!type.Equals("screen"))
                {
                    StringBuilder _voiceText = new StringBuilder();
                    _voiceText.Append(soundText);
                    // Fixed voice settings passed straight to SendSound.
                    int voiceStay = 2;
                    int voiceNumber = 2;

                    int voiceSpeed = 5;

                    int voiceTone = 5;
                    //语音播放
                    LED.SendSound(strIP, 8800, _voiceText, voiceStay, voiceNumber, voiceSpeed, voiceTone, false);
                }
            }
        }


        /// <summary>
        /// Opens a new connection for every call and returns every result set of sqlStr as its own
        /// table. On any error it shows a message box and returns an empty DataSet, so callers
        /// find no rows.
        /// </summary>
        public DataSet SearchSqlWithDataTable(String sqlStr, string database)
        {
            // The connection is kept in an instance field, so a call closes whatever connection
            // the previous call on this instance left open.
            if (SqlDrConn != null && SqlDrConn.State == ConnectionState.Open)
            {
                SqlDrConn.Close();
            }
            try
            {

                // database is a full connection string here (callers pass GetMyCon or a decrypted
                // setting), not a table name.
                SqlDrConn = new SqlConnection(GetConnString(database));

                SqlDrConn.Open();

                SqlDataAdapter sda = new SqlDataAdapter(sqlStr, SqlDrConn);

                DataSet ds_json = new DataSet();

                // Fill adds one table per result set in order, so a two-statement batch such as
                // FYHardPlateSql yields Tables[0] and Tables[1].
                sda.Fill(ds_json);

                SqlDrConn.Close();

                SqlDrConn.Dispose();

                sda.Dispose();
                //Parally release all connections in the pool 
                SqlConnection.ClearPool(SqlDrConn);
                //Full release all connections in the pool 
                SqlConnection.ClearAllPools();

                return ds_json;
            }
            catch (Exception ex)
            {
                // Errors become a message box plus an empty DataSet; callers loop over Tables,
                // find none, and fall back to null or default models.
                MessageBox.Show(ex.Message);
                return new DataSet();
            }
            finally
            {
                // Runs after the return or after an exception, so the connection is released even
                // when Fill throws.
                SqlDrConn.Close();
                SqlDrConn.Dispose();
            }
        }


        /// <summary>
        /// Decrypts the "myCon" setting with the helper's key and IV on each call, so a value
        /// written by databaseStr is used by the next query.
        /// </summary>
        public static string GetMyCon()
        {
            GYEncryptHelper encryptHelper = new GYEncryptHelper();
            string mycon = encryptHelper.DecryptString(ConfigHelper.GetAppConfig("myCon"), encryptHelper.EncryptKeyStr, encryptHelper.EncryptIVStr);
            return mycon;
        }


        /// <summary>
        /// Builds a two-statement batch. The first returns the car's latest jcd row (top 1 by 进厂日期
        /// DESC) with a 资料完整度 score, which is the sum of nine CASE checks and so ranges from 0 to
        /// 9. It also returns 新客户 = 1 when the carinfo 初始日期 day equals that 进厂日期 day. The second
        /// returns the newest ylwt item with ok = 0. Left joins still give a row with null jcd
        /// columns for a car with no orders, and a plate not in car gives no rows.
        /// </summary>
        public string FYHardPlateSql(bool isWxUser, string carNumber)
        {
            // An empty setting selects the form that joins fac and returns 公司代码; the other form
            // has no fac join and no 公司代码 column.
            string stringMyCon = ConfigHelper.GetAppConfig("oneDataBase");
            string sqlStr = "";
            // An empty "oneDataBase" setting selects the multi-company form, which joins fac for
            // the company code. The else form skips fac.
            if (string.IsNullOrEmpty(stringMyCon))
            {
                //多个数据库一起
                sqlStr = isWxUser ? string.Format(@"select  top 1 fac.公司代码 , nowtime = CONVERT(varchar(100), GETDATE(), 120),
                                aa.*,case when  (SELECT CONVERT(char(10),初始日期,121) from carinfo WHERE 车牌号=aa.车牌号)=CONVERT(char(10),
                                          aa.进厂日期,121) then 1 ELSE 0 END as 新客户 from (select jcd.fac_id,jcd.送修人,jcd.进厂方式,jcd.里程 ,jcd.进厂日期 ,jcd.zt,jcd.工号, jcd.操作员, car.车牌号,car.型号,
                                     car.车辆单位,car.car_id,car.地区,car.品牌,car.车身颜色
                                    ,car.车辆分类,资料完整度 = CASE WHEN len(rtrim(carxsz.车辆类型)) 
                                        > 1 THEN 1 ELSE 0 END + CASE WHEN len(CARXSZ.车主) 
                                        > 1 AND 车主 NOT LIKE '%自备车%' AND 
                                         车主 NOT LIKE '%私车%' AND 车主 NOT LIKE '%先生%' AND 
                                        车主 NOT LIKE '%女士%' AND 车主 NOT LIKE '%小姐%' AND 
                                        车主 NOT LIKE '%' + rtrim(carxsz.车牌号) 
                                         + '%' THEN 1 ELSE 0 END + CASE WHEN Len(发动机号) 
                                         > 5 THEN 1 ELSE 0 END + CASE WHEN LEN(车架号) 
                                        > 16 THEN 1 ELSE 0 END + CASE WHEN len(厂牌型号) 
                                         > 4 THEN 1 ELSE 0 END + CASE WHEN len(登记日期) 
                                          > 5 THEN 1 ELSE 0 END + CASE WHEN LEN(总质量) 
                                    > 3 THEN 1 ELSE 0 END + CASE WHEN 发证日期 > '1980-1-1' THEN
                                    1 ELSE 0 END + CASE WHEN len(住址) 
                                    > 6 THEN 1 ELSE 0 END,carxsz.发证日期,car.客户经理,carinfo.客户关系,carinfo.初始日期,carinfo.最后日期,carinfo.byrq,carinfo.联系人,wechatUser = case when carinfo.openid is null then '' else carinfo.openid end  from ((car 
                                    left outer join carinfo on car.车牌号 = carinfo.车牌号) 
                                left join jcd on car.车牌号 = jcd.车牌号)
                                left outer join carxsz on car.车牌号 = carxsz.车牌号
                                 where car.车牌号 ='{0}' )aa
                                left outer join fac on aa.fac_id = fac.fac_id ORDER BY aa.进厂日期 DESC
                                 SELECT TOP 1 主题,创建人 from ylwt WHERE 车牌号 = '{0}' and ok = 0 ORDER BY 创建日期 DESC", SqlText(carNumber.Trim()))
               : string.Format(@"SELECT top 1 fac.公司代码, nowtime = CONVERT(varchar(100), GETDATE(), 120),aa.*,
                                 case when  (SELECT CONVERT(char(10),初始日期,121) from carinfo WHERE 车牌号=aa.车牌号)=CONVERT(char(10),
                                          aa.进厂日期,121) then 1 ELSE 0 END as 新客户  from
                                    (select jcd.进厂日期,jcd.送修人,jcd.进厂方式,jcd.里程 ,jcd.fac_id, jcd.操作员 ,jcd.zt,jcd.工号, car.车牌号,car.型号,car.车辆单位,car.地区,car.品牌,car.车身颜色
                                    ,car.车辆分类,car.car_id,资料完整度 = CASE WHEN len(rtrim(carxsz.车辆类型)) 
                                        > 1 THEN 1 ELSE 0 END + CASE WHEN len(CARXSZ.车主) 
                                        > 1 AND 车主 NOT LIKE '%自备车%' AND 
                                         车主 NOT LIKE '%私车%' AND 车主 NOT LIKE '%先生%' AND 
                                        车主 NOT LIKE '%女士%' AND 车主 NOT LIKE '%小姐%' AND 
                                        车主 NOT LIKE '%' + rtrim(carxsz.车牌号) 
                                         + '%' THEN 1 ELSE 0 END + CASE WHEN Len(发动机号) 
                                         > 5 THEN 1 ELSE 0 END + CASE WHEN LEN(车架号) 
                                        > 16 THEN 1 ELSE 0 END + CASE WHEN len(厂牌型号) 
                                         > 4 THEN 1 ELSE 0 END + CASE WHEN len(登记日期) 
                                          > 5 THEN 1 ELSE 0 END + CASE WHEN LEN(总质量) 
                                    > 3 THEN 1 ELSE 0 END + CASE WHEN 发证日期 > '1980-1-1' THEN
                                    1 ELSE 0 END + CASE WHEN len(住址) 
                                    > 6 THEN 1 ELSE 0 END,carxsz.发证日期,car.客户经理,carinfo.客户关系,carinfo.初始日期,carinfo.最后日期,carinfo.byrq,carinfo.联系人  from ((car 
                                    left outer join carinfo on car.车牌号 = carinfo.车牌号) 
                                left join jcd on car.车牌号 = jcd.车牌号)
                                left outer join carxsz on car.车牌号 = carxsz.车牌号                                
                                where car.车牌号 ='{0}')aa
                                left outer join fac on aa.fac_id = fac.fac_id ORDER BY aa.进厂日期 DESC
                                 SELECT TOP 1 主题,创建人 from ylwt WHERE 车牌号 = '{0}' and ok = 0 ORDER BY 创建日期 DESC    ",
                   SqlText(carNumber.Trim()));
            }
            else
            {
                // {1} adds the wechatUser column only when isWxUser, matching the column
                // FYHardPlateResult reads under the same flag.
                sqlStr = string.Format(@"SELECT top 1 资料完整度, nowtime = CONVERT(varchar(100), GETDATE(), 120), aa.*,
                                 case when  (SELECT CONVERT(char(10),初始日期,121) from carinfo WHERE 车牌号=aa.车牌号)=CONVERT(char(10),
                                          aa.进厂日期,121) then 1 ELSE 0 END as 新客户  from
                                    (select jcd.进厂日期,jcd.送修人,jcd.进厂方式,jcd.里程, jcd.操作员 ,jcd.zt,jcd.工号, car.车牌号,car.型号,car.车辆单位,car.地区,car.品牌,car.车身颜色
                                    ,car.车辆分类,car.car_id,资料完整度 = CASE WHEN len(rtrim(carxsz.车辆类型)) 
                                        > 1 THEN 1 ELSE 0 END + CASE WHEN len(CARXSZ.车主) 
                                        > 1 AND 车主 NOT LIKE '%自备车%' AND 
                                         车主 NOT LIKE '%私车%' AND 车主 NOT LIKE '%先生%' AND 
                                        车主 NOT LIKE '%女士%' AND 车主 NOT LIKE '%小姐%' AND 
                                        车主 NOT LIKE '%' + rtrim(carxsz.车牌号) 
                                         + '%' THEN 1 ELSE 0 END + CASE WHEN Len(发动机号) 
                                         > 5 THEN 1 ELSE 0 END + CASE WHEN LEN(车架号) 
                                        > 16 THEN 1 ELSE 0 END + CASE WHEN len(厂牌型号) 
                                         > 4 THEN 1 ELSE 0 END + CASE WHEN len(登记日期) 
                                          > 5 THEN 1 ELSE 0 END + CASE WHEN LEN(总质量) 
                                    > 3 THEN 1 ELSE 0 END + CASE WHEN 发证日期 > '1980-1-1' THEN
                                    1 ELSE 0 END + CASE WHEN len(住址) 
                                    > 6 THEN 1 ELSE 0 END,car.客户经理,carxsz.发证日期,carinfo.客户关系,carinfo.初始日期,carinfo.最后日期,carinfo.byrq,carinfo.联系人{1}  from ((car 
                                    left outer join carinfo on car.车牌号 = carinfo.车牌号) 
                                left join jcd on car.车牌号 = jcd.车牌号)
                                left outer join carxsz on car.车牌号 = carxsz.车牌号                                
                                where car.车牌号 ='{0}')aa
                                 ORDER BY aa.进厂日期 DESC
                                 SELECT TOP 1 主题,创建人 from ylwt WHERE 车牌号 = '{0}' and ok = 0 ORDER BY 创建日期 DESC ", SqlText(carNumber.Trim()),
                                 isWxUser ? ",wechatUser = case when carinfo.openid is null then '' else carinfo.openid end" : "");
            }
            return sqlStr;
        }

        /// <summary>
        /// DBNull and null both become "", and any other value is trimmed text.
        /// </summary>
        public static string ObjToStr(object obj)
        {
            if (obj == Convert.DBNull || obj == null)
            {
                return "";
            }
            return obj.ToString().Trim();
        }

        /// <summary>
        /// Maps Tables[0] to a new model and takes HistoryQue from Tables[1]. Columns are read by
        /// name, so the query must contain each of them; wechatUser is requested only when
        /// "isWeChatUser" is "1", which is the same flag passed to FYHardPlateSql. Returns null
        /// when the plate has no row.
        /// </summary>
        public FYPlateCarSearchModel FYHardPlateResult(string carNumber)
        {
            FyPlatemodel = null;
            bool isWeChatUser = ConfigHelper.GetAppConfig("isWeChatUser").Equals("1");
            string sqlStr = FYHardPlateSql(isWeChatUser, carNumber);
            DataSet ds_json = SearchSqlWithDataTable(sqlStr, GetMyCon());
            // Logs the whole result as JSON for tracing.
            Console.WriteLine("ds_json = " + (Newtonsoft.Json.JsonConvert.SerializeObject(ds_json)));
            for (int tab_index = 0; tab_index < ds_json.Tables.Count; tab_index++)
            {
                for (int i = 0; i < ds_json.Tables[tab_index].Rows.Count; i++)
                {
                    DataRow rows = ds_json.Tables[tab_index].Rows[i];

                    if (tab_index == 0)
                    {
                        // zt is DBNull when the car has no jcd row, and that case maps to Zt 0.
                        object zt = ds_json.Tables[tab_index].Rows[i]["zt"];
                        FyPlatemodel = new FYPlateCarSearchModel()
                        {
                            CarNumber = ObjToStr(rows["车牌号"]),
                            CarMode = ObjToStr(rows["型号"]),
                            Address = ObjToStr(rows["地区"]),
                            CarUserName = ObjToStr(rows["车辆单位"]),
                            CarType = ObjToStr(rows["车辆分类"]),
                            LogMoel = ObjToStr(rows["品牌"]),
                            CarColor = ObjToStr(rows["车身颜色"]),
                            UserRelShip = ObjToStr(rows["客户关系"]),
                            CarContentName = ObjToStr(rows["联系人"]),
                            SA = ObjToStr(rows["操作员"]),
                            UserManger = ObjToStr(rows["客户经理"]),
                            WeChatUser = isWeChatUser ? ObjToStr(rows["wechatUser"]) : "NO",
                            NowTime = ObjToStr(rows["nowtime"]),
                            HistoryQue = "",
                            MeansCompletepercentage = ObjToStr(rows["资料完整度"]),
                            FacID = ConfigHelper.GetAppConfig("SelectFac"),
                            IsNewUser = ObjToStr(rows["新客户"]),
                            FromCompany = ConfigHelper.GetAppConfig("company"),
                            WorkNumber = ObjToStr(rows["工号"]),
                            Zt = !Convert.IsDBNull(zt) ? Convert.ToInt32(zt) : 0,
                            CarId = ObjToStr(rows["car_id"]),
                            Gls = ObjToStr(rows["里程"]),
                            InFacType = ObjToStr(rows["进厂方式"]),
                            SendPerson = ObjToStr(rows["送修人"]),
                            FirstTime = ObjToStr(rows["初始日期"]),
                            EndTime = ObjToStr(rows["最后日期"]),
                            Byrq = ObjToStr(rows["byrq"]),
                            Fzrq = ObjToStr(rows["发证日期"]),
                        };
                    }
                    else if (tab_index == 1)
                    {
                        // The open-issue subject only lands when the car row came first, since the
                        // model is built from table 0.
                        if (FyPlatemodel != null) FyPlatemodel.HistoryQue = ObjToStr(rows["主题"]);

                    }
                }
            }
            return FyPlatemodel;
        }

        /// <summary>
        /// IsRecur becomes true when Tables[0] has any row, meaning workzj already holds this item
        /// name under the car's current work number.
        /// </summary>
        public JcdModel SelectJcd(FYPlateCarSearchModel model, string workName)
        {
            JcdModel jcdModel = new JcdModel();
            jcdModel.IsRecur = false;
            DataSet ds_json = SearchSqlWithDataTable(SelectJcdStr(model.WorkNumber, workName), GetMyCon());
            for (int tab_index = 0; tab_index < ds_json.Tables.Count; tab_index++)
            {
                for (int i = 0; i < ds_json.Tables[tab_index].Rows.Count; i++)
                {
                    if (tab_index == 0)
                    {
                        jcdModel.IsRecur = true;
                    }
                }
            }
            return jcdModel;
        }



        /// <summary>
        /// Reads the wash item, category, team, worker and unit price configured for the
        /// "SelectFac" fac; if several rows come back the last one wins, and no rows gives null.
        /// </summary>
        public XcModel SelectXc()
        {
            XcModel model = null;
            DataSet ds_json = SearchSqlWithDataTable(SelectSysCont(), GetMyCon());
            for (int tab_index = 0; tab_index < ds_json.Tables.Count; tab_index++)
            {
                for (int i = 0; i < ds_json.Tables[tab_index].Rows.Count; i++)
                {
                    DataRow row = ds_json.Tables[tab_index].Rows[i];
                    if (tab_index == 0)
                    {
                        // 工时单价 comes from a left join and may be DBNull, which ObjToStr turns into
                        // "", so Xcdj holds a string here.
                        model = new XcModel()
                        {
                            XcName = ObjToStr(row["洗车项目"]),
                            XcLb = ObjToStr(row["洗车类别"]),
                            Xcbz = ObjToStr(row["洗车班组"]),
                            Xcdj = ObjToStr(row["工时单价"]),
                            Xcr = ObjToStr(row["洗车人"]),
                        };
                    }
                }
            }
            return model;
        }

        /// <summary>
        /// Returns today's counter already advanced by one (wxgh+1) as the next number to use, or
        /// null when no row is dated today; Wxgh keeps the database value type.
        /// </summary>
        public WxghModel SearchWxgh()
        {
            WxghModel model = null;
            DataSet ds_json = SearchSqlWithDataTable(SelectWxgh(), GetMyCon());
            for (int tab_index = 0; tab_index < ds_json.Tables.Count; tab_index++)
            {
                for (int i = 0; i < ds_json.Tables[tab_index].Rows.Count; i++)
                {
                    if (tab_index == 0)
                    {
                        model = new WxghModel()
                        {
                            Wxgh = ds_json.Tables[tab_index].Rows[i]["wxgh"],
                            DateTime = ds_json.Tables[tab_index].Rows[i]["dateTime"],
                        };
                    }
                }
            }
            return model;
        }

        private static string SelectJcdStr(string workNum, string workName)
        {
            // Both values are quote-escaped; the item name and the work number must match exactly.
            string str = string.Format("select 项目名称 from workzj where 项目名称 ='{0}' and 工号 ='{1}'", SqlText(workName), SqlText(workNum));
            return str;
        }

        private static string SelectSysCont()
        {
            // SelectFac is inserted without quotes, so the setting must be a numeric fac_id.
            return string.Format(@"select 工时项目.工时单价,洗车项目,洗车类别,洗车班组,洗车人 from 
                                   syscont left outer join 工时项目 on syscont.洗车类别 = 工时项目.类别 
                                   and syscont.洗车项目 = 工时项目.项目名称 and syscont.fac_id=工时项目.fac_id where syscont.fac_id ={0}", ConfigHelper.GetAppConfig("SelectFac"));
        }

        /// <summary>
        /// Returns "" when the camera gives no region, which skips all three updates, including the
        /// carinfo dates. Otherwise the first date becomes NowTime when FirstTime is empty, and the
        /// last date always becomes NowTime. All three rows are keyed by car_id.
        /// </summary>
        private static string UpdateCar(FYPlateCarSearchModel model, GYCameraTypeModel cameraModel)
        {
            if (string.IsNullOrEmpty(cameraModel.SyDq))
            {
                return "";
            }
            return string.Format(@"Update car set 地区='{0}' where car_id ='{1}'  
                                   Update carinfo set 初始日期='{2}',最后日期 ='{3}',里程 ='{4}',byrq='{5}' where car_id ='{1}'
                                   Update carxsz set 发证日期='{6}' where car_id ='{1}'  ",
                SqlText(cameraModel.SyDq), SqlText(model.CarId), SqlText(string.IsNullOrEmpty(model.FirstTime) ? model.NowTime : model.FirstTime),
                SqlText(model.NowTime), SqlText(model.Gls), SqlText(model.Byrq), SqlText(model.Fzrq));
        }

        /// <summary>
        /// The price fills both 金额 and 总价 with 工时数 1. The operator is the camera's Ywy when
        /// isAppointYwy, otherwise the model's SA. The date comes from the server's GETDATE.
        /// </summary>
        private static string InsertWorkZj(FYPlateCarSearchModel model, XcModel xcModel, GYCameraTypeModel cameraModel, bool isAppointYwy)
        {
            string str = string.Format(
                "INSERT INTO workzj(工号,项目名称,金额,承修班组,承修人,操作员,购货单位,车牌号,日期,总价,fac_id,工时数,故障现象,故障原因)  VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}',CONVERT(varchar,GETDATE(),120),'{8}','{9}',1,'','')",
                SqlText(model.WorkNumber), SqlText(xcModel.XcName), SqlText(Convert.ToString(xcModel.Xcdj)), SqlText(xcModel.Xcbz), SqlText(xcModel.Xcr), SqlText(isAppointYwy ? cameraModel.Ywy : model.SA),
                SqlText(model.CarUserName), SqlText(model.CarNumber), SqlText(Convert.ToString(xcModel.Xcdj)), SqlText(ConfigHelper.GetAppConfig("SelectFac")));
            // The car updates go before the insert so both run in the same UpdateOrInsSql batch
            // and transaction.
            return UpdateCar(model, cameraModel) + str;
        }


        /// <summary>
        /// Result of databaseStr; dataStr is the built connection string, and the fields stay null
        /// when no customer row is found.
        /// </summary>
        public class UserModel
        {

            public string khsjkm { get; set; }

            public string dataStr { get; set; }

            public string company { get; set; }

            public int lx { get; set; }
        }

        /// <summary>
        /// Answer from SelectJcd about whether the wash item is already on the order.
        /// </summary>
        public class JcdModel
        {
            public bool IsRecur { get; set; }

        }

        /// <summary>
        /// Xcdj is typed object but SelectXc stores ObjToStr text in it, so Convert.ToString in the
        /// builders sees a string.
        /// </summary>
        public class XcModel
        {
            public string XcName { get; set; }
            public string XcLb { get; set; }
            public string Xcbz { get; set; }
            public object Xcdj { get; set; }
            public string Xcr { get; set; }
        }

        /// <summary>
        /// IsInsert tells InsertJcdWxgh whether to insert today's first counter row or to update
        /// the existing one.
        /// </summary>
        public class WxghModel
        {
            public object Wxgh { get; set; }

            public object DateTime { get; set; }

            public bool IsInsert { get; set; }

        }

        /// <summary>
        /// isChange is true only when the batch reported more than zero affected rows.
        /// </summary>
        public class FYUpDateOrInsModel
        {
            public bool isChange { get; set; }

        }


        /// <summary>
        /// Test prefixes the push title with "推送测试 "; Formal adds nothing.
        /// </summary>
        public enum GYPushType
        {
            GYPushTypeTest,
            GYPushTypeFormal
        }

        /// <summary>
        /// Selects the "BOSS" or "SA" AppCode in PushToUser.
        /// </summary>
        public enum GYFyPushVerisonType
        {
            GYFyPushVerisonTypeBoss,
            GYFyPushVerisonTypeSA
        }

        public static string SelectWxgh()
        {
            // DateDiff in days equal to 0 matches only rows dated on the server's current day.
            string str = string.Format("select wxgh=wxgh+1,dateTime = 日期 from wxgh where DateDiff(dd,日期,getdate())=0");
            return str;
        }

        public static string UpdateWxgh()
        {
            // Advances the same today-only row that SelectWxgh read, so the number just used is
            // stored.
            string str = string.Format("Update wxgh set wxgh = wxgh+1 where DateDiff(dd,日期,getdate())=0");

            return str;
        }


        public static string InsertWxgh(WxghModel wxghModel)
        {
            // Used for the first order of a day, with Wxgh "1" and the model's NowTime as the
            // date.
            string str = string.Format("INSERT INTO wxgh(wxgh,日期) VALUES('{0}','{1}')", SqlText(Convert.ToString(wxghModel.Wxgh)), SqlText(Convert.ToString(wxghModel.DateTime)));
            return str;
        }


        public static string InsertJcd(FYPlateCarSearchModel model, XcModel xcModel, GYCameraTypeModel cameraModel, bool isAppointYwy)
        {
            // Inserts the jcd order with ZT 1, then dtjcd, then the workzj line, all under
            // model.WorkNumber. Xcdj is quoted as in workzj, so a missing price ('') still makes a
            // valid statement.
            string str = string.Format(
              @"INSERT INTO jcd(工号,车牌号,预计完工日,进厂日期,操作员,里程,维修类别,送修人,ZT,进厂方式,fac_id,cs_id,材料,其他,工时,总计,fac,验车人,验车日期,油箱) 
                                            VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','00000',0.00,0.00,'{11}',0.00,1,'','{12}','') ",
                SqlText(model.WorkNumber), SqlText(model.CarNumber), SqlText(model.NowTime), SqlText(model.NowTime), SqlText(isAppointYwy ? cameraModel.Ywy : model.SA), SqlText(model.Gls), SqlText(xcModel.XcLb),
                SqlText(model.SendPerson), "1", SqlText(model.InFacType), SqlText(model.FacID), SqlText(Convert.ToString(xcModel.Xcdj)),SqlText(model.NowTime));

            // 备注 reads "plate brand-model(category)", and 初审时间 and 付款方式 are left empty.
            string str2 = string.Format(
                @" INSERT INTO dtjcd(工号,备注,ZT,fac_id,初审时间,初审人,付款方式,客户确认,优惠方式,动态上报,hykh,hkyd) VALUES('{0}','{1}','{2}','{3}','','','','','','','{4}','{5}') ",
                SqlText(model.WorkNumber),
                SqlText(string.Format("{0} {1}-{2}({3})", model.CarNumber, model.LogMoel, model.CarMode, xcModel.XcLb)),
                "1",
                SqlText(model.FacID), SqlText(model.NowTime), SqlText(model.NowTime));
            // Order in the batch is jcd, dtjcd, then UpdateCar's statements, then workzj.
            return str + str2 + InsertWorkZj(model, xcModel, cameraModel, isAppointYwy);
        }

        public static string InsertCar(string carNumber)
        {
            // Calls the app_car procedure with the plate and three empty strings. ExecuteNonQuery
            // returns -1 when the procedure reports no row counts, and in that case isChange stays
            // false.
            return string.Format("exec app_car '{0}','{1}','{2}','{3}'", SqlText(carNumber), "", "", "");
        }

        public static string SelectCar(string carNumber)
        {
            // Used after InsertCar to read back the new car_id.
            return string.Format("select car_id from car where 车牌号 ='{0}'", SqlText(carNumber));
        }

        /// <summary>
        /// The work number is "3-" plus the yyMMdd of NowTime plus the counter padded to three
        /// digits. Counter 7 gives "3-&lt;yyMMdd&gt;-007", and 1234 stays "3-&lt;yyMMdd&gt;-1234".
        /// The model's WorkNumber is overwritten before the order SQL is built.
        /// </summary>
        public static WxghModel InsertJcdWxgh(GYUntil until, FYPlateCarSearchModel model, XcModel xcModel, GYCameraTypeModel cameraModel, bool isAppointYwy)
        {
            // Cars ordered at once on pool threads would read the same counter, so the counter is
            // read and moved up under one lock.
            lock (WxghLock)
            {
                // Read inside the lock, so two arrivals cannot take the same number.
                WxghModel wxghModel = until.SearchWxgh();

                if (wxghModel == null)
                {
                    //如果为空,插入一条数据
                    wxghModel = new WxghModel()
                    {
                        Wxgh = "1",
                        DateTime = model.NowTime,
                        IsInsert = true,
                    };
                    // Logs the number chosen for the first order of the day.
                    Console.WriteLine("wxghModel ={0}", wxghModel.Wxgh);
                }
                else
                {
                    //修改
                    wxghModel.IsInsert = false;
                }

                //DateTime初始化 
                DateTime zeroTime = Convert.ToDateTime(model.NowTime);
                // NowTime comes from CONVERT style 120 (yyyy-mm-dd hh:mi:ss), which
                // Convert.ToDateTime parses.
                string date = zeroTime.ToString("yyMMdd");
                // Convert.ToInt32 accepts both the database number from SearchWxgh and the string
                // "1" set above.
                model.WorkNumber = string.Format("3-{0}-{1:000}", date, Convert.ToInt32(wxghModel.Wxgh));
                string SqlStr = InsertJcd(model, xcModel, cameraModel, isAppointYwy);
                if (wxghModel.IsInsert)
                {
                    SqlStr += InsertWxgh(wxghModel);
                }
                else
                {
                    SqlStr += UpdateWxgh();
                }
                // The orders and the counter change run in one transaction, so a failing insert
                // rolls the counter back too.
                until.UpdateOrInsSql(SqlStr);
                return wxghModel;
            }
        }

        /// <summary>
        /// 车辆进厂时自动开单并推送消息
        /// </summary>
        /// <param name="model"></param>
        /// <param name="cameraModel"></param>
        /// <param name="isSendMessage"></param>
        public static async void SaveMyCarAndApnsPush(FYPlateCarSearchModel model, GYCameraTypeModel cameraModel, bool isSendMessage)
        {
            // The work runs on a pool thread and the caller does not wait; async void leaves it
            // nothing to await.
            await Task.Run(() =>
            {
                // Each setting is on only when it is exactly "1".
                var isAutoJcd = ConfigHelper.GetAppConfig("isAutoJcd").Equals("1");
                var isAutoNewJcd = ConfigHelper.GetAppConfig("isAutoNewJcd").Equals("1");
                var isAppointYwy = ConfigHelper.GetAppConfig("isAppointYwy").Equals("1");
                // Cleared only for a car already in the database on the wash or beauty path, which
                // suppresses the push for that car.
                bool isChangeCar = true;
                if (isAutoJcd)
                {
                    //这里判断是洗车还是维修 
                    if (cameraModel.RepairType.Equals("美容") || cameraModel.RepairType.Equals("洗车"))
                    {
                        GYUntil until = new GYUntil();


                        XcModel xcModel = until.SelectXc();
                        // A non-empty CarId means FYHardPlateResult found the car in the car
                        // table.
                        if (!string.IsNullOrEmpty(model.CarId))
                        {//已经进厂的车辆 
                            isChangeCar = false;
                            // Zt 1 or 2 adds a workzj line to the current work number, after
                            // checking that the same item is not already there. Zt 3 or 4 opens a
                            // new order with a new number. Any other Zt, or no wash settings for
                            // the fac (xcModel null), does nothing.
                            if (xcModel != null && (model.Zt == 1 || model.Zt == 2))
                            {
                                //约车进厂 进厂洗车  并且判断是否重复
                                JcdModel jcdModel = until.SelectJcd(model, xcModel.XcName);
                                // Skips the insert when the same item is already on this work
                                // number, so a repeated camera hit adds nothing.
                                if (!jcdModel.IsRecur)
                                {
                                    //insert进厂店
                                    FYUpDateOrInsModel upDateOrInsModel = until.UpdateOrInsSql(InsertWorkZj(model, xcModel, cameraModel, isAppointYwy));
                                    // Logs the item and whether the insert changed any rows.
                                    Console.WriteLine("jcdModel = {0},{1},{2}", jcdModel.IsRecur, xcModel.XcName, upDateOrInsModel.isChange);
                                }
                            }
                            else if (xcModel != null && (model.Zt == 3 || model.Zt == 4))
                            {
                                //进厂 订单洗车
                                InsertJcdWxgh(until, model, xcModel, cameraModel, isAppointYwy);
                            }
                        }
                        else
                        {
                            //没有进厂是车辆 isAutoNewJcd
                            isChangeCar = true;
                            // New cars get an order only with "isAutoNewJcd" on and wash settings
                            // present; otherwise they are only pushed.
                            if (isAutoNewJcd && xcModel != null)
                            {
                                //先插入car 
                                FYUpDateOrInsModel upDateOrInsModel = until.UpdateOrInsSql(InsertCar(model.CarNumber.Trim()));
                                // car_id is only read back when the procedure reported affected
                                // rows.
                                if (upDateOrInsModel.isChange)
                                {
                                    //查询返回
                                    DataSet ds_json = until.SearchSqlWithDataTable(SelectCar(model.CarNumber.Trim()), GetMyCon());
                                    for (int tab_index = 0; tab_index < ds_json.Tables.Count; tab_index++)
                                    {
                                        for (int i = 0; i < ds_json.Tables[tab_index].Rows.Count; i++)
                                        {
                                            if (tab_index == 0)
                                            {
                                                // Takes car_id from the last returned row; no row
                                                // leaves CarId empty and skips the order.
                                                model.CarId = ds_json.Tables[tab_index].Rows[i]["car_id"].ToString().Trim();
                                            }
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(model.CarId))
                                    {
                                        // The camera's Ywy becomes the order's SA.
                                        model.SA = cameraModel.Ywy;//解决自动进厂SA为0
                                        InsertJcdWxgh(until, model, xcModel, cameraModel, isAppointYwy);
                                    }
                                }
                            }

                        }
                    }
                }
                // Both operands are bool, so the non-short-circuit & gives the same result as &&.
                if (isSendMessage & isChangeCar)
                {
                    SendMessage(GYPushType.GYPushTypeFormal, model);
                }
            });
        }


      

        /// <summary>
        /// Runs the whole batch in one transaction. The affected count is the total across its
        /// statements, and any count above zero sets isChange. An execution error is logged and
        /// rolled back, leaving isChange false. Open sits outside the try, so a connection failure
        /// reaches the caller.
        /// </summary>
        public FYUpDateOrInsModel UpdateOrInsSql(string SqlStr)
        {
            FYUpDateOrInsModel model = new FYUpDateOrInsModel();


            SqlConnection myConn = new SqlConnection(GetMyCon());
            myConn.Open();
            SqlTransaction myTrans = myConn.BeginTransaction();
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = myConn;          //连接  
            myCommand.Transaction = myTrans;        //事务  
            try
            {
                myCommand.CommandText = SqlStr;
                int result = myCommand.ExecuteNonQuery();
                myTrans.Commit();
                if (result > 0)
                {
                    model.isChange = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("执行错误：" + e.Message);
                myTrans.Rollback();
            }
            finally
            {
                myConn.Close();
                myTrans.Dispose();
                myCommand.Dispose();
                myConn.Dispose();
            }

            return model;
        }

        /// <summary>
        /// Maps a few alias or variant brand spellings to the name used for logo files. Only exact
        /// keys match, and any other value is returned unchanged. The dictionary is rebuilt on
        /// every call.
        /// </summary>
        public static object backCarStr(object logo)
        {
            //判断是否夹含车标的字符
            Dictionary<object, object> strDic = new Dictionary<object, object>();
            strDic.Add("凌志", "雷克萨斯");
            strDic.Add("梅赛德", "奔驰");
            strDic.Add("梅赛德斯", "奔驰");
            strDic.Add("梅赛", "奔驰");
            strDic.Add("梅赛德斯-奔", "奔驰");
            strDic.Add("吉普", "JEEP");
            strDic.Add("BMW", "宝马");
            strDic.Add("BYD", "比亚迪");
            strDic.Add("MG", "名爵");
            strDic.Add("桑塔纳", "大众");
            strDic.Add("波罗", "大众");
            strDic.Add("polo", "大众");
            strDic.Add("标志", "标致");
            strDic.Add("雅阁", "本田");
            strDic.Add("福美来", "海马");
            strDic.Add("福美莱", "海马");
            strDic.Add("CC", "大众");
            strDic.Add("A3L", "奥迪");
            strDic.Add("A4L", "奥迪");
            strDic.Add("A5L", "奥迪");
            strDic.Add("A6L", "奥迪");
            strDic.Add("A8L", "奥迪");
            strDic.Add("凯宴", "保时捷");
            strDic.Add("卡宴", "保时捷");
            strDic.Add("福克斯", "福特");
            strDic.Add("普桑", "大众");
            strDic.Add("陆虎", "路虎");
            strDic.Add("佳乐", "起亚");
            if (strDic.Keys.Contains(logo))
            {
                var s = strDic[logo];
                // An empty mapped name would keep the original text.
                logo = (s.ToString().Length > 0) ? s : logo;
            }
            return logo;
        }


        /// <summary>
        /// Checks for a logo file under the given name first; if that request fails, it returns the
        /// URL built from the mapped name without checking it.
        /// </summary>
        public static object BackCarLogo(object logo)
        {
            if (RemoteFileExists(serverURL + @"carLogo/" + logo + ".jpg"))
            {
                return (serverURL + @"carLogo/" + logo + ".jpg");
            }
            else
            {
                return serverURL + @"carLogo/" + backCarStr(logo != null ? logo.ToString() : null) + ".jpg";
            }

        }



        /// <summary>
        /// Any response without an exception counts as existing. A WebException such as a 404 or
        /// any other exception gives false, and whatever response was obtained is closed in
        /// finally.
        /// </summary>
        private static bool RemoteFileExists(string fileUrl)
        {
            bool result = false;
            WebResponse response = null;
            try
            {
                WebRequest wr = WebRequest.Create(fileUrl);
                response = wr.GetResponse();
                // GetResponse either returns a response or throws, so reaching this line means
                // true.
                result = response != null;
            }
            catch (WebException e)
            {
                // The error response of a 404 still holds its connection until it is closed below.
                response = e.Response;
                result = false;
            }
            catch
            {
                result = false;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
            return result;
        }



        public static object UpDataImage(string file, string name)
        {
            // The image is sent as base64 text in the JSON body.
            string imgStr = FYApiServer.ImgToBase64String(file);
            //上传文件到图片服务器  
            string url = serverURL + "api/Upfile";
            Dictionary<string, object> postData = new Dictionary<string, object>();
            postData.Add("type", "jpg");
            postData.Add("data", imgStr);
            // The name is the current UTC Unix seconds followed by the given name, e.g.
            // "<seconds>A123", so repeated uploads for one plate get distinct names.
            postData.Add("name", GetTimeStamp() + name);
            // Returns the server's reply; SendMessage treats it as the picture URL.
            return FYHttpServer.SendPost(url, postData, "post");
        }

        public static string GetTimeStamp()
        {
            // Unlike the DateTime overload, this one uses the UTC clock.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }



        public static async void SendMessage(GYPushType gyPushType, object models)
        {

            // With "isUpload" not "1" it returns before starting any task, so nothing is uploaded
            // or pushed.
            var isUpload = ConfigHelper.GetAppConfig("isUpload").Equals("1");
            if (!isUpload) return;
            await Task.Run(() =>
            {


                // Only a FYPlateCarSearchModel is expected here.
                FYPlateCarSearchModel model = models as FYPlateCarSearchModel;

                isProduct = ConfigHelper.GetAppConfig("isTest").Equals("1") ? "false" : "true";


                List<string> mbidBoss = new List<string>();
                List<string> mbidSa = new List<string>();

                //进厂会给对应的服务经理发信息 客户经理 
                string displayUserManger = (model.UserManger.Trim().Length > 1) ? model.UserManger.Trim() : model.SA.Trim();

                // Every "管理" user goes to the boss list whatever its fac. "接待" users are kept only
                // when their FacId equals the car's FacID as integers, so "01" and "1" match.
                ArrayList arrayList = (ArrayList)FYApiServer.SearchPushUser();
                foreach (PushUserModel pushmodel in arrayList)
                {
                    if (pushmodel.Departments.Trim().Equals("管理"))
                    {
                        mbidBoss.Add(pushmodel.Mbid);
                    }
                    else if (pushmodel.Departments.Trim().Equals("接待"))
                    {
                        if (int.Parse(pushmodel.FacId) == int.Parse(model.FacID))
                        {
                            mbidSa.Add(pushmodel.Mbid);
                        }
                    }
                }
                //解决微信为空
                if (string.IsNullOrEmpty(model.WeChatUser))
                {
                    model.WeChatUser = "0";
                }
                else if (model.WeChatUser.Equals("NO"))
                {
                    model.WeChatUser = "0";

                }
                else
                {
                    model.WeChatUser = "1";
                }

                string picUrl = "";
                string path = model.Path;

                // The picture is only uploaded when there is a plate; otherwise PicUrl stays "".
                if (model.CarNumber != null && model.CarNumber.Length > 0)
                {
                    //传图片
                    picUrl = UpDataImage(path, model.CarNumber.Trim()).ToString();

                    // Strips the quotes from the server reply and wraps the result in one pair, so
                    // PicUrl is sent as a quoted string.
                    picUrl = picUrl.Replace("\"", "");

                    picUrl = "\"" + picUrl + "\"";

                }

                model.PicUrl = picUrl;

                // The boss push is sent even with an empty list, while the SA push needs at least
                // one recipient.
                PushToUser(gyPushType, GYFyPushVerisonType.GYFyPushVerisonTypeBoss, model, mbidBoss.ToArray());

                if (mbidSa.Count > 0)
                {
                    PushToUser(gyPushType, GYFyPushVerisonType.GYFyPushVerisonTypeSA, model, mbidSa.ToArray());
                }
            });
        }

        /// <summary>
        /// Posts one notice to api/BossPush for the given id list, e.g. a title of
        /// "&lt;company&gt;:❤ A123 进厂&lt;ComeInCompanyText&gt;" for a WeChat user. The model itself
        /// is serialized into TypeContent.
        /// </summary>
        public static void PushToUser(GYPushType gyPushType, GYFyPushVerisonType pushType, FYPlateCarSearchModel model,
            string[] boss_Array)
        {


            string sendText = "";
            if (gyPushType == GYPushType.GYPushTypeTest)
            {
                sendText = "推送测试 ";
            }



            string url = serverURL + "api/BossPush";


            Dictionary<string, object> postData = new Dictionary<string, object>();
            if (pushType == GYFyPushVerisonType.GYFyPushVerisonTypeBoss)
            {
                postData.Add("AppCode", "BOSS");
            }
            else
            {
                postData.Add("AppCode", "SA");
            }

            // The heart mark relies on WeChatUser having been normalized to "1" by SendMessage.
            string isWeChatUser = model.WeChatUser.Equals("1") ? "❤" : "";



            postData.Add("ValuesTag", FYHttpServer.Serialize(boss_Array));
            postData.Add("Title", sendText + ConfigHelper.GetAppConfig("company") + ":" + isWeChatUser + " " + model.CarNumber.Trim() + " 进厂" + model.ComeInCompanyText);

            postData.Add("SubTitle", string.Format("时间:{0}", model.NowTime));
            // BackCarLogo makes a web request for each push to choose the icon URL.
            postData.Add("IconImageUrl", BackCarLogo(model.LogMoel));
      
            postData.Add("ImageUrl", model.PicUrl);

            // New customers get a short fixed text. Others get owner, brand-model, unit, the
            // customer manager (or the SA when the manager name is one character or less), the
            // open issue and a completeness score out of 9.
            postData.Add("MesContent",
                model.IsNewUser.Equals("1")
                    ? "新客户进厂"
                    : string.Format("车主:{0},品牌型号:{1}-{2},单位:{3},{4},遗留问题:{5},资料完整度:{6}/9",
                        model.CarContentName.Trim(), model.LogMoel.Trim(),
                        model.CarMode.Trim(), model.CarUserName.Trim(),
                        (model.UserManger.Trim().Length > 1) ?
                            "客服经理:" + model.UserManger.Trim() :
                            "服务顾问:" + model.SA.Trim()
                            , model.HistoryQue.Trim(),
                        model.MeansCompletepercentage.Trim()));


            postData.Add("Type", "Plate"); //发模板

            postData.Add("ContentStyle", "JSON");
            postData.Add("isProduction", isProduct);

            // Path is cleared on the shared model before serializing, so the local file path is
            // not sent; the later SA push sees it already cleared.
            model.Path = "";
            string typeContent = FYHttpServer.Serialize(new ArrayList() { model });
            postData.Add("TypeContent", typeContent);

            string str = FYHttpServer.SendPost(url, postData, "post");
            Console.WriteLine("str = " + str);
            Console.WriteLine("boss_Array = " + FYHttpServer.Serialize(boss_Array));
        }

        /// <summary>
        /// Looks up the customer code in Appuserset over the connection from the decrypted "fyCon"
        /// setting. It builds a SQL Server connection string from the row, stores it encrypted as
        /// "myCon", and reads it back into mycon. Each column is cast directly, so those columns
        /// must be non-null and of the cast types.
        /// </summary>
        public object databaseStr(string customerCode)
        {
            string str = "";

            UserModel userModel = new UserModel();

            string sqlStr = string.Format("Select * from Appuserset where khbm = '{0}'", SqlText(customerCode));



            //解密数据库
            GYEncryptHelper encryptHelper = new GYEncryptHelper();
            string encryptCon = encryptHelper.DecryptString(ConfigHelper.GetAppConfig("fyCon"), encryptHelper.EncryptKeyStr, encryptHelper.EncryptIVStr);
            DataSet ds_json = SearchSqlWithDataTable(sqlStr, encryptCon);

            for (int tab_index = 0; tab_index < ds_json.Tables.Count; tab_index++)
            {
                for (int i = 0; i < ds_json.Tables[tab_index].Rows.Count; i++)
                {
                    if (tab_index == 0)
                    {

                        RepairModel model = new RepairModel()
                        {
                            Uid = (int)ds_json.Tables[tab_index].Rows[i]["khid"],
                            UName = ((string)ds_json.Tables[tab_index].Rows[i]["khname"]).Trim(),
                            Uip = ((string)ds_json.Tables[tab_index].Rows[i]["khdbdz"]).Trim(),
                            UdbName = ((string)ds_json.Tables[tab_index].Rows[i]["khsjkm"]).Trim(),
                            UlogName = ((string)ds_json.Tables[tab_index].Rows[i]["khdlm"]).Trim(),
                            UlogPassWord = ((string)ds_json.Tables[tab_index].Rows[i]["khmm"]).Trim(),
                            Khbm = ((string)ds_json.Tables[tab_index].Rows[i]["khbm"]).Trim(),
                            Utime = GetTimeStamp((DateTime)ds_json.Tables[tab_index].Rows[i]["khyxq"]),
                            Uport = ((string)ds_json.Tables[tab_index].Rows[i]["khdbdk"]).Trim(),
                        };

                        str = string.Format("server={0},{1};uid={2};pwd={3};database={4}", model.Uip, model.Uport, model.UlogName, model.UlogPassWord, model.UdbName);
                        userModel.dataStr = str;
                        userModel.company = model.UName;
                        userModel.khsjkm = model.UdbName;
                        userModel.lx = (int)ds_json.Tables[tab_index].Rows[i]["lx"];
                    }
                }
            }


            //连接字符串为空时不需要重新写入
            if (str.Length > 0)
            {

                string myconEncryptStr = encryptHelper.EncryptString(str, encryptHelper.EncryptKeyStr, encryptHelper.EncryptIVStr);
                Console.WriteLine("myCon 加密后:" + myconEncryptStr);
                //写入配置文件
                ConfigHelper.UpdateAppConfig("myCon", myconEncryptStr);
                // Reading the setting back and decrypting it yields the same str just built; later
                // GetMyCon calls pick it up.
                mycon = encryptHelper.DecryptString(ConfigHelper.GetAppConfig("myCon"), encryptHelper.EncryptKeyStr, encryptHelper.EncryptIVStr);
            }
            return userModel;
        }


        /// <summary>
        /// One Appuserset row as read by databaseStr; Utime holds khyxq as Unix seconds text, and
        /// Xzl and lx are not filled there.
        /// </summary>
        public class RepairModel
        {


            /// <summary>
            /// UID
            /// </summary>
            public int Uid { get; set; }
            /// <summary>
            /// UName
            /// </summary>
            public string UName { get; set; }
            /// <summary>
            /// Uip
            /// </summary>
            public string Uip { get; set; }
            /// <summary>
            /// UdbName
            /// </summary>
            public string UdbName { get; set; }
            /// <summary>
            /// UlogName
            /// </summary>
            public string UlogName { get; set; }
            /// <summary>
            /// UlogPassWord
            /// </summary>
            public string UlogPassWord { get; set; }
            /// <summary>
            /// Utime
            /// </summary>
            public string Utime { get; set; }
            /// <summary>
            /// Uport
            /// </summary>
            public string Uport { get; set; }

            /// <summary>
            /// 限制词
            /// </summary>
            public string Xzl { get; set; }

            public string Khbm { get; set; }


            public int lx { get; set; }

        }

    }


}
