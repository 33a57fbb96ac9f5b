using System;
using System.Text;
using System.Net;
using Newtonsoft.Json;


namespace Atom.SDK.Core.Models
{
    /// <summary>
    /// WebClient that applies Timeout, in milliseconds, to every request it creates.
    /// </summary>
    internal class WebClientWithTimeOut : WebClient
    {
        public int Timeout { get; set; }
        private WebRequest Request { get; set; }
        public WebClientWithTimeOut(int timeout, Encoding encoding = null) { this.Timeout = timeout; }
        /// <summary>
        /// Runs for each request, so a changed Timeout affects only later requests.
        /// </summary>
        protected override WebRequest GetWebRequest(System.Uri address)
        {
            this.Request = base.GetWebRequest(address);
            this.Request.Timeout = this.Timeout;
            
            return this.Request;
        }
        public int GetStatusCode(ref int status)
        {
            try
            {

                // Success is reported as 200 without reading the response's actual status.
                this.OpenRead(Downloader.FailbackAPI).Dispose();
                return 200;
            }
            catch (WebException ex)
            {
                return GetStatusCodeFromException(ex, ref status);
            }
            
            
        }
        private int GetStatusCodeFromException(WebException exception, ref int status)
        {
            var response = (HttpWebResponse)exception.Response;
            // Failures with no HTTP response, such as timeouts or refused connections, yield 0;
            // server errors yield their status code, for example 404.
            return response == null ? 0 : (int)response.StatusCode;
        }
    }
}
