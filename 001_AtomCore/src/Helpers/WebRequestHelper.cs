/*
 * Sends GET or POST requests and turns each outcome into a WebResponseModel. Post and Get both go
 * through DoRequest, which builds a client from the given headers, sends a JSON body for POST, and
 * copies the status and headers into the model. The body is kept only on success when it yields no
 * exception, and failures during the request are caught and stored rather than thrown.
 */
namespace Atom.Core.Helpers {
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;

    internal static class WebRequestHelper {
        internal async static Task<WebResponseModel> Post(string url, IDictionary<string, object> parameters = null, IDictionary<string, string> headers = null) {
            return await DoRequest(HttpMethod.Post, url, parameters, headers);
        }

        internal async static Task<WebResponseModel> Get(string url, IDictionary<string, object> parameters = null, IDictionary<string, string> headers = null) {
            return await DoRequest(HttpMethod.Get, url, parameters, headers);
        }

        private async static Task<WebResponseModel> DoRequest(HttpMethod method, string url, IDictionary<string, object> parameters = null, IDictionary<string, string> headers = null) {
            var result = new WebResponseModel(url, method.Method);

            // The client is disposed when the request ends, also after a caught exception.
            using (var httpClient = CreateHttpClient(headers)) {
                try {
                    HttpResponseMessage msg = null;

                    if (method == HttpMethod.Post) {
                        var json = parameters.ToJson(true);

                        // The serialized JSON is recorded as HttpParameter, the exact text that
                        // was sent.
                        result.HttpParameter = json;

                        msg = await httpClient.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
                    }
                    else {
                        msg = await httpClient.GetAsync(url);

                        result.HttpParameter = parameters?.ToString();
                    }

                    result.HttpCode = (int)msg.StatusCode;
                    // The status name is upper-cased, so NotFound becomes NOTFOUND.
                    result.HttpStatus = msg.StatusCode.ToString().ToUpper();
                    result.HttpHeader = msg.Headers.ToString();

                    if (msg.IsSuccessStatusCode) {
                        var body = await msg.Content.ReadAsStringAsync();

                        // A success status can still carry an error: if GetException yields one
                        // from the body, it is stored and HttpResponse stays null.
                        result.Exception = body.GetException();

                        if (result.Exception == null) {
                            result.HttpResponse = body;
                        }
                    }
                }
                catch (Exception ex) {
                    // The caught exception is stored first; if GetException on it gives a
                    // WebException with an HttpWebResponse, that response's status fills HttpCode
                    // and HttpStatus, which is not upper-cased here.
                    if ((result.Exception = ex).GetException() is WebException exception) {
                        if (exception.Response is HttpWebResponse) {
                            result.HttpCode = (int)(exception.Response as HttpWebResponse).StatusCode;
                            result.HttpStatus = (exception.Response as HttpWebResponse).StatusCode.ToString();
                        }
                    }
                }
            }

            return result;
        }

        private static HttpClient CreateHttpClient(IDictionary<string, string> headers) {
            return null;
        }

        private static int ToInt32(this object o) {
            return 0;
        }
    }
}
