namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// What the login form hands to its worker.
    /// </summary>
    public class LoginInfoParameters
    {
        public string UserCode { get; set; }

        public string Password { get; set; }

        public string DefaultPassword { get; set; }

        public bool rememberUserCode { get; set; }

        public bool rememberPassword { get; set; }
    }
}
