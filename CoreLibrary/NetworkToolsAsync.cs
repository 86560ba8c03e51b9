using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace CoreLibrary
{
    [Obfuscation(Exclude = false, Feature = "-rename;-ref proxy")]
    public class NetworkToolsAsync
    {
        /// <summary>
        /// Downloads a file from the URL given to a local path
        /// </summary>
        /// <param name="url">URL of the file</param>
        /// <param name="filePath">Where to store the file</param>
        /// <param name="cookies">Optional, which cookies to pass</param>
        /// <returns></returns>
        public static async Task DownloadFile(string url, string filePath, CookieContainer cookies = null)
        {
            // First attempt without a proxy
            bool exceptionCaught;
            // The direct attempt swallows every error; the proxy retry below lets its own
            // exception reach the caller.
            try
            {
                using (var webClient = new WebClientEx(cookies))
                {
                    // null bypasses the system proxy; the retry keeps WebClient's default proxy.
                    webClient.Proxy = null;

                    await webClient.DownloadFileTaskAsync(new Uri(url), filePath);
                }
                exceptionCaught = false;
            }
            catch (Exception)
            {
                exceptionCaught = true;
            }

            if (!exceptionCaught)
                return;
            
            // In case the first attempt failed, retry with the default proxy
            using (var webClient = new WebClientEx(cookies))
            {
                await webClient.DownloadFileTaskAsync(new Uri(url), filePath);
            }
        }

        /// <summary>
        /// Downloads a file from the URL given to a memory stream
        /// </summary>
        /// <param name="url">URL of the file</param>
        /// <param name="cookies">Optional, which cookies to pass</param>
        /// <param name="userAgent">Optional, which User Agent to pass</param>
        /// <returns>Binary content in the form of a MemoryStream</returns>
        public static async Task<MemoryStream> DownloadStream(string url, CookieContainer cookies = null, string userAgent = null)
        {
            byte[] content;

            // First attempt without a proxy
            bool exceptionCaught;
            try
            {
                using (var webClient = new WebClientEx(cookies))
                {
                    webClient.Proxy = null;
                    // The user agent is set on both attempts.
                    if (!string.IsNullOrEmpty(userAgent))
                        webClient.Headers.Add("user-agent", userAgent);

                    content = await webClient.DownloadDataTaskAsync(new Uri(url));
                }

                exceptionCaught = false;
            }
            catch (Exception)
            {
                content = null;
                exceptionCaught = true;
            }

            // content is non-null here only when the first attempt succeeded.
            if (!exceptionCaught)
                return new MemoryStream(content);

            // In case the first attempt failed, retry with the default proxy
            using (var webClient = new WebClientEx(cookies))
            {
                if (!string.IsNullOrEmpty(userAgent))
                    webClient.Headers.Add("user-agent", userAgent);

                content = await webClient.DownloadDataTaskAsync(new Uri(url));
            }

            // The stream wraps the downloaded bytes and starts at position 0.
            return new MemoryStream(content);
        }

        // ReSharper disable once FunctionComplexityOverflow
        /// <summary>
        /// General request method
        /// </summary>
        /// <param name="url">URL of the request (required)</param>
        /// <param name="cookies">Cookies to save/use, can be null</param>
        /// <param name="userAgent">UserAgent to use or use the default, can be null</param>
        /// <param name="useTls">Whether you want to use TLS security</param>
        /// <returns>The HttpReturn object, containing response code, body and cookies</returns>
        public static async Task<HttpReturn> HttpGet(string url, CookieContainer cookies = null, string userAgent = null, bool useTls = false)
        {
            // A GET never writes a body, so Data stays unset.
            var request = new HttpParams
            {
                Url = url,
                Cookie = cookies,
                // Make this a GET request
                MethodHttp = HttpMethod.Get,
                UserAgent = userAgent,
                UseTls = useTls
            };

            return await HttpRequestEx(request);
        }

        // ReSharper disable once FunctionComplexityOverflow
        /// <summary>
        /// General request method
        /// </summary>
        /// <param name="url">URL of the request (required)</param>
        /// <param name="data">POST data of the request (required)</param>
        /// <param name="cookies">Cookies to save/use, can be null</param>
        /// <param name="userAgent">UserAgent to use or use the default, can be null</param>
        /// <param name="useTls">Whether you want to use TLS security</param>
        /// <returns>The HttpReturn object, containing response code, body and cookies</returns>
        public static async Task<HttpReturn> HttpPost(string url, string data, CookieContainer cookies = null, string userAgent = null, bool useTls = false)
        {
            // IsJson false sends Data as form-urlencoded; the caller encodes it, e.g. with
            // DictionaryToUrl.
            var request = new HttpParams
            {
                Url = url,
                Data = data,
                Cookie = cookies,
                UserAgent = userAgent,
                IsJson = false,
                UseTls = useTls
            };

            return await HttpRequestEx(request);
        }

        /// <summary>
        /// POST the given data and return the response body
        /// </summary>
        /// <param name="url">URL of the request (required)</param>
        /// <param name="data">Post data (required)</param>
        /// <returns>The actual response (HTML could be encapsulated into <string></string> </returns>
        public static async Task<string> HttpPostJson(string url, string data)
        {
            var request = new HttpParams
            {
                Url = url,
                Data = data
            };

            // The status code is dropped, so an HTTP error page comes back as the body.
            return (await HttpRequestEx(request)).Body;
        }

        // ReSharper disable once FunctionComplexityOverflow
        /// <summary>
        /// Experimental request method with proxy fallback (if used, the proxy is enabled in case of no Internet)
        /// </summary>
        /// <param name="inputs">The HttpParams Object containing all required parameters for the request</param>
        /// <returns>The HttpReturn object, containing the response code and the body</returns>
        public static async Task<HttpReturn> HttpRequestEx(HttpParams inputs)
        {
            // Any exception from the direct attempt triggers one retry through the default proxy,
            // resending the body; only the retry's exception reaches the caller. The retry reuses
            // the cookie container filled by the first attempt.
            try
            {
                return await HttpRequestEx(inputs, false);
            }
            catch (Exception)
            {
            }

            return await HttpRequestEx(inputs, true);
        }

        // ReSharper disable once FunctionComplexityOverflow
        /// <summary>
        /// General request method
        /// </summary>
        /// <param name="inputs">The HttpParams Object containing all required parameters for the request</param>
        /// <param name="useProxy">Optional, whether to use a proxy, default is false</param>
        /// <returns>The HttpReturn object, containing the response code and the body</returns>
        public static async Task<HttpReturn> HttpRequestEx(HttpParams inputs, bool useProxy)
        {
            // FIRST: Create the request
            var request = (HttpWebRequest)WebRequest.Create(inputs.Url);
            // The container is stored on inputs itself, so the caller's HttpParams and the
            // returned HttpReturn share it.
            if (inputs.Cookie == null)
                inputs.Cookie = new CookieContainer();
            if (inputs.UseTls)
            {
                // Process-wide: after one UseTls call every later request uses TLS 1.2 only and
                // accepts a certificate only without policy errors.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback =
                    (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
            }
            
            request.CookieContainer = inputs.Cookie;
            
            // With useProxy the request keeps WebRequest's default proxy.
            if (!useProxy)
                request.Proxy = null;

            if (!string.IsNullOrEmpty(inputs.UserAgent))
                request.UserAgent = inputs.UserAgent;

            // Only Get and Post exist, so this is the POST path; Post gives the method name
            // "POST".
            if (inputs.MethodHttp != HttpMethod.Get)
            {
                request.Method = inputs.MethodHttp.ToString().ToUpperInvariant();
                request.ContentType = inputs.IsJson ? "application/json" : "application/x-www-form-urlencoded";

                if (inputs.IsMultiPart)
                {
                    // Multipart replaces the content type set above; MultiPartData must be
                    // non-null here.
                    request.ContentType = "multipart/form-data; boundary=" + inputs.MultiPartBoundary;
                    request.ContentLength = inputs.MultiPartData.Length;
                }
            }

            // Modify headers if specified on List
            if (inputs.Headers != null)
                inputs.Headers.ForEach(header => request.Headers.Add(header.Item1, header.Item2));

            // Take care of Post data
            if (inputs.MethodHttp != HttpMethod.Get)
            {
                if (!inputs.IsMultiPart)
                {
                    // StreamWriter writes UTF-8 without a byte-order mark; a null Data gives an
                    // empty body.
                    using (var streamWriter = new StreamWriter(await request.GetRequestStreamAsync()))
                    {
                        await streamWriter.WriteAsync(inputs.Data);
                        await streamWriter.FlushAsync();
                        streamWriter.Close();
                    }
                }
                else
                {
                    using (var stream = request.GetRequestStream())
                    {
                        await stream.WriteAsync(inputs.MultiPartData, 0, inputs.MultiPartData.Length);
                        stream.Close();
                    }
                }
            }

            // Fetch returned and decoded HTML
            HttpWebResponse response;

            try
            {
                // WebException covers both HTTP error statuses and network failures; other
                // exception types pass through.
                response = (HttpWebResponse)await request.GetResponseAsync();
            }
            catch (WebException we)
            {
                if (inputs.ThrowHttpCodeExc)
                    throw;
                // we.Response is null when no response arrived, giving RespCode 0 and an empty
                // body. Because this is not rethrown, such a failure does not trigger the proxy
                // retry unless ThrowHttpCodeExc is set.
                response = (HttpWebResponse)we.Response;
            }
            

            var responseTxt = "";
            int statusCode = 0;
            if (response != null)
            {
                statusCode = (int)response.StatusCode;
            
                // Decoded with StreamReader's default UTF-8 and BOM detection, not the response's
                // declared charset.
                using (var reader = new StreamReader(response.GetResponseStream()))
                    responseTxt = await reader.ReadToEndAsync();
            }

            var httpResp = new HttpReturn
            {
                RespCode = statusCode,
                Body = responseTxt,
                Cookie = inputs.Cookie
            };

            return httpResp;
        }

        /// <summary>
        /// Convert dictionary into URI encoded string
        /// </summary>
        /// <param name="input">Dictionary with key-value pair</param>
        /// <returns></returns>
        public static string DictionaryToUrl(Dictionary<string, string> input)
        {
            var output = new List<string>(input.Count);

            // Keys and values are encoded separately, in dictionary order: {a: "x y", b: "1&2"}
            // gives "a=x+y&b=1%262"; an empty dictionary gives "".
            output.AddRange(from item in input select string.Format("{0}={1}", HttpUtility.UrlEncode(item.Key), HttpUtility.UrlEncode(item.Value)));

            return string.Join("&", output);
        }
    }
}
