/*
 * Three string fields, fphm, fpdm and fphmEnd, nested inside PreviewTransferDto.
 */
namespace peldavik.windows.dzfp.Contract.Models.PreviewFPMdoel
{
    public class PreviewTransferItemDto
    {
        public string fphm { get; set; }
        public string fpdm { get; set; }
        public string fphmEnd { get; set; }

    }
}
