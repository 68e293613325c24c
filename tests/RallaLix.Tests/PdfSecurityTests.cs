using System.Text;
using RallaLix.Engine.Pdf.Cos.Security;
using Xunit;

namespace RallaLix.Tests
{
    public class PdfSecurityTests
    {
        private static sbyte[] Bytes(string s) => (sbyte[])(object)Encoding.ASCII.GetBytes(s);

        [Fact]
        public void Rc4MatchesKnownVectorAndIsItsOwnInverse()
        {
            sbyte[] cipher = RC4.Process(Bytes("Key"), Bytes("Plaintext"));
            byte[] raw = (byte[])(object)cipher;
            Assert.Equal("BBF316E8D940AF0AD3", System.Convert.ToHexString(raw));
            Assert.Equal("Plaintext", Encoding.ASCII.GetString((byte[])(object)RC4.Process(Bytes("Key"), cipher)));
        }
    }
}
