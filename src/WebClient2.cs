/*
 * WebClient subclass that applies its settings in GetWebRequest, which WebClient calls for each
 * request: timeout, method, optional keep-alive off and an optional local source address. It keeps
 * the last request so that StatusCode can read its response.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.ComponentModel;
using System.Xml.Serialization;

#pragma warning disable 1584,1711,1572,1581,1580

namespace util
{
    [System.ComponentModel.DesignerCategory("code")]
    class WebClient2 : System.Net.WebClient
    {
        private IPEndPoint ip_ep;

        public int Timeout { get; set; }
        public IPAddress LocalIP { get; set; }
        public string Method { get; set; }
        public bool Close { get; set; }

        public WebRequest request { get; private set; }

        public WebClient2()
        {
            // Milliseconds, copied to WebRequest.Timeout on each request.
            Timeout = 100000;
            Method = "GET";
        }

        public int StatusCode {
            get {
                try
                {
                    // Any failure, including reading this before any request was made, yields 0.
                    var response = request.GetResponse() as HttpWebResponse;
                    return response != null ? (int)response.StatusCode : 0;
                }catch
                {
                    return 0;
                }}
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request == null) return null;
            request.Timeout = Timeout;
            request.Method = Method;
            var r = request as HttpWebRequest;
            if (Close)
                r.KeepAlive = false;
            if (LocalIP != null) {
                // Port 0 lets the OS pick the local port.
                ip_ep = new IPEndPoint(LocalIP, 0);
                r.ServicePoint.BindIPEndPointDelegate = (sp, remote_ep, retries) => {
                    // From the fifth retry on, no address is supplied.
                    if (retries >= 5)
                        return null;
                    return this.ip_ep;
                };
            }
            this.request = request;
            return request;
        }

    }
}
