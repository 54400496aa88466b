/*
 * Checks and creates account passwords in the account table, storing them as salted PBKDF2 hashes.
 * CheckAccount either verifies a stored hash through VerifyPassword or, for a plain stored value,
 * compares it and rewrites it through HashPassword. CreateAccount inserts a hashed row and then
 * confirms it through CheckAccount. Hashing and verifying both derive keys through DeriveKey, so
 * its parameters must match for every stored hash.
 */
using System;
using System.Data;
using System.Security.Cryptography;

namespace StoriesApplication.DAO
{
    public class Accounts
    {
        public static bool CheckAccount(string username, string password)
        {
            string query = "SELECT password FROM account WHERE username = @username";
            DataTable data = DataProvider.ExecuteQuery(query, new object[] { username });
            if (data.Rows.Count == 0) return false;
            string stored = data.Rows[0]["password"].ToString();
            if (stored.StartsWith("pbkdf2:")) return VerifyPassword(password, stored);
            // A row written before passwords were hashed holds the password itself; a match
            // stores it hashed from then on.
            if (stored != password) return false;
            DataProvider.ExecuteNonQuery("UPDATE account SET password = @password WHERE username = @username", new object[] { HashPassword(password), username });
            return true;
        }

        public static bool CreateAccount(string username, string password)
        {
            try
            {
                string query = "INSERT INTO account (username, password) VALUES ( @username , @password )";
                DataProvider.ExecuteNonQuery(query, new object[] { username, HashPassword(password) });
                // Reading the row back through CheckAccount confirms that the stored hash verifies
                // against the given password; any exception from the insert or from the check
                // returns false instead of propagating.
                return CheckAccount(username, password);

            }
            catch
            {
                return false;
            }
        }

        // Stored as "pbkdf2:salt:hash", salt and hash in base64.
        private static string HashPassword(string password)
        {
            byte[] salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            return "pbkdf2:" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(DeriveKey(password, salt));
        }

        private static bool VerifyPassword(string password, string stored)
        {
            // Splitting "pbkdf2:salt:hash" gives three parts, with the salt at index 1 and the
            // hash at index 2; base64 never contains a colon.
            string[] parts = stored.Split(':');
            byte[] expected = Convert.FromBase64String(parts[2]);
            byte[] actual = DeriveKey(password, Convert.FromBase64String(parts[1]));
            // Unequal lengths make diff nonzero before the loop, and the loop ORs in every byte
            // difference without stopping early, so true needs all bytes to match.
            int diff = expected.Length ^ actual.Length;
            for (int i = 0; i < Math.Min(expected.Length, actual.Length); i++) diff |= expected[i] ^ actual[i];
            return diff == 0;
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            // 100000 iterations of HMAC-SHA256 give 32 bytes, stored as 44 base64 characters after
            // the 24 of the 16-byte salt. Changing any of these values makes existing hashes fail
            // to verify.
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 100000, HashAlgorithmName.SHA256)) return pbkdf2.GetBytes(32);
        }

    }
}
