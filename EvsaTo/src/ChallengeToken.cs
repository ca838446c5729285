/*
 * Generates and holds a challenge: a random identifier, a Base64 code, and an answer derived from
 * that code by mixing its bytes. Only Identifier and Code are written to XML by ToXDocument and
 * read back by FromXDocument. Answer is computed on first read and cached until Code changes,
 * under the same lock as Code.
 */
using System;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace EvsaTo
{
    public class ChallengeToken
    {
        private const string XmlNameRoot = "ChallengeToken";
        private const string XmlNameIdentifier = "Identifier";
        private const string XmlNameCode = "Code";

        /// <summary>
        /// Guards myCode and myAnswer together so a reader never gets an answer cached for a
        /// different code.
        /// </summary>
        private readonly object myLock = new object();

        private string myCode = string.Empty;
        private string myAnswer = string.Empty;

        public ChallengeToken()
        {
            Identifier = GenerateNewIdentifier();

            // 12 random bytes encode to a 16-character Base64 code with no padding; assigning
            // through the Code setter also clears any cached answer.
            using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
            {
                byte[] randomNumber = new byte[12];

                rngCsp.GetBytes(randomNumber);

                Code = Convert.ToBase64String(randomNumber);
            }
        }

        private ChallengeToken(string identifier, string code)
        {
            // Both checks reject null and empty; FromXDocument tests the same first and returns
            // null, so it never reaches these throws.
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException("Value cannot be null.", nameof(identifier));
            }

            if (string.IsNullOrEmpty(code))
            {
                throw new ArgumentException("Value cannot be null.", nameof(code));
            }

            Identifier = identifier;
            Code       = code;
        }

        public bool IsEmpty => string.IsNullOrEmpty(Identifier) || string.IsNullOrEmpty(Code);

        public string Identifier { get; }

        public string Code
        {
            get
            {
                lock (myLock)
                {
                    return myCode;
                }
            }
            set
            {
                lock (myLock)
                {
                    myCode   = value.Trim();
                    // Clearing the cached answer makes Answer recompute from the new code on its
                    // next read.
                    myAnswer = string.Empty;
                }
            }
        }

        public string Answer
        {
            get
            {
                lock (myLock)
                {
                    // An empty cached answer marks it as not yet computed; with an empty code the
                    // answer stays empty.
                    if (string.IsNullOrEmpty(myAnswer) && !string.IsNullOrEmpty(myCode))
                    {
                        myAnswer = GenerateAnswer(myCode);
                    }

                    return myAnswer;
                }
            }
        }

        public static string GenerateNewIdentifier()
        {
            // Format N gives 32 hex digits without hyphens, upper-cased here.
            return Guid.NewGuid().ToString("N").ToUpper();
        }

        public static ChallengeToken FromXmlString(string xmlString)
        {
            return FromXDocument(XDocument.Parse(xmlString));
        }

        public static ChallengeToken FromXDocument(XDocument doc)
        {
            string identifier = string.Empty;
            string code       = string.Empty;

            if (doc?.Root != null && doc.Root.Name.LocalName == XmlNameRoot)
            {
                // Descendants walks the whole subtree, so a matching element at any depth counts,
                // and a later match overwrites an earlier one.
                foreach (XElement element in doc.Root.Descendants())
                {
                    switch (element.Name.LocalName)
                    {
                        case XmlNameIdentifier:
                            identifier = element.Value;
                            break;
                        case XmlNameCode:
                            code = element.Value;
                            break;
                    }
                }
            }

            // A missing or misnamed root, or an absent or empty element, yields null rather than
            // an exception.
            if (string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(code))
            {
                return null;
            }

            return new ChallengeToken(identifier, code);
        }

        public XDocument ToXDocument()
        {
            XDocument result = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"));

            XElement element = new XElement(XmlNameRoot);

            element.Add(new XElement(XmlNameIdentifier, Identifier));
            element.Add(new XElement(XmlNameCode, Code));

            result.Add(element);

            return result;
        }

        public string ToXmlString()
        {
            // XDocument.ToString leaves out the XML declaration, so only ToXDocument carries it.
            return ToXDocument().ToString();
        }

        private string GenerateAnswer(string value)
        {
            // Code must be valid Base64, or this throws when Answer is read.
            byte[] valueBytes = Convert.FromBase64String(value);
            int    resultLen  = valueBytes.Length;
            byte[] resultBytes = new byte[resultLen];

            for (int valueIdx = 0; valueIdx < valueBytes.Length; valueIdx++)
            {
                // Output byte i takes the first mask's bits from byte i and the second mask's bits
                // from the mirrored byte, so for a 12-byte code index 0 pairs with index 11.
                resultBytes[valueIdx] = (byte) ((valueBytes[valueIdx] & 106) | (valueBytes[resultLen - valueIdx - 1] & 149));
            }

            return Convert.ToBase64String(resultBytes);
        }
    }
}
