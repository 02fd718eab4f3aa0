namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 发票卷: invoice code, first number and how many numbers it holds.
    /// </summary>
    public class FPVolumeInfo
    {
        public string Fpdm { get; set; }

        public string Fphm { get; set; }

        public int Number { get; set; }
    }
}
