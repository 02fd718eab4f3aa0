namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 回传消息: a result sent back to the platform, kept in the local store by its request serial
    /// with the message and whether it arrived.
    /// </summary>
    public class InvoiceReturn
    {
        public string Fpqqlsh { get; set; }

        public string MqMessage { get; set; }

        public string Status { get; set; }

        public string Ts { get; set; }
    }
}
