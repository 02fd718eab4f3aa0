namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// LoginMsg.Usertype values.
    /// </summary>
    public static class LoginUserType
    {
        public const int Normal = 1;

        public const int Admin = 2;

        public const int PersonandCompany = 3;
    }
}
