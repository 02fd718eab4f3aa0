/*
 * Holds the PipeLineName static readonly string and NsrsbhModel, a type with a single public field
 * named nsrsbh.
 */
namespace peldavik.windows.dzfp.Contract.Models.GetTokenModel
{
    public static class YYEinviocePipeLineServer
    {
        public static readonly string PipeLineName = "YYEinvioceGetTokenPipeLine";
    }

    public class NsrsbhModel
    {
        public string nsrsbh;
    }
}
