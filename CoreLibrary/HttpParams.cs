/*
 * Describes a request for NetworkToolsAsync.HttpRequestEx and the reply that comes back: its
 * status code, body and cookies.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace CoreLibrary
{
    public enum HttpMethod
    {
        Get,
        Post
    }

    /// <summary>
    /// What NetworkToolsAsync.HttpRequestEx sends: a JSON POST unless set otherwise.
    /// </summary>
    public class HttpParams
    {
        public string Url { get; set; }
        public CookieContainer Cookie { get; set; }
        public string Data { get; set; }
        /// <summary>
        /// A new request is sent as JSON by POST unless these two properties are changed, so a GET
        /// must set MethodHttp.
        /// </summary>
        public bool IsJson { get; set; } = true;
        public HttpMethod MethodHttp { get; set; } = HttpMethod.Post;
        public string UserAgent { get; set; }
        public bool UseTls { get; set; }
        public List<Tuple<string, string>> Headers { get; set; }
        public bool IsMultiPart { get; set; }
        public string MultiPartBoundary { get; set; }
        public byte[] MultiPartData { get; set; }
        public bool ThrowHttpCodeExc { get; set; }
    }

    public class HttpReturn
    {
        /// <summary>
        /// PartsTraderAuth.CheckAuth treats only 200 here as a successful sign-in.
        /// </summary>
        public int RespCode { get; set; }
        public string Body { get; set; }
        public CookieContainer Cookie { get; set; }
    }
}
