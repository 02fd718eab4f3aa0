using System;

namespace EVNOLIO {
    /// <summary>
    /// The device step succeeded but the tax software's database step did not; Fp is the invoice
    /// the device produced.
    /// </summary>
    public class DataBaseException : Exception {
        public Print.Fpxx Fp;

        public DataBaseException(string message, Print.Fpxx fp) : base(message) {
            Fp = fp;
        }
    }
}
