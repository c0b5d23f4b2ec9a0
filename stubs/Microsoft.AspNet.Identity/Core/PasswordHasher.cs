// Stand-in for Microsoft.AspNet.Identity.PasswordHasher (package Microsoft.AspNet.Identity.Core): the v2 hash format.
using System;
using System.Security.Cryptography;

namespace Microsoft.AspNet.Identity
{
    public enum PasswordVerificationResult
    {
        Failed = 0,
        Success = 1,
        SuccessRehashNeeded = 2
    }

    /// <summary>base64(0x00 | 16-byte salt | 32-byte PBKDF2-HMAC-SHA1 subkey, 1000 iterations).</summary>
    public class PasswordHasher
    {
        private const int SaltSize = 16;
        private const int SubkeySize = 32;
        private const int Iterations = 1000;

        /// <summary>
        /// Neither method here is virtual, and the class implements no IPasswordHasher, unlike the
        /// library's PasswordHasher, so a subclass cannot override hashing or verification.
        /// </summary>
        public string HashPassword(string password)
        {
            if (password == null) throw new ArgumentNullException(nameof(password));
            var output = new byte[1 + SaltSize + SubkeySize];
            using (var derive = new Rfc2898DeriveBytes(password, SaltSize, Iterations))
            {
                Buffer.BlockCopy(derive.Salt, 0, output, 1, SaltSize);
                Buffer.BlockCopy(derive.GetBytes(SubkeySize), 0, output, 1 + SaltSize, SubkeySize);
            }
            return Convert.ToBase64String(output);
        }

        public PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
            if (providedPassword == null) throw new ArgumentNullException(nameof(providedPassword));
            if (hashedPassword == null) return PasswordVerificationResult.Failed;
            byte[] stored;
            try
            {
                stored = Convert.FromBase64String(hashedPassword);
            }
            catch (FormatException)
            {
                return PasswordVerificationResult.Failed;
            }
            if (stored.Length != 1 + SaltSize + SubkeySize || stored[0] != 0) return PasswordVerificationResult.Failed;

            var salt = new byte[SaltSize];
            Buffer.BlockCopy(stored, 1, salt, 0, SaltSize);
            byte[] actual;
            using (var derive = new Rfc2898DeriveBytes(providedPassword, salt, Iterations))
                actual = derive.GetBytes(SubkeySize);

            int diff = 0;
            for (int i = 0; i < SubkeySize; i++) diff |= actual[i] ^ stored[1 + SaltSize + i];
            return diff == 0 ? PasswordVerificationResult.Success : PasswordVerificationResult.Failed;
        }
    }
}
