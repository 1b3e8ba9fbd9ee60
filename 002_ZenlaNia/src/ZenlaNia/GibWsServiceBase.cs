/*
 * Reads SOAP fault replies without MTOM while keeping MTOM on for normal replies. GetWebResponse
 * turns RequireMtom back on for each call, and GetReaderForMessage turns it off just before the
 * base reader parses a reply whose content type is plain SOAP 1.2. A helper reads a stream back as
 * UTF-8 text.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services3;

namespace ZenlaNia
{
    public abstract class GibWsServiceBase : WebServicesClientProtocol
    {
        private const string FAULT_CONTENT_TYPE = "application/soap+xml;charset=UTF-8";

        /// <summary>
        /// Overriden to detect and prevent mtom when request is not using it
        /// </summary>
        /// <param name="message"></param>
        /// <param name="bufferSize"></param>
        /// <returns></returns>
        protected override XmlReader GetReaderForMessage(SoapClientMessage message, int bufferSize)
        {
            // The whole string must match, ignoring case. A content type with extra parameters or
            // a space after the semicolon keeps MTOM on.
            if (FAULT_CONTENT_TYPE.Equals(message.ContentType, System.StringComparison.CurrentCultureIgnoreCase))
            {
                RequireMtom = false;
            }

            return base.GetReaderForMessage(message, bufferSize);
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            RequireMtom = true;
            return base.GetWebResponse(request);
        }

        public string ToStringFromStream(Stream stream)
        {
            // The stream is rewound first, and disposing the reader also closes the stream.
            stream.Position = 0;
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

}
