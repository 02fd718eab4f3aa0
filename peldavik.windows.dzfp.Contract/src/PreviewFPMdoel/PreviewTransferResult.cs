/*
 * Top-level preview payload: nsrsbh, orgcode and type strings, plus a list of PreviewTransferDto
 * entries, each of which holds its own item list.
 */
using System.Collections.Generic;

namespace peldavik.windows.dzfp.Contract.Models.PreviewFPMdoel
{
    public class PreviewTransferResult
    {
        public string nsrsbh { get; set; }
        public string orgcode { get; set; }
        public string type { get; set; }
        public List<PreviewTransferDto> previewTransferDtoList { get; set; }
    }
}
