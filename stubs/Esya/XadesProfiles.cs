// Stand-in for the e-signature API's XML signature part: the XAdES profiles (signature policy and
// the T, C, X1, XL and A upgrades). Not made yet; these members only name what the samples call.
using System;
using System.Xml;

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature
{
    public partial class XMLSignature
    {
        private XmlElement policy = null;

        public void setPolicyIdentifier(int[] oid, string description, string url) { throw new NotSupportedException("XAdES profilleri henüz yok"); }

        public void upgradeToXAdES_T() { throw new NotSupportedException("XAdES profilleri henüz yok"); }

        public void upgradeToXAdES_C() { throw new NotSupportedException("XAdES profilleri henüz yok"); }

        public void upgradeToXAdES_X1() { throw new NotSupportedException("XAdES profilleri henüz yok"); }

        public void upgradeToXAdES_XL() { throw new NotSupportedException("XAdES profilleri henüz yok"); }

        public void upgradeToXAdES_A() { throw new NotSupportedException("XAdES profilleri henüz yok"); }

        public void addArchiveTimeStamp() { throw new NotSupportedException("XAdES profilleri henüz yok"); }

        private void verifyProfile(ValidationResult result) { }
    }
}
