/*
 * Checks parts of the library against fixed inputs: the HTML parser, header field lists, DKIM
 * canonicalization, RSA key encoding, gzip compression and decompression, address validators,
 * Base64 and several small helpers. Each test builds its own objects, so no test depends on
 * another's state. The gzip test also starts the system gzip program, so that program must be on
 * the path for the test to pass.
 */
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
            // ParseMethod.All asks for every kind of element that the assertions below read.
            parser.ParseMethod = ParseMethod.All;
            // Both quote styles for href appear: double quotes for the first link and single
            // quotes for the second.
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
            // The border attribute is read as a number, and the second row counts its two td
            // cells.
            Assert.Equal(2, parser.Tables[0].Border);
            Assert.Equal(2, parser.Tables[0].Rows.Count);
            Assert.Equal(2, parser.Tables[0].Rows[1].Cells.Count);

            parser = new HtmlParser();
            // A fresh parser with its default ParseMethod: a slash in the text and a comment
            // closed by three dashes must not hide the link that follows.
            parser.Parse("<body>a/b <!-- note ---><a href=\"c.html\">link</a></body>");
            Assert.Single(parser.Links);
            // LinkText is the text between the a tags.
            Assert.Equal("link", parser.Links[0].LinkText);
        }

        [Fact]
        public void HeaderFieldListUnfoldsReadsAndChangesFields()
        {
            HeaderFieldList list = new HeaderFieldList();
            // The blank entry ends the header, so the body line after it is not a field; the line
            // that starts with a space continues Subject.
            ArrayList source = new ArrayList(new string[] {
                "From: a@example.org",
                "Subject: first part",
                " second part",
                "Content-Type: text/plain; charset=\"utf-8\"",
                "",
                "body" });
            // Parsing starts at index 0 of the list, and the list stays tied to the field list, as
            // the AddField check below shows.
            list.Parse(0, source);

            // Names match regardless of case.
            Assert.Equal("a@example.org", list.GetFieldValue("from"));
            // The folded Subject comes back as one line, its parts joined by a single space.
            Assert.Equal("first part second part", list.GetFieldValue("Subject"));
            // The charset parameter comes back without its double quotes.
            Assert.Equal("utf-8", list.GetFieldValueItem(list.GetFieldValue("Content-Type"), "charset"));

            list.AddFieldItem("From", "x", "y", true);
            // Changing From must leave the other fields as they were.
            Assert.Equal("first part second part", list.GetFieldValue("Subject"));
            list.AddField("X-Test", "yes");
            Assert.Equal("yes", list.GetFieldValue("x-test"));
            // AddField writes the new line into the source list just before the blank line that
            // ends the header.
            Assert.Equal("X-Test: yes", source[source.IndexOf("") - 1]);
            Assert.Equal(-1, list.GetFieldIndex("Missing"));

            list.Parse(0, new ArrayList(new string[] { "Content-Type: text/plain; charset=\"", "" }));
            // An opening quote with no closing one gives the lone quote character back instead of
            // failing.
            Assert.Equal("\"", list.GetFieldValueItem(list.GetFieldValue("Content-Type"), "charset"));
        }

        // RFC 6376, 3.4.5.
        private static readonly string[] DkimExample = { "A: X ", "B : Y\t", "\tZ  ", "", " C ", "D \t E ", "", "" };

        [Fact]
        public void DkimCanonicalizesTheRfcExampleInBothModes()
        {
            string[] fields = { "A", "B" };
            DkimCanonicalizer relaxed = new DkimRelaxedCanonicalizer();
            // Relaxed header: names are lower-cased, spaces around the colon are dropped, the
            // folded line is joined, runs of white space become one space and trailing ones are
            // cut, so B's two lines become b:Y Z.
            Assert.Equal("a:X\r\nb:Y Z\r\n", relaxed.CanonicalizeHeader(DkimExample, fields));
            // Relaxed body: trailing white space is cut, inner runs shrink to one space, the
            // leading space before C stays, and the two empty lines at the end are dropped.
            Assert.Equal(" C\r\nD E\r\n", relaxed.CanonicalizeBody(DkimExample));

            DkimCanonicalizer simple = new DkimSimpleCanonicalizer();
            // Simple header: lines are kept byte for byte, the folding line included, each
            // followed by CRLF.
            Assert.Equal("A: X \r\nB : Y\t\r\n\tZ  \r\n", simple.CanonicalizeHeader(DkimExample, fields));
            // Simple body keeps every line as it is but still drops the empty lines at the end.
            Assert.Equal(" C \r\nD \t E \r\n", simple.CanonicalizeBody(DkimExample));
        }

        [Fact]
        public void DkimTakesRepeatedFieldsFromTheBottomUp()
        {
            string[] message = { "X: first", "X: second", "", "body" };
            DkimCanonicalizer relaxed = new DkimRelaxedCanonicalizer();
            // Three X fields are asked for but only two exist: each request takes the next one up
            // from the bottom, and the third adds nothing.
            Assert.Equal("x:second\r\nx:first\r\n", relaxed.CanonicalizeHeader(message, new string[] { "X", "X", "X" }));
        }

        [Fact]
        public void OpensslKeyWithExponent3AndOddLengthRoundTrips()
        {
            // openssl genrsa -3 1000, in PKCS#1 DER: a 125-byte modulus and a 62-byte coefficient
            byte[] der = Convert.FromBase64String(
                "MIICSgIBAAJ+ALC6AxWP7J2uKKJmj5VnhpTYgorvPc1GJRj+nx3JBso0+LWZU1eQWO81iPpEX/YXU7hZhhiDnbh2bkpZOQqXZl1gOhGKJkWApE8B/o4bkswEvCEnEfnz6tm71foDLNPBZpHfDGovDetoUrOJj9gJ3aK48wENBoqakICNS67FAgEDAn110VdjtUhpHsXBmbUORQRjOwGx9NPeLsNl/xS+hgSGzfsju4zlCuX0zltRguqkD40lkQQQV756+Z7cO3tcZN0nJI+3U7JyuX9KxXISG/RhjhfiIqWU6qelx2o+8NK63iVwIlA6ourICPmX4X8d6bapVCZZW16k8q45gE8R6wI/Dh0/HfCQhgbhbylNG2i1ztDtrkZlaKi1WXMik+ZWEuJrDoHfHjzqo72Qi8hKvBkTV52I8pJa5AUGKCykRbDdAj8MhWpEjfwUkoj2NYy4CjvVaMHqB42w8d6V7e4itUPd2Qkf58x11VAKAcpQh2yVEhf0BzHG6KkUjihi/aiPYwkCPwlo1L6gYFlZ659w3hJFzongnnQu7kXFzjuiFw1EOWHsR18BP2l98cJ+YF0wMdK7YjppBfcMPJgDWXAdwtkgkwI/CFjxgwlSuGGwpCOzJVwn45sr8VpedfaUY/P0FyOCk+YGFUUy+TjgBqvcNa+duLa6oq92hJsbYwlwQf5wX5dbAj8Aysm7t/86tBGvI97xAOSqbO4oSPxUfSbf4jXkBRWSoSpnI8x2QUSb3curwnWGDgZyESu/ned8Fxh6MEYmJeg=");
            // Decoded values come out left-padded with zero bytes to fixed lengths: the exponent
            // to three bytes and each half-size value to 63.
            RSAParameters key = Asn1Encoder.DecodeRsaPrivateKey(der);
            Assert.Equal(new byte[] { 0, 0, 3 }, key.Exponent);
            foreach (byte[] half in new[] { key.P, key.Q, key.DP, key.DQ, key.InverseQ })
            {
                Assert.Equal(63, half.Length);
            }
            // Encoding must give back the very DER bytes that were read, so the padding is dropped
            // again on the way out.
            Assert.Equal(der, Asn1Encoder.EncodeRsaPrivateKey(key));
            // Both public key encodings are round-tripped from the private key's values.
            Assert.Equal(key.Exponent, Asn1Encoder.DecodeRsaPublicKey(Asn1Encoder.EncodeRsaPublicKey(key)).Exponent);
            Assert.Equal(key.Modulus, Asn1Encoder.DecodePublicKeyInfo(Asn1Encoder.EncodePublicKeyInfo(key)).Modulus);

            // openssl genpkey, 1024 bits: d has 127 bytes and its top bit set
            der = Convert.FromBase64String(
                "MIICWwIBAAKBgQC0LNyhlONkcf/KlM7j8Th1CBFe2WhiefNo0BavfJSNKsTTOzqtPXKfQgM1INVRpOYT2dvsjPKCJF1/BmF4+ErmoTwn/dsE+53FeCA0DPQMf1Gwwuc+R6lwAtmBamC31dIY08GNjoqearN90ETLUa2amnnhgmyiyABoeKELJcR01CBCVWXQEhANJIJpMD9TCOMs9k6AYBx4UWOeI2MeFa0u2sygjNEF3AULDkdXpj/oO3eXY3cGLoEmi1jCzTkBbFk9csYNL5euwUvdIkxQNfSpNVP4ig0Yjvp1eF2ik3i0tQ0s4O+2oKIwQFGEklH77mLyEf8PZZhYtZTueSznsL1Mje33dkNnk6WGGBEZz1YzAK8hRt9Zcf+ErT9cidhpxgtiWMeYSvzjDVMRmX0iyKEHcf7RB30U/wwQANtGfPQDeGSXeFgrQIIHA5pXLxAG1+q+S4Lo06d92WUpAhsvQSgzu2fwbNIHNSz4pJreWOkuICXaF/3HGzdEWR7vTAnc9077e3Wqr2mRxfLWxRL17nTIBkE5y6nCqRvdDTuB82ZagmvSSUAbHVqkqGcsdJNQ/CyLFGp7UTIX8hlyiO57Ig52Y6EOrhR7YMfh2e3pG/uxTVVPG0b05fuCSqugcgQpRiDnj2SjooKQN93nDaGT6n0IQ10V6ertP7izqppwH6NJZ6K0oYoePU9LZ1VSh3ImIll+9pVAT6jAacXmAcaYKDcg/1TzrpaK27qmPBwjNt0sucVhsWsyjzjdj4tqnRpUee5i5k7JE9JjhGbCwz+B2FGGJvBFcm==");
            key = Asn1Encoder.DecodeRsaPrivateKey(der);
            // The second key's D gains one zero byte to reach the modulus length of 128.
            Assert.Equal(128, key.D.Length);
            Assert.Equal(0, key.D[0]);
            Assert.Equal(der, Asn1Encoder.EncodeRsaPrivateKey(key));
        }

        [Fact]
        public void Asn1DecoderRefusesData()
        {
            // A five-byte input, too short for a key, must raise an exception rather than return
            // partial values.
            Assert.ThrowsAny<Exception>(() => Asn1Encoder.DecodeRsaPrivateKey(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x00 }));
        }

        [Fact]
        public void GzipStreamsRoundTripAndReadSystemGzip()
        {
            // 5000 repeated bytes compress well, so the output must be smaller than the input.
            byte[] input = Encoding.ASCII.GetBytes(new string('a', 5000) + "the end of the data");
            MemoryStream compressed = new MemoryStream();
            using (GZipDeflateStream deflate = new GZipDeflateStream(compressed))
            {
                deflate.Write(input, 0, input.Length);
                deflate.Close();
            }
            byte[] gz = compressed.ToArray();
            Assert.True(gz.Length < input.Length);
            Assert.Equal(input, Inflate(gz));
            // A second member right after the first shows that the trailer was written once.
            byte[] twice = new byte[gz.Length * 2];
            gz.CopyTo(twice, 0);
            gz.CopyTo(twice, gz.Length);
            Assert.Equal(input.Length * 2, Inflate(twice).Length);

            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, input);
            // The system gzip at its highest level gives a member written by other code; its
            // output is copied from standard output before the test waits for the process to exit.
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
                // Here the stream is finished by Dispose alone, with no Close call.
                deflate.Write(input, 0, input.Length);
            }
            byte[] gz = compressed.ToArray();
            // The gzip trailer is the last 8 bytes, CRC-32 first, so flipping every bit of the
            // CRC's first byte must make the check fail.
            gz[gz.Length - 8] ^= 0xff;
            Assert.ThrowsAny<Exception>(() => Inflate(gz));
        }

        [Fact]
        public void GzipInflateReadsConcatenatedMembers()
        {
            // printf 'first member\n' | gzip -c; printf 'second member\n' | gzip -c
            byte[] first = Convert.FromBase64String("H4sIAAAAAAAAA0vLLCouUchNzU1KLeICAKf0hQoNAAAA");
            byte[] second = Convert.FromBase64String("H4sIAAAAAAAAAytOTc7PS1HITc1NSi3iAgA2GEsODgAAAA==");
            byte[] both = new byte[first.Length + second.Length];
            first.CopyTo(both, 0);
            second.CopyTo(both, first.Length);
            Assert.Equal("first member\nsecond member\n", Encoding.ASCII.GetString(Inflate(both)));

            MemoryStream output = new MemoryStream();
            // Writing the members in separate calls checks that the stream carries on across a
            // member boundary between writes.
            using (GZipInflateStream inflate = new GZipInflateStream(output))
            {
                inflate.Write(first, 0, first.Length);
                inflate.Write(second, 0, second.Length);
            }
            Assert.Equal("first member\nsecond member\n", Encoding.ASCII.GetString(output.ToArray()));
        }

        /// <summary>
        /// Feeds all the compressed bytes in one Write; the output is complete only after Dispose
        /// has finished the stream.
        /// </summary>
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
            // SyntaxValidator runs first and passes on to the BlacklistValidator; the pattern
            // wants a name, an at sign and a domain with at least one dot.
            ValidatorBase chain = new SyntaxValidator(new BlacklistValidator(null, blackList), @"[\w.+-]+@[\w-]+(\.[\w-]+)+");
            // One error list is shared across all the calls below.
            ErrorList errors = new ErrorList();

            // A well-formed address not on the list passes both steps and gets the last step's
            // result.
            Assert.Equal(EmailValidationResult.BlacklistOk, chain.Validate("user@example.org", errors));
            Assert.Equal(EmailValidationResult.Invalid, chain.Validate("not an address", errors));
            // A blacklisted address fails the second step; the chain keeps the first step's result.
            Assert.Equal(EmailValidationResult.SyntaxOk, chain.Validate("spam@example.org", errors));
            // On its own, the blacklist step marks the listed address Invalid.
            Assert.Equal(EmailValidationResult.Invalid, new BlacklistValidator(null, blackList).Validate("spam@example.org", errors));
        }

        [Fact]
        public void EncoderDecodesBase64AndRefusesBadInput()
        {
            Assert.Equal("VXNlcm5hbWU6", PelsaLio.InetSuite.Encoder.EncodeToString("Username:", EncodeMethod.Base64));
            Assert.Equal("Username:", PelsaLio.InetSuite.Encoder.Decode("VXNlcm5hbWU6", EncodeMethod.Base64));
            // The asterisk is outside the Base64 alphabet, so decoding fails with the
            // wrong-symbols code.
            EncoderError error = Assert.Throws<EncoderError>(() => PelsaLio.InetSuite.Encoder.Decode("not*base64", EncodeMethod.Base64));
            Assert.Equal(EncoderError.ErrorWrongSymbolsCode, error.ErrorCode);
        }

        [Fact]
        public void TextAndDataHelpersWork()
        {
            byte[] bytes = Translator.GetBytes("\u00e4b", "utf-8");
            // In UTF-8 the a with diaeresis takes two bytes and b takes one.
            Assert.Equal(new byte[] { 0xc3, 0xa4, 0x62 }, bytes);
            Assert.Equal("\u00e4b", Translator.GetString(bytes, "utf-8"));
            // The encoding named in the XML declaration wins; with no declaration, the given
            // default comes back.
            Assert.Equal("windows-1252", XmlUtils.GetXmlCharSet(new[] { "<?xml version=\"1.0\" encoding=\"windows-1252\"?>", "<a/>" }, "utf-8"));
            Assert.Equal("utf-8", XmlUtils.GetXmlCharSet(new[] { "<a/>" }, "utf-8"));
            Assert.True(IpAddressUtils.IsPrivateUseIP("172.20.1.1"));
            Assert.False(IpAddressUtils.IsPrivateUseIP("172.32.1.1"));
            // A name that cannot be resolved is raised as SocketError.
            Assert.Throws<SocketError>(() => IpAddressUtils.GetBindingIPAddress("no.such.address", false));
            // RFC 2104 test vector.
            Assert.Equal("750c783e6ab0b503eaa86e310a5db738", CryptUtils.HMAC_MD5("what do ya want for nothing?", "Jefe"));

            MemoryStream stream = new MemoryStream();
            // Integers are written most significant byte first and read back the same way.
            EppUtils.WriteInt32(stream, 0x01020304);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, stream.ToArray());
            stream.Position = 0;
            Assert.Equal(0x01020304, EppUtils.ReadInt32(stream));
        }
    }
}
