/*
 * One preview entry: a code, an errmsg and fplx, plus one PreviewTransferItemDto and a list of
 * them. Both item members are null on a new instance.
 */
namespace peldavik.windows.dzfp.Contract.Models.PreviewFPMdoel
{
    public class PreviewTransferDto
    {
        public string code { get; set; }
        public string errmsg { get; set; }
        public string fplx { get; set; }
        public PreviewTransferItemDto previewTransferItemDto { get; set; }
        public System.Collections.Generic.List<PreviewTransferItemDto> previewTransferItemDtoList { get; set; }
    }
}
