/*
 * Base for a party that holds the data key wrapped under its own secret. Subclasses set
 * EncryptedKey in EncryptKey and unwrap it again in DecryptKey.
 */
using System;

namespace BrineLia.Encryption
{
    [Serializable]
    public abstract class Recipient
    {
        private readonly string _id;
        private readonly RecipientType _type;
        /// <summary>
        /// Set only by subclasses; stays null until EncryptKey runs or a constructor supplies it.
        /// </summary>
        private byte[] _encryptedKey;

        protected Recipient(string id, RecipientType type)
        {
            _id = id;
            _type = type;
        }

        /// <summary>
        /// Used as the key of EncryptedDataBsgne's recipient map, so a later recipient with the
        /// same id replaces an earlier one.
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
        }

        public byte[] EncryptedKey
        {
            get
            {
                return _encryptedKey;
            }
            protected set
            {
                _encryptedKey = value;
            }
        }

        public RecipientType Type
        {
            get
            {
                return _type;
            }
        }

        public abstract byte[] DecryptKey(RecipientSecret secret);
        public abstract void EncryptKey(RecipientSecret secret, byte[] masterKey);
    }
}
