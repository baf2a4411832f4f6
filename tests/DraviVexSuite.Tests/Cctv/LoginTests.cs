using System;
using JaldeMex.CCTV;
using Xunit;

namespace DraviVexSuite.Tests.Cctv
{
    public class LoginTests
    {
        [Theory]
        [InlineData(RCPassHasher.SecureHash, "/vNB+F2HQ559kaLUZbmHHvZrXpg=", "YvVV1DFzlC+FcwcBziNRMrY8JPc=")]
        [InlineData(RCPassHasher.MessageDigest5, "M+GyMqTm+gAopmcHU3SaFw==", "F79PkKAhKUhLVGsciWizXw==")]
        [InlineData(RCPassHasher.SecureHash512,
            "lcia3d5QY1fsXv0O5BrCQe/W+xAJp2gMFQHqgXA0K4y/Dy2Ti1YpVJDxnx/F+ijQmxWE6qCcmmsvd3YjKZzVIQ==",
            "xFjoRCglAv02kiuSgfRCrmiB/0UYFqJ8i4DIXfYEZRbE0l1QRD6BsWw3bqyQsKBUFJu4p3Iy0aKhIGjtirLY9w==")]
        [InlineData(RCPassHasher.PlainText, "s3cret", "s3cret")]
        public void Login_HashesPasswordWithServerCookie(string algorithm, string passHash, string loginHash)
        {
            Assert.Equal(passHash, RCPassHasher.HashPassword(algorithm, "s3cret"));
            Assert.Equal(loginHash, RCPassHasher.HashPassword(algorithm, "s3cret", "c00kie"));

            RCLogin login = new RCLogin(new RCAuthInfo(algorithm, "c00kie"), "admin", "s3cret", "session1");
            Assert.Equal(loginHash, login.PassHash);
            Assert.Equal("c00kie", login.HashCookie);
        }

        [Fact]
        public void Login_RefusesWhatCannotBeHashed()
        {
            Assert.Throws<NotSupportedException>(() => RCPassHasher.HashPassword("SHA256", "s3cret", "c"));
            Assert.Throws<ArgumentException>(() => RCPassHasher.HashPassword(RCPassHasher.SecureHash, "", "c"));
            Assert.Throws<ArgumentException>(() => new RCLogin(new RCAuthInfo(RCPassHasher.SecureHash, "c"), "admin", "", "s"));

            // Without an algorithm no credentials are needed or kept.
            RCLogin open = new RCLogin(new RCAuthInfo(null, null), null, null, null);
            Assert.Null(open.PassHash);
            Assert.NotNull(open.Timestamp);
        }
    }
}
