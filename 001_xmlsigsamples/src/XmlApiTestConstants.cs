/*
 * Holds the file names and content type that the samples write and read, and finds the samples'
 * project folder once, when the class is first used, so every path the helpers build starts from
 * that folder.
 */
using System;
using System.IO;

namespace ma3api_xmlsignature_test.docs.samples.src.xmlsig.samples
{
    public static class XmlApiTestConstants
    {
        /// <summary>The samples' folder, found by walking up from this assembly's folder: the first
        /// folder holding docs/config/xmlsignature-config.xml, itself or as its child 001_xmlsigsamples.</summary>
        public static readonly String TEST_PROJECT_FOLDER = findProjectFolder();

        public const String CONTENT_TYPE_XML = "text/xml";

        public const String DETACHED_SIGNATURE_FILENAME = "sig_bes_detached.xsig";

        public const String SIGNATURE_FILENAME_P1 = "sig_p1.xsig";
        public const String SIGNATURE_FILENAME_P2 = "sig_p2.xsig";
        public const String SIGNATURE_FILENAME_P3 = "sig_p3.xsig";
        public const String SIGNATURE_FILENAME_P4 = "sig_p4.xsig";
        public const String SIGNATURE_FILENAME_A = "sig_a.xsig";
        public const String SIGNATURE_FILENAME_AA = "sig_a_add_a.xsig";

        public const String FILENAME_PARALLEL_DETACHED = "sig_parallel_detached.xsig";
        public const String FILENAME_PARALLEL_ENVELOPED = "sig_parallel_enveloped.xsig";
        public const String FILENAME_COUNTER_EXISTING = "sig_counter.xsig";
        public const String FILENAME_PARALLEL_COUNTER_EXISTING = "sig_parallel_counter.xsig";

        private static String findProjectFolder()
        {
            // Starts at the folder of this assembly and climbs one parent at a time; at the drive
            // root Parent is null, which ends the loop.
            for (DirectoryInfo dir = new FileInfo(typeof(XmlApiTestConstants).Assembly.Location).Directory; dir != null; dir = dir.Parent)
            {
                // At each level the folder itself is tried before its 001_xmlsigsamples child. So
                // a run from a build folder below the samples finds them while climbing, and a run
                // from beside them finds them through the child.
                foreach (String folder in new[] { dir.FullName, Path.Combine(dir.FullName, "001_xmlsigsamples") })
                {
                    if (File.Exists(Path.Combine(folder, "docs", "config", "xmlsignature-config.xml")))
                        return folder;
                }
            }
            // Thrown while the static field is set up, so the first use of XmlApiTestConstants
            // fails with a TypeInitializationException that wraps this, and every later use of the
            // type fails as well.
            throw new DirectoryNotFoundException("docs/config/xmlsignature-config.xml bulunamadı");
        }
    }
}
