namespace peldavik.windows.dzfp.Contract.Models.GetTokenModel
{
    /// <summary>
    /// The caller picks T when deserializing, and it must match ResponseType.
    /// </summary>
    public class Response<T>
    {
        /// <summary>
        /// 响应类型
        /// </summary>
        public string ResponseType { get; set; }

        /// <summary>
        /// 响应结果
        /// </summary>
        public T ResponseData { get; set; }
    }
}
