/*
 * Carries the record of one HTTP call: request URL, method and parameters, response code, status,
 * headers and body, API header code and message, and any exception.
 */
namespace Atom.Core.Helpers {
    using System;

    internal class WebResponseModel {
        internal string HttpHeader;
        internal int HttpCode;
        internal string HttpUrl;
        internal string HttpEndPoint;
        internal string HttpParameter;
        internal string HttpResponse;
        internal string HttpMethod;
        internal string HttpStatus;
        internal int APIHeaderCode;
        internal string APIHeaderMessage;
        internal Exception Exception;

        internal WebResponseModel() {
        }

        /// <summary>
        /// HttpEndPoint and HttpUrl both start as the given url.
        /// </summary>
        internal WebResponseModel(string url, string method) {
            HttpEndPoint
            = HttpUrl = url;

            HttpMethod = method;
        }
    }
}
