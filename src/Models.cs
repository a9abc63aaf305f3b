namespace VzClientSDKDemo
{
    /// <summary>
    /// What a push shows of a car at the gate.
    /// </summary>
    public class FYPlateBaseModel
    {
        public string CarNumber { get; set; }
        public string CarMode { get; set; }
        public string Address { get; set; }
        public string CarUserName { get; set; }
        public string CarType { get; set; }
        public string LogMoel { get; set; }
        public string CarColor { get; set; }
        public string UserRelShip { get; set; }
        public string CarContentName { get; set; }
        public string SA { get; set; }
        public string UserManger { get; set; }
        public string WeChatUser { get; set; }
        public string NowTime { get; set; }
        public string HistoryQue { get; set; }
        public string MeansCompletepercentage { get; set; }
        public string FacID { get; set; }
        public string IsNewUser { get; set; }
        public string FromCompany { get; set; }
        public string ComeInCompanyText { get; set; }
        public string PicUrl { get; set; }
        public string Path { get; set; }
    }

    /// <summary>
    /// A plate lookup: the push fields and the visit data the work order needs.
    /// </summary>
    public class FYPlateCarSearchModel : FYPlateBaseModel
    {
        public string WorkNumber { get; set; }
        public int Zt { get; set; }
        public string CarId { get; set; }
        public string Gls { get; set; }
        public string InFacType { get; set; }
        public string SendPerson { get; set; }
        public string FirstTime { get; set; }
        public string EndTime { get; set; }
        public string Byrq { get; set; }
        public string Fzrq { get; set; }
    }

    /// <summary>
    /// Settings of a gate camera: its lane's repair type, its advisor and its region.
    /// </summary>
    public class GYCameraTypeModel
    {
        public string RepairType { get; set; }
        public string Ywy { get; set; }
        public string SyDq { get; set; }
    }

    public class PushUserModel
    {
        public string Departments { get; set; }
        public string Mbid { get; set; }
        public string FacId { get; set; }
    }
}
