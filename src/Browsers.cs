using System;
using System.IO;
using System.Net;
using System.Text;

namespace itask
{
    /// <summary>
    /// Plain HTTP calls. encoding names the text encoding of the request body and of the response
    /// text (e.g. utf-8, gbk; empty = utf-8). Each header is one "Name: value".
    /// </summary>
    internal class Browsers
    {
        public static string get(string url, string encoding, string[] headers)
        {
            HttpWebRequest request = create(url, "GET", headers);
            return read(request, encodingOf(encoding));
        }

        /// <summary>
        /// The body is sent as a form (application/x-www-form-urlencoded) unless a Content-Type
        /// header says otherwise.
        /// </summary>
        public static string post(string url, string body, string encoding, string[] headers)
        {
            Encoding enc = encodingOf(encoding);
            HttpWebRequest request = create(url, "POST", headers);
            if (string.IsNullOrEmpty(request.ContentType))
            {
                request.ContentType = "application/x-www-form-urlencoded";
            }
            byte[] data = enc.GetBytes(body ?? "");
            if (!request.SendChunked)
            {
                request.ContentLength = data.Length;
            }
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return read(request, enc);
        }

        /// <summary>
        /// Saves the response body to path. A failure is logged, leaves no partial file and gives
        /// false.
        /// </summary>
        public static bool download(string url, string path, string[] headers)
        {
            bool written = false;
            try
            {
                HttpWebRequest request = create(url, "GET", headers);
                using (WebResponse response = request.GetResponse())
                using (Stream body = response.GetResponseStream())
                {
                    using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        written = true;
                        body.CopyTo(file);
                    }
                }
                Logger.Debug(typeof(Browsers), "downloaded " + url + " to " + path);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(typeof(Browsers), "download " + url + " to " + path + " failed", e);
                if (written)
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch { }
                }
                return false;
            }
        }

        private static HttpWebRequest create(string url, string method, string[] headers)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (null == headers) return request;
            foreach (string header in headers)
            {
                int colon = null == header ? -1 : header.IndexOf(':');
                if (colon <= 0)
                {
                    Logger.Error(typeof(Browsers), "header[" + header + "] is not Name: value, skipped");
                    continue;
                }
                setHeader(request, header.Substring(0, colon).Trim(), header.Substring(colon + 1).Trim());
            }
            return request;
        }

        // HttpWebRequest keeps some headers in properties and refuses them in Headers.
        private static void setHeader(HttpWebRequest request, string name, string value)
        {
            switch (name.ToLower())
            {
                case "accept":
                    request.Accept = value;
                    break;
                case "content-type":
                    request.ContentType = value;
                    break;
                case "user-agent":
                    request.UserAgent = value;
                    break;
                case "referer":
                    request.Referer = value;
                    break;
                case "host":
                    request.Host = value;
                    break;
                case "expect":
                    request.Expect = value;
                    break;
                case "if-modified-since":
                    request.IfModifiedSince = DateTime.Parse(value);
                    break;
                case "date":
                    request.Date = DateTime.Parse(value);
                    break;
                case "connection":
                    if ("close".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        request.KeepAlive = false;
                    }
                    else if (!"keep-alive".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        request.Connection = value;
                    }
                    break;
                case "content-length":
                    // Taken from the body.
                    break;
                case "transfer-encoding":
                    request.SendChunked = true;
                    break;
                default:
                    request.Headers[name] = value;
                    break;
            }
        }

        private static string read(HttpWebRequest request, Encoding encoding)
        {
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd();
            }
        }

        private static Encoding encodingOf(string name)
        {
            if (string.IsNullOrEmpty(name) || 0 == name.Trim().Length)
            {
                return Encoding.UTF8;
            }
            return Encoding.GetEncoding(name.Trim());
        }
    }
}
