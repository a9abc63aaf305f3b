-- The shop's SQL Server tables and columns that GYUntil's SQL names, and the procedure app_car.
-- The central database holds Appuserset; a shop database holds the rest.
CREATE TABLE Appuserset(khid int, khname nvarchar(50), khdbdz nvarchar(50), khsjkm nvarchar(50), khdlm nvarchar(50),
    khmm nvarchar(50), khbm nvarchar(20), khyxq datetime, khdbdk nvarchar(10), lx int)
CREATE TABLE fac(fac_id int, 公司代码 nvarchar(20))
CREATE TABLE car(car_id int identity(1,1), 车牌号 nvarchar(20), 型号 nvarchar(50), 车辆单位 nvarchar(100), 地区 nvarchar(50),
    品牌 nvarchar(50), 车身颜色 nvarchar(20), 车辆分类 nvarchar(20), 客户经理 nvarchar(20))
CREATE TABLE carinfo(car_id int, 车牌号 nvarchar(20), 客户关系 nvarchar(20), 初始日期 datetime, 最后日期 datetime, byrq datetime,
    联系人 nvarchar(50), openid nvarchar(50), 里程 nvarchar(20))
CREATE TABLE carxsz(car_id int, 车牌号 nvarchar(20), 车辆类型 nvarchar(20), 车主 nvarchar(100), 发动机号 nvarchar(50),
    车架号 nvarchar(50), 厂牌型号 nvarchar(50), 登记日期 nvarchar(20), 总质量 nvarchar(20), 发证日期 datetime, 住址 nvarchar(200))
CREATE TABLE jcd(工号 nvarchar(20), 车牌号 nvarchar(20), 预计完工日 datetime, 进厂日期 datetime, 操作员 nvarchar(20),
    里程 nvarchar(20), 维修类别 nvarchar(20), 送修人 nvarchar(50), zt int, 进厂方式 nvarchar(20), fac_id int, cs_id nvarchar(20),
    材料 float, 其他 float, 工时 float, 总计 float, fac int, 验车人 nvarchar(20), 验车日期 datetime, 油箱 nvarchar(20))
CREATE TABLE dtjcd(工号 nvarchar(20), 备注 nvarchar(200), zt int, fac_id int, 初审时间 datetime, 初审人 nvarchar(20),
    付款方式 nvarchar(20), 客户确认 nvarchar(20), 优惠方式 nvarchar(20), 动态上报 nvarchar(20), hykh nvarchar(30), hkyd nvarchar(30))
CREATE TABLE workzj(工号 nvarchar(20), 项目名称 nvarchar(50), 金额 float, 承修班组 nvarchar(20), 承修人 nvarchar(20),
    操作员 nvarchar(20), 购货单位 nvarchar(100), 车牌号 nvarchar(20), 日期 datetime, 总价 float, fac_id int, 工时数 float,
    故障现象 nvarchar(200), 故障原因 nvarchar(200))
CREATE TABLE ylwt(车牌号 nvarchar(20), 主题 nvarchar(200), 创建人 nvarchar(20), ok int, 创建日期 datetime)
CREATE TABLE syscont(fac_id int, 洗车项目 nvarchar(50), 洗车类别 nvarchar(20), 洗车班组 nvarchar(20), 洗车人 nvarchar(20))
CREATE TABLE 工时项目(fac_id int, 类别 nvarchar(20), 项目名称 nvarchar(50), 工时单价 float)
CREATE TABLE wxgh(wxgh int, 日期 datetime)
GO
-- Creates the car for a plate, with its carinfo and carxsz rows.
CREATE PROCEDURE app_car @车牌号 nvarchar(20), @品牌 nvarchar(50), @型号 nvarchar(50), @车辆单位 nvarchar(100)
AS
INSERT INTO car(车牌号, 品牌, 型号, 车辆单位) VALUES(@车牌号, @品牌, @型号, @车辆单位)
INSERT INTO carinfo(car_id, 车牌号, 初始日期) VALUES((SELECT MAX(car_id) FROM car WHERE 车牌号 = @车牌号), @车牌号, GETDATE())
INSERT INTO carxsz(car_id, 车牌号) VALUES((SELECT MAX(car_id) FROM car WHERE 车牌号 = @车牌号), @车牌号)
GO
