/*
 * Holds a device-reported code and number pair plus EndNum, and normalises them on assignment.
 * InvTypeCode is left-padded with zeros to 10 or 12 characters and InvNum to 8, while null or
 * empty values are stored as given.
 */
namespace peldavik.windows.dzfp.TaxDevice
{
    public struct CurrentFPDMHM
    {
        private string _fpdm;

        private string _fphm;

        public string InvTypeCode
        {
            get { return _fpdm; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Example: "123" becomes "0000000123", an 11-character value gains one leading
                    // zero to reach 12, and anything over 12 is kept unchanged.
                    if (value.Length <= 10)
                    {
                        _fpdm = value.PadLeft(10, '0');
                    }
                    else if (value.Length <= 12)
                    {
                        _fpdm = value.PadLeft(12, '0');
                    }
                    else { _fpdm = value; }
                }
                else
                {
                    _fpdm = value;
                }
            }
        }

        public string InvNum
        {
            get { return _fphm; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // PadLeft never shortens, so a value of 8 or more characters is stored whole.
                    _fphm = value.PadLeft(8, '0');
                }
                else
                {
                    _fphm = value;
                }
            }
        }


        public string EndNum { get; set; }
    }
}
