using System.Security.Cryptography;

namespace WelveRio.Helpers
{
    // One-time codes mailed to a user for account recovery (stored on the user as OTPCode).
    public static class OTPGenerator
    {
        private const int Length = 6;

        // A random code of six digits.
        public static string CreateOTP()
        {
            var digits = new char[Length];
            var bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < Length; i++)
                {
                    rng.GetBytes(bytes);
                    digits[i] = (char)('0' + System.BitConverter.ToUInt32(bytes, 0) % 10);
                }
            }
            return new string(digits);
        }
    }
}
