namespace EVNOLIO {
    /// <summary>
    /// 主管税务机关
    /// </summary>
    public class Swjg {
        public string DM; //税务机关代码
        public string MC; //税务机关名称
    }
}
