/*
 * Extends WebClient so HTTP requests share cookies through a caller-supplied CookieContainer. The
 * overridden request hook attaches the container. Both response hooks add received cookies back
 * into it, so later calls, and other clients given the same container, send them.
 */
namespace CoreLibrary
{
    using System;
    using System.Net;

    public class WebClientEx : WebClient
    {
        /// <summary>
        /// The container is owned by the caller and may be null. When it is null, requests and
        /// responses pass through unchanged.
        /// </summary>
        private readonly CookieContainer _cookies;

        public WebClientEx(CookieContainer cookies)
        {
            _cookies = cookies;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var req = base.GetWebRequest(address);
            var reqHttp = req as HttpWebRequest;
            // Requests for non-HTTP schemes are returned as created, without cookies.
            if (reqHttp != null)
            {
                if (_cookies != null)
                {
                    reqHttp.CookieContainer = _cookies;
                }
            }
            return req;
        }

        /// <summary>
        /// Both the asynchronous and synchronous response paths must read cookies, or one of them
        /// would drop session state.
        /// </summary>
        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            var res = base.GetWebResponse(request, result);
            ReadCookies(res);
            return res;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            var res = base.GetWebResponse(request);
            ReadCookies(res);
            return res;
        }

        private void ReadCookies(WebResponse r)
        {
            var resp = r as HttpWebResponse;
            if (resp != null)
            {
                var cookies = resp.Cookies;
                if (_cookies != null)
                {
                    _cookies.Add(cookies);
                }
            }
        }
    }
}
