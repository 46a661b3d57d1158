/*
 * Gives every request this WebClient builds the timeout, in milliseconds, passed to the
 * constructor, by setting it on each request the base class creates.
 */
using System;
using System.Net;

namespace Effidit
{
    /// <summary>A WebClient whose requests time out after the given milliseconds.</summary>
    public class WebClientEx : WebClient
    {
        private readonly int timeout_ms_;

        public WebClientEx(int timeout_ms)
        {
            timeout_ms_ = timeout_ms;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = timeout_ms_;
            return request;
        }
    }
}
