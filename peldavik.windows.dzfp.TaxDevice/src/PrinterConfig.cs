/*
 * Holds one printer's name with its top and left margins as floats; only the name has custom
 * handling.
 */
namespace peldavik.windows.dzfp.TaxDevice
{
    using Models;
    using Enums;
    using peldavik.windows.dzfp.Contract;

    public class PrinterConfig
    {
        private string _printerName;
        /// <summary>
        /// 打印纸名
        /// </summary>
        public string PrinterName
        {
            get { return _printerName; }
            set
            {
                // Null is stored as an empty string, so after any assignment the getter returns a
                // non-null value; a name that was never set still reads as null.
                if (value == null)
                {
                    this._printerName = string.Empty;
                    return;
                }
                this._printerName = value;
            }
           
        }

        /// <summary>
        ///     顶边距
        /// </summary>
        public float TopMargin { get; set; }

        /// <summary>
        ///     左边距
        /// </summary>
        public float LeftMargin { get; set; }
    }
}
