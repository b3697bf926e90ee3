using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PelsaLio.InetSuite;
using Xunit;

namespace InetSuite.Tests
{
    public class LibraryPartsTests
    {
        [Fact]
        public void HtmlParserReadsTitleLinksFormsAndTables()
        {
            HtmlParser parser = new HtmlParser();
            parser.ParseMethod = ParseMethod.All;
            parser.Parse("<html><head><title>Suite page</title></head><body>" +
                "<a href=\"http://example.org/a\">first</a><a href='b.html'>second</a>" +
                "<form name=\"f1\" action=\"/send\" method=\"post\"><input name=\"q\"></form>" +
                "<table border=\"2\"><tr><td>1</td><td>2</td></tr><tr><td>3</td><td>4</td></tr></table>" +
                "</body></html>");

            Assert.Equal("Suite page", parser.Title);
            Assert.Equal(2, parser.Links.Count);
            Assert.Equal("http://example.org/a", parser.Links[0].Href);
            Assert.Equal("b.html", parser.Links[1].Href);
            Assert.Single(parser.Forms);
            Assert.Equal("/send", parser.Forms[0].Action);
            Assert.Single(parser.Tables);
            Assert.Equal(2, parser.Tables[0].Border);
            Assert.Equal(2, parser.Tables[0].Rows.Count);
            Assert.Equal(2, parser.Tables[0].Rows[1].Cells.Count);
        }

        [Fact]
        public void HeaderFieldListUnfoldsReadsAndChangesFields()
        {
            HeaderFieldList list = new HeaderFieldList();
            ArrayList source = new ArrayList(new string[] {
                "From: a@example.org",
                "Subject: first part",
                " second part",
                "Content-Type: text/plain; charset=\"utf-8\"",
                "",
                "body" });
            list.Parse(0, source);

            Assert.Equal("a@example.org", list.GetFieldValue("from"));
            Assert.Equal("first part second part", list.GetFieldValue("Subject"));
            Assert.Equal("utf-8", list.GetFieldValueItem(list.GetFieldValue("Content-Type"), "charset"));

            list.AddField("X-Test", "yes");
            Assert.Equal("yes", list.GetFieldValue("x-test"));
            Assert.Equal(-1, list.GetFieldIndex("Missing"));
        }

        // RFC 6376, 3.4.5.
        private static readonly string[] DkimExample = { "A: X ", "B : Y\t", "\tZ  ", "", " C ", "D \t E ", "", "" };

        [Fact]
        public void DkimCanonicalizesTheRfcExampleInBothModes()
        {
            string[] fields = { "A", "B" };
            DkimCanonicalizer relaxed = new DkimRelaxedCanonicalizer();
            Assert.Equal("a:X\r\nb:Y Z\r\n", relaxed.CanonicalizeHeader(DkimExample, fields));
            Assert.Equal(" C\r\nD E\r\n", relaxed.CanonicalizeBody(DkimExample));

            DkimCanonicalizer simple = new DkimSimpleCanonicalizer();
            Assert.Equal("A: X \r\nB : Y\t\r\n\tZ  \r\n", simple.CanonicalizeHeader(DkimExample, fields));
            Assert.Equal(" C \r\nD \t E \r\n", simple.CanonicalizeBody(DkimExample));
        }

        [Fact]
        public void DkimTakesRepeatedFieldsFromTheBottomUp()
        {
            string[] message = { "X: first", "X: second", "", "body" };
            DkimCanonicalizer relaxed = new DkimRelaxedCanonicalizer();
            Assert.Equal("x:second\r\nx:first\r\n", relaxed.CanonicalizeHeader(message, new string[] { "X", "X", "X" }));
        }

        [Fact]
        public void RsaKeyRoundTripsThroughAsn1Encoder()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
            {
                RSAParameters key = rsa.ExportParameters(true);
                RSAParameters decoded = Asn1Encoder.DecodeRsaPrivateKey(Asn1Encoder.EncodeRsaPrivateKey(key));
                Assert.Equal(key.Modulus, Trim(decoded.Modulus));
                Assert.Equal(key.D, Trim(decoded.D));
                Assert.Equal(key.InverseQ, Trim(decoded.InverseQ));

                RSAParameters pub = Asn1Encoder.DecodeRsaPublicKey(Asn1Encoder.EncodeRsaPublicKey(key));
                Assert.Equal(key.Modulus, Trim(pub.Modulus));
            }
        }

        private static byte[] Trim(byte[] value)
        {
            int start = 0;
            while (start < value.Length - 1 && value[start] == 0)
            {
                start++;
            }
            byte[] result = new byte[value.Length - start];
            Array.Copy(value, start, result, 0, result.Length);
            return result;
        }

        [Fact]
        public void Asn1DecoderRefusesData()
        {
            Assert.ThrowsAny<Exception>(() => Asn1Encoder.DecodeRsaPrivateKey(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x00 }));
        }

        [Fact]
        public void GzipStreamsRoundTripAndReadSystemGzip()
        {
            byte[] input = Encoding.ASCII.GetBytes(new string('a', 5000) + "the end of the data");
            MemoryStream compressed = new MemoryStream();
            using (GZipDeflateStream deflate = new GZipDeflateStream(compressed))
            {
                deflate.Write(input, 0, input.Length);
            }
            byte[] gz = compressed.ToArray();
            Assert.True(gz.Length < input.Length);
            Assert.Equal(input, Inflate(gz));

            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, input);
            Process gzip = Process.Start(new ProcessStartInfo("gzip", "-c -9 \"" + file + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            MemoryStream systemGz = new MemoryStream();
            gzip.StandardOutput.BaseStream.CopyTo(systemGz);
            gzip.WaitForExit();
            File.Delete(file);
            Assert.Equal(input, Inflate(systemGz.ToArray()));
        }

        [Fact]
        public void GzipInflateRefusesACorruptTrailer()
        {
            byte[] input = Encoding.ASCII.GetBytes("some text to compress");
            MemoryStream compressed = new MemoryStream();
            using (GZipDeflateStream deflate = new GZipDeflateStream(compressed))
            {
                deflate.Write(input, 0, input.Length);
            }
            byte[] gz = compressed.ToArray();
            gz[gz.Length - 8] ^= 0xff;
            Assert.ThrowsAny<Exception>(() => Inflate(gz));
        }

        private static byte[] Inflate(byte[] gz)
        {
            MemoryStream output = new MemoryStream();
            using (GZipInflateStream inflate = new GZipInflateStream(output))
            {
                inflate.Write(gz, 0, gz.Length);
            }
            return output.ToArray();
        }

        [Fact]
        public void ValidatorsRejectBadAndBlacklistedAddresses()
        {
            Hashtable blackList = new Hashtable();
            blackList.Add("spam@example.org", "");
            ValidatorBase chain = new SyntaxValidator(new BlacklistValidator(null, blackList), @"[\w.+-]+@[\w-]+(\.[\w-]+)+");
            ErrorList errors = new ErrorList();

            Assert.Equal(EmailValidationResult.BlacklistOk, chain.Validate("user@example.org", errors));
            Assert.Equal(EmailValidationResult.Invalid, chain.Validate("not an address", errors));
            // A blacklisted address fails the second step; the chain keeps the first step's result.
            Assert.Equal(EmailValidationResult.SyntaxOk, chain.Validate("spam@example.org", errors));
            Assert.Equal(EmailValidationResult.Invalid, new BlacklistValidator(null, blackList).Validate("spam@example.org", errors));
        }

        [Fact]
        public void EncoderDecodesBase64AndRefusesBadInput()
        {
            Assert.Equal("VXNlcm5hbWU6", PelsaLio.InetSuite.Encoder.EncodeToString("Username:", EncodeMethod.Base64));
            Assert.Equal("Username:", PelsaLio.InetSuite.Encoder.Decode("VXNlcm5hbWU6", EncodeMethod.Base64));
            EncoderError error = Assert.Throws<EncoderError>(() => PelsaLio.InetSuite.Encoder.Decode("not*base64", EncodeMethod.Base64));
            Assert.Equal(EncoderError.ErrorWrongSymbolsCode, error.ErrorCode);
        }

        [Fact]
        public void TextAndDataHelpersWork()
        {
            byte[] bytes = Translator.GetBytes("\u00e4b", "utf-8");
            Assert.Equal(new byte[] { 0xc3, 0xa4, 0x62 }, bytes);
            Assert.Equal("\u00e4b", Translator.GetString(bytes, "utf-8"));
            Assert.Equal("windows-1252", XmlUtils.GetXmlCharSet(new[] { "<?xml version=\"1.0\" encoding=\"windows-1252\"?>", "<a/>" }, "utf-8"));
            Assert.Equal("utf-8", XmlUtils.GetXmlCharSet(new[] { "<a/>" }, "utf-8"));
            Assert.True(IpAddressUtils.IsPrivateUseIP("172.20.1.1"));
            Assert.False(IpAddressUtils.IsPrivateUseIP("172.32.1.1"));
            Assert.Throws<SocketError>(() => IpAddressUtils.GetBindingIPAddress("no.such.address", false));
            // RFC 2104 test vector.
            Assert.Equal("750c783e6ab0b503eaa86e310a5db738", CryptUtils.HMAC_MD5("what do ya want for nothing?", "Jefe"));

            MemoryStream stream = new MemoryStream();
            EppUtils.WriteInt32(stream, 0x01020304);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, stream.ToArray());
            stream.Position = 0;
            Assert.Equal(0x01020304, EppUtils.ReadInt32(stream));
        }
    }
}
