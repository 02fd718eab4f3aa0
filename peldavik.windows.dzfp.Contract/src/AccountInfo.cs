namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 保存的登录账号 (AccountInfo.json), the password as TextUtil.EncryptText gave it.
    /// </summary>
    public class AccountInfo
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
