namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// The platform's answer with the tax bureau's signing key.
    /// </summary>
    public class SignKeyResult
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string datas { get; set; }
    }
}
