/*
 * Result shape with code, msg and datas, all strings. Any structured content in datas must be
 * parsed separately.
 */
namespace peldavik.windows.dzfp.Contract.Models.PreviewFPMdoel
{
    public class PreviewResult
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string datas { get; set; }
    }
}
