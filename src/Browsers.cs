using System;
using System.IO;
using System.Net;
using System.Text;

namespace itask
{
    /// <summary>
    /// Plain HTTP calls. encoding names the text encoding of the request body and of the response
    /// text (e.g. utf-8, gbk). Each header is one "Name: value".
    /// </summary>
    internal class Browsers
    {
        public static string get(string url, string encoding, string[] headers)
        {
            return read(create(url, "GET", headers), Encoding.GetEncoding(encoding));
        }

        /// <summary>
        /// The body is sent as a form (application/x-www-form-urlencoded).
        /// </summary>
        public static string post(string url, string body, string encoding, string[] headers)
        {
            HttpWebRequest request = create(url, "POST", headers);
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] data = Encoding.GetEncoding(encoding).GetBytes(body);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return read(request, Encoding.GetEncoding(encoding));
        }

        /// <summary>
        /// Saves the response body to path; a failure is logged and gives false.
        /// </summary>
        public static bool download(string url, string path, string[] headers)
        {
            try
            {
                using (WebResponse response = create(url, "GET", headers).GetResponse())
                using (Stream body = response.GetResponseStream())
                using (FileStream file = File.Create(path))
                {
                    body.CopyTo(file);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(typeof(Browsers), "download [" + url + "] to [" + path + "] failed", e);
                return false;
            }
        }

        private static HttpWebRequest create(string url, string method, string[] headers)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            foreach (string header in headers)
            {
                request.Headers.Add(header);
            }
            return request;
        }

        private static string read(HttpWebRequest request, Encoding encoding)
        {
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
