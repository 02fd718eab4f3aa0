using System;

namespace peldavik.windows.dzfp.Contract.MyException
{
    /// <summary>
    /// The device's queue already has a consumer: another assistant serves this device.
    /// </summary>
    public class WhenConsumerExistExcepiotn : Exception
    {
        public WhenConsumerExistExcepiotn(string message) : base(message)
        {
        }
    }
}
