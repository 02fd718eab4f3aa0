// Stand-in for YYTC.TaxBase.InvSimpleDetail: the first invoice not yet uploaded.
using System;

namespace YYTC.TaxBase
{
    public class InvSimpleDetail
    {
        public string Index;
        public DateTime OffTime;
        public string TypeCode;
        public uint InvNo;
    }
}
