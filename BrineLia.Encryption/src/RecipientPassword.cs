using System;
using System.Security.Cryptography;
using System.Text;

namespace BrineLia.Encryption
{
    /// <summary>
    /// Locks the master key with a password. A PBKDF2-derived key encrypts it into a nested blob in
    /// the same format.
    /// </summary>
    [Serializable]
    public class RecipientPassword : Recipient
    {
        private readonly string _hint;
        private readonly string _username;
        private readonly string _usertype;
        private int _iterations;
        private byte[] _salt;

        /// <summary>
        /// Construct from id, username, usertype and hint
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="salt">Salt</param>
        /// <param name="iterations">Iterations</param>
        /// <param name="userName">Username</param>
        /// <param name="userType">User type</param>
        /// <param name="hint">Hint</param>
        /// <param name="encryptedKey">Key, encrypted by password</param>
        public RecipientPassword(string id, byte[] salt, int iterations, string userName, string userType, string hint, byte[] encryptedKey) :
            this(id, userName, userType, hint)
        {
            _salt = salt;
            // The salt is stored before this check, but on failure the constructor throws, so no
            // object escapes.
            if (salt.Length < 8)
            {
                throw new Exception("Salt must be at least 8 bytes");
            }
            _iterations = iterations;
            EncryptedKey = encryptedKey;
        }

        /// <summary>
        /// Construct with given id
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="userName">Username</param>
        /// <param name="userType">User type</param>
        /// <param name="hint">Hint</param>
        public RecipientPassword(string id, string userName, string userType, string hint) : base(id, RecipientType.Password)
        {
            _username = userName;
            _usertype = userType;
            _hint = hint;
        }

        /// <summary>
        /// Construct with random id
        /// </summary>
        /// <param name="userName">Username</param>
        /// <param name="userType">User type</param>
        /// <param name="hint">Hint</param>
        public RecipientPassword(string userName, string userType, string hint)
            : base(Guid.NewGuid().ToString(), RecipientType.Password)
        {
            _username = userName;
            _usertype = userType;
            _hint = hint;
        }

        public byte[] Salt
        {
            get
            {
                return _salt;
            }
        }

        public int Iterations
        {
            get
            {
                return _iterations;
            }
        }

        public string Username
        {
            get
            {
                return _username;
            }
        }

        public string Usertype
        {
            get
            {
                return _usertype;
            }
        }

        public string Hint
        {
            get
            {
                return _hint;
            }
        }

        public override void EncryptKey(RecipientSecret secret, byte[] masterKey)
        {
            var passwordSecret = secret as RecipientSecretPassword;

            //generate salt
            using (var rng = new RNGCryptoServiceProvider())
            {
                // Every EncryptKey call replaces the salt and iterations. A stored EncryptedKey is
                // only readable with the salt and iterations from the same call.
                _salt = new byte[8];

                // create random bytes from RNGCryptoServiceProvider
                rng.GetBytes(_salt);

                // Stored with the salt, so keys wrapped with an earlier count (4096) still
                // unwrap; the key derivation stays HMAC-SHA1, which the stored data does not name.
                _iterations = 100000; //hardcoded iterations, we could ask caller for iterations count
                using (
                    var rfc2898DeriveBytes = new Rfc2898DeriveBytes(Encoding.GetEncoding("UTF-8").GetBytes(passwordSecret.Password),
                    _salt, _iterations))
                {
                    // 32 bytes, as required by EncryptedDataBsgne's master key size check.
                    var deriveData = rfc2898DeriveBytes.GetBytes(32);

                    // The master key is the plaintext here and the password-derived key is the
                    // master key, so the nested blob gets its own HMAC and hash.
                    var encryptedData = new EncryptedDataBsgne(masterKey, deriveData);
                    EncryptedKey = encryptedData.EncryptedData;
                }
            }
        }

        public override byte[] DecryptKey(RecipientSecret secret)
        {
            // A hard cast, so a wrong secret type throws InvalidCastException. A wrong password
            // fails the HMAC check in DecryptData.
            var passwordSecret = (RecipientSecretPassword)secret;

            using (var rfc2898DeriveBytes = new Rfc2898DeriveBytes(Encoding.GetEncoding("UTF-8").GetBytes(passwordSecret.Password),
                _salt, _iterations))
            {
                var deriveData = rfc2898DeriveBytes.GetBytes(32);
                var encryptedData = new EncryptedDataBsgne(EncryptedKey);
                return encryptedData.DecryptData(deriveData);
            }
        }
    }
}
