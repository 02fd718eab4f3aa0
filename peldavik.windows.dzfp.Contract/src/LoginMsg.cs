/*
 * Login payload serialized with Json.NET. Account, Password, Srcapp, Usertype and IsHashed map to
 * lowercase JSON keys, and IsHashed is written as hasHashed. A new instance starts with IsHashed
 * set to IS_HASHED_TRUE and Usertype set to 1, so unless a caller changes them the message reports
 * the password as hashed.
 */
using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Contract.Models
{
    public class LoginMsg
    {
        /// <summary>
        /// These are public static fields rather than constants, so they can be reassigned. The
        /// constructor copies whatever IS_HASHED_TRUE holds at the moment of construction.
        /// </summary>
        public static string IS_HASHED_TRUE = "Y";
        public static string IS_HASHED_FALSE = "N";

        private string _account;

        [JsonProperty(PropertyName = "account")]
        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }

        private string _password;

        [JsonProperty(PropertyName = "password")]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        private string _srcapp;

        [JsonProperty(PropertyName = "srcapp")]
        public string Srcapp
        {
            get { return _srcapp; }
            set { _srcapp = value; }
        }

        private string _passwordIsHashed;

        private int _usertype = 1;
        [JsonProperty(PropertyName = "usertype")]
        public int Usertype
        {
            get { return _usertype; }
            set { _usertype = value; }
        }

        [JsonProperty(PropertyName = "hasHashed")]
        public string IsHashed
        {
            get { return _passwordIsHashed; }
            set { _passwordIsHashed = value; }
        }

        public LoginMsg()
        {
            _passwordIsHashed = IS_HASHED_TRUE;
        }
    }
}
