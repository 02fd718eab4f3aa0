// Stand-in for Rebex.Net.HttpRequest: one HTTP or HTTPS request, made through the HttpWebRequest its
// creator opens; the response is the framework's WebResponse.
using System;
using System.IO;
using System.Net;

namespace Rebex.Net
{
    public class HttpRequest
    {
        private readonly HttpWebRequest request;

        public HttpRequest(Uri uri, HttpRequestCreator creator)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            if (creator == null)
            {
                throw new ArgumentNullException(nameof(creator));
            }
            request = creator.Open(uri);
        }

        /// <summary>In milliseconds.</summary>
        public int Timeout
        {
            get { return request.Timeout; }
            set { request.Timeout = value; }
        }

        public string Method
        {
            get { return request.Method; }
            set { request.Method = value; }
        }

        public string ContentType
        {
            get { return request.ContentType; }
            set { request.ContentType = value; }
        }

        public long ContentLength
        {
            get { return request.ContentLength; }
            set { request.ContentLength = value; }
        }

        public Stream GetRequestStream()
        {
            return request.GetRequestStream();
        }

        public WebResponse GetResponse()
        {
            return request.GetResponse();
        }
    }
}
