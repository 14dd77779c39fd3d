// Stand-in for OpenNETCF.Security.Cryptography.PasswordDeriveBytes, which no registry serves.
// Only the members that Sydevia.ParkMaster.Common's Crypt calls; the framework's
// System.Security.Cryptography.PasswordDeriveBytes derives the key.
namespace OpenNETCF.Security.Cryptography
{
    public class PasswordDeriveBytes
    {
        private readonly System.Security.Cryptography.PasswordDeriveBytes _derive;

        public PasswordDeriveBytes(string password, byte[] salt)
        {
            _derive = new System.Security.Cryptography.PasswordDeriveBytes(password, salt);
        }

        public byte[] GetBytes(int cb)
        {
            return _derive.GetBytes(cb);
        }
    }
}
