/*
 * Writes the exception through its ToString, which carries the message and stack trace, then
 * flushes so the text shows at once.
 */
using System;
using System.IO;

namespace ma3api_xmlsignature_test.docs.samples.src.xmlsig.samples
{
    public static class SupportClass
    {
        /// <summary>Writes the exception with its stack trace.</summary>
        public static void WriteStackTrace(Exception exception, TextWriter writer)
        {
            writer.WriteLine(exception);
            writer.Flush();
        }
    }
}
