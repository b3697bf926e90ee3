/*
 * Defines an HTTP error that keeps the server's response text, plus event-argument types carrying
 * the data around a request, a response, its header and a redirect. Request and response arguments
 * are read-only after construction, header arguments add a cancel flag starting false, and
 * redirect arguments fix the status and response but let the receiver rewrite the method and
 * decisions.
 */
namespace PelsaLio.InetSuite {
    [System.Serializable]
    public class HttpError : TcpClientError {
        public HttpError(string message, int errorCode, string responseText) : base(message, errorCode) {
            this.ResponseText = responseText;
        }
        public HttpError(string message, int errorCode, string responseText, System.Exception innerException) : base(message, errorCode, innerException) {
            this.ResponseText = responseText;
        }
        /// <summary>
        /// Get-only and set in both constructors, so it cannot change once the error exists.
        /// </summary>
        public string ResponseText { get; }
    }
    public class HttpRequestEventArgs : System.EventArgs {
        public HttpRequestEventArgs(string method, System.Uri url, string[] requestHeader) {
            this.Method = method;
            this.Url = url;
            this.RequestHeader = requestHeader;
        }
        public string[] RequestHeader { get; private set; }
        public System.Uri Url { get; private set; }
        public string Method { get; private set; }
    }
    public class HttpResponseEventArgs : System.EventArgs {
        /// <summary>
        /// Header and cookie arguments are stored as given, not copied.
        /// </summary>
        public HttpResponseEventArgs(string method, System.Uri url, string[] responseHeader, CookieList cookies) {
            this.Method = method;
            this.Url = url;
            this.ResponseHeader = responseHeader;
            this.Cookies = cookies;
        }
        public CookieList Cookies { get; private set; }
        public string[] ResponseHeader { get; private set; }
        public System.Uri Url { get; private set; }
        public string Method { get; private set; }
    }
    /// <summary>
    /// Shares all response data through the base constructor and adds only a writable Cancel, so a
    /// receiver can flag the response.
    /// </summary>
    public class HttpHeaderEventArgs : HttpResponseEventArgs {
        public HttpHeaderEventArgs(string method, System.Uri url, string[] responseHeader, CookieList cookies) : base(method, url, responseHeader, cookies) {
            this.Cancel = false;
        }
        public bool Cancel { get; set; }
    }
    public class HttpRedirectEventArgs : System.EventArgs {
        /// <summary>
        /// The initial CanRedirect and Handled values come from the caller, not from the status
        /// code.
        /// </summary>
        public HttpRedirectEventArgs(string[] requestHeader, int statusCode, HttpResponseHeader responseHeader, string responseText, string method, bool canRedirect, bool handled) {
            this.RequestHeader = requestHeader;
            this.StatusCode = statusCode;
            this.ResponseHeader = responseHeader;
            this.ResponseText = responseText;
            this.Method = method;
            this.CanRedirect = canRedirect;
            this.Handled = handled;
        }
        /// <summary>
        /// Handled, CanRedirect and Method have public setters, so the receiver can change these
        /// three.
        /// </summary>
        public bool Handled { get; set; }
        public bool CanRedirect { get; set; }
        public string Method { get; set; }
        public string ResponseText { get; private set; }
        public HttpResponseHeader ResponseHeader { get; private set; }
        public int StatusCode { get; private set; }
        public string[] RequestHeader { get; private set; }
    }
}
