/*
 * Wraps a typed payload and its Context for JSON exchange. The constructor fills Data with an
 * empty instance, so a new message never starts with null data.
 */
using Newtonsoft.Json;
using System;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.Net.IM
{
    public class HTTPFormRequestMsg : Message<MessageData.FormRequest>
    {
    }

    public class Message<TMessageDataType> : IMessageObj
    {
        public Message()
        {
            if (typeof(TMessageDataType) == typeof(String))
            {
                // String has no parameterless constructor, so the (char, int) overload repeats
                // '\0' zero times, giving an empty string.
                Data = (TMessageDataType)Activator.CreateInstance(Type.GetType("System.String"), new Object[] { '\0', 0 });
            }
            else
            {
                Data = Activator.CreateInstance<TMessageDataType>();
            }
        }

        [JsonProperty("context")]
        public Context Context { get; set; }

        [JsonProperty("data")]
        public TMessageDataType Data { get; set; }

        /// <summary>
        /// Throws while Context is unset, because the constructor leaves it null.
        /// </summary>
        [JsonIgnore]
        public string MessageType => Context.Type;
    }
}
