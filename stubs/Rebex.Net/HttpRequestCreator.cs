// Stand-in for Rebex.Net.HttpRequestCreator: opens the connections HttpRequest sends over, here with
// the framework's own HttpWebRequest (and so its ServicePointManager settings).
using System;
using System.Net;

namespace Rebex.Net
{
    public class HttpRequestCreator
    {
        internal HttpWebRequest Open(Uri uri)
        {
            return (HttpWebRequest)WebRequest.Create(uri);
        }
    }
}
