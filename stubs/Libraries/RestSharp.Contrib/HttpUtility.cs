// Stand-in for RestSharp.Contrib.HttpUtility (RestSharp): HTML decoding, handed on to .NET's own WebUtility.
namespace RestSharp.Contrib
{
    public static class HttpUtility
    {
        public static string HtmlDecode(string s)
        {
            return System.Net.WebUtility.HtmlDecode(s);
        }
    }
}
