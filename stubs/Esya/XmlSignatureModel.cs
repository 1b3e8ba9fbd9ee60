// Stand-in for the e-signature API's XML signature part: the context, configuration, documents,
// resolvers, transforms, qualifying properties and validation results that XMLSignature works with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using tr.gov.tubitak.uekae.esya.api.common;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.config;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.resolver;

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature
{
    /// <summary>What signing and verification share: the folder that relative (detached) references are
    /// resolved against, the configuration, the document that holds enveloped signatures, and the
    /// resolvers asked for external documents such as signature policies.</summary>
    public class Context
    {
        internal readonly Uri BaseUri;
        private readonly List<IResolver> resolvers = new List<IResolver>();

        public Context(string baseDir)
        {
            BaseUri = new Uri(Path.GetFullPath(baseDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar);
        }

        public Config Config { get; set; }

        public XmlDocument Document { get; set; }

        public void addExternalResolver(IResolver resolver)
        {
            resolvers.Add(resolver);
        }

        /// <summary>The document that the first resolver knowing the URI returns; null when none does.</summary>
        internal byte[] resolve(string uri)
        {
            return resolvers.Select(r => r.resolve(uri)).FirstOrDefault(d => d != null);
        }
    }

    public class XMLSignatureException : ESYAException
    {
        public XMLSignatureException(string message) : base(message) { }
    }

    public enum ValidationResultType { VALID, INVALID, INCOMPLETE }

    /// <summary>The outcome of each check of a verification: INVALID when one failed, INCOMPLETE when
    /// one could not be made (a policy with no document to check it against), else VALID.</summary>
    public class ValidationResult
    {
        private readonly List<Tuple<string, ValidationResultType, string>> checks = new List<Tuple<string, ValidationResultType, string>>();

        /// <summary>Runs a check: true passes, false fails, null could not be made; an exception fails it.</summary>
        internal void add(string name, Func<bool?> check)
        {
            try
            {
                bool? ok = check();
                checks.Add(Tuple.Create(name, ok == null ? ValidationResultType.INCOMPLETE : ok.Value ? ValidationResultType.VALID : ValidationResultType.INVALID, (string)null));
            }
            catch (Exception e)
            {
                checks.Add(Tuple.Create(name, ValidationResultType.INVALID, e.Message));
            }
        }

        public ValidationResultType getType()
        {
            foreach (ValidationResultType type in new[] { ValidationResultType.INVALID, ValidationResultType.INCOMPLETE })
                if (checks.Any(c => c.Item2 == type)) return type;
            return ValidationResultType.VALID;
        }

        public string toXml()
        {
            return new XElement("ValidationResult", new XAttribute("type", getType()),
                checks.Select(c => new XElement("Check", new XAttribute("name", c.Item1), new XAttribute("result", c.Item2), c.Item3))).ToString();
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature.config
{
    /// <summary>The settings file. The stand-in takes no setting from it; it only loads it, so a missing
    /// or broken file stops the caller as it would with the library.</summary>
    public class Config
    {
        public Config(string path)
        {
            new XmlDocument().Load(path);
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature.document
{
    public class FileDocument
    {
        internal readonly FileInfo File;

        public FileDocument(FileInfo file) { File = file; }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature.resolver
{
    /// <summary>Finds an external document, such as a signature policy, by its URI.</summary>
    public interface IResolver
    {
        /// <returns>the document's bytes, or null when this resolver does not know the URI</returns>
        byte[] resolve(string uri);
    }

    /// <summary>Resolves the URIs registered with it to local files.</summary>
    public class UriToFileResolver : IResolver
    {
        private readonly Dictionary<string, string> files = new Dictionary<string, string>();

        public void register(string uri, string path) { files[uri] = path; }

        public byte[] resolve(string uri)
        {
            string path;
            return files.TryGetValue(uri, out path) ? File.ReadAllBytes(path) : null;
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature.model
{
    public class TransformType
    {
        public static readonly TransformType ENVELOPED = new TransformType("http://www.w3.org/2000/09/xmldsig#enveloped-signature");

        public string Url { get; }

        private TransformType(string url) { Url = url; }
    }

    public class Transform
    {
        internal readonly string Algorithm;

        public Transform(Context context, string algorithm) { Algorithm = algorithm; }
    }

    public class Transforms
    {
        internal readonly List<Transform> List = new List<Transform>();

        public Transforms(Context context) { }

        public void addTransform(Transform transform) { List.Add(transform); }
    }

    /// <summary>The stand-in digests with SHA-256 only.</summary>
    public class DigestMethod
    {
        public static readonly DigestMethod SHA_256 = new DigestMethod("http://www.w3.org/2001/04/xmlenc#sha256");

        internal readonly string Url;

        private DigestMethod(string url) { Url = url; }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature.model.xades
{
    public class QualifyingProperties
    {
        private readonly XmlElement element;
        private readonly Context context;

        internal QualifyingProperties(XmlElement element, Context context)
        {
            this.element = element;
            this.context = context;
        }

        /// <summary>Null when the signature has no unsigned signature properties.</summary>
        public UnsignedSignatureProperties UnsignedSignatureProperties
        {
            get
            {
                XmlElement usp = element == null ? null : XMLSignature.one(element, "xades:UnsignedProperties/xades:UnsignedSignatureProperties");
                return usp == null ? null : new UnsignedSignatureProperties(usp, context);
            }
        }
    }

    public class UnsignedSignatureProperties
    {
        private readonly XmlElement element;
        private readonly Context context;

        internal UnsignedSignatureProperties(XmlElement element, Context context)
        {
            this.element = element;
            this.context = context;
        }

        /// <summary>The signatures in xades:CounterSignature, each over the SignatureValue it counter-signs.</summary>
        public IList<XMLSignature> AllCounterSignatures
        {
            get { return XMLSignature.select(element, "xades:CounterSignature/ds:Signature").Select(e => new XMLSignature(context, e)).ToList(); }
        }
    }
}
