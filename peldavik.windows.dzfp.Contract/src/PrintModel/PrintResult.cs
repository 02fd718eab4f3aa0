/*
 * Print outcome: code, msg and status strings, a list of EnvoiceHis fpDm/fpHm pairs, and corpid
 * and fpqqlsh.
 */
using System.Collections.Generic;

namespace peldavik.windows.dzfp.Contract.Models.PrintModel
{
    public class PrintResult
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string status { get; set; }

        public List<EnvoiceHis> list { get; set; }

        public string corpid { get; set; }

        public string fpqqlsh { get; set; }

    }
}
