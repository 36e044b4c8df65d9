using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BrineLia.Encryption
{
    /// <summary>
    /// Builds and reads one self-describing blob: Magic, a version byte, a 4-byte big-endian
    /// ciphertext length, the IV, the AES-CBC ciphertext, an HMAC-SHA256 keyed from the master key,
    /// then a SHA-256 over everything before it. Recipients carry the master key separately, each
    /// locked their own way.
    /// </summary>
    public class EncryptedDataBsgne
    {
        /// <summary>
        /// Master key size, and the size of the derived k1 and k2 keys; EncryptData(byte[], byte[])
        /// rejects any other master key length.
        /// </summary>
        private const int KeySize = 32;
        /// <summary>
        /// Must equal the AES block size; the IV is written and read at this fixed width.
        /// </summary>
        private const int IvSize = 16;
        private const int HmacSize = 32;
        private const int HashSize = 32;
        private const int LengthLen = 4;
        private const int VersionLen = 1;
        /// <summary>
        /// Applies to both derivations from the master key. Changing it, or either salt, makes
        /// existing blobs fail the HMAC check.
        /// </summary>
        private const int K1K2Iterations = 4096;

        /// <summary>
        /// Fixed, distinct salts so that k1 (the cipher key) and k2 (the HMAC key) differ while
        /// both come from one master key.
        /// </summary>
        private static readonly byte[] K1Salt = { 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11 };
        private static readonly byte[] K2Salt = { 0x22, 0x22, 0x22, 0x22, 0x22, 0x22, 0x22, 0x22 };
        private static readonly byte[] Magic = { 0x42, 0x53, 0x47, 0x4E, 0x45 };
        /// <summary>
        /// Keeps insertion order; the map below indexes the same objects by Id, and a later
        /// recipient with a duplicate Id replaces the earlier one in the map only.
        /// </summary>
        private readonly List<Recipient> _recipients;
        private readonly Dictionary<string, Recipient> _recipientsMap;
        /// <summary>
        /// Stays null when the instance is built from recipients alone; AddRecipient and
        /// ReplaceEncryptedData skip their checks in that case.
        /// </summary>
        private byte[] _encryptedData;

        /// <summary>
        /// Construct key, encrypt given data with new key with default recipient/type keystore_file_password/password
        /// </summary>
        /// <param name="plainData">Data to be encrypted</param>
        /// <param name="defaultRecipient">Default recipient</param>
        /// <param name="defaultRecipientSecret">Password or certificate to access default recipient's key</param>
        public EncryptedDataBsgne(byte[] plainData, Recipient defaultRecipient, RecipientSecret defaultRecipientSecret)
        {
            // Any failure, including a null recipient or a failed key wrap, is rethrown wrapped in
            // EncryptionException.
            try
            {
                //encrypt data with random key
                var encKey = EncryptData(plainData);
                //encrypt random key with default recipient
                defaultRecipient.EncryptKey(defaultRecipientSecret, encKey);

                //set recipients
                _recipients = new List<Recipient> { defaultRecipient };
                // The map is filled only after the key has been wrapped, so a failed wrap leaves
                // no recipient registered.
                _recipientsMap = new Dictionary<string, Recipient>();
                _recipientsMap[defaultRecipient.Id] = defaultRecipient;
            }
            catch (Exception ex)
            {
                throw new EncryptionException("exception while constructing instance", ex);
            }
        }

        /// <summary>
        /// Construct from encrypted data and known recipients, default recipient is assumed 
        /// since we can't access its key without knowing default recipient's key
        /// </summary>
        /// <param name="encryptedData">Pre-encrypted data</param>
        /// <param name="recipients">List of recipients</param>
        public EncryptedDataBsgne(byte[] encryptedData, Recipient[] recipients)
        {
            try
            {
                // The blob is checked for format and hash here, but not for the HMAC, which needs
                // the master key.
                _encryptedData = encryptedData;
                CheckDataFormat();

                _recipients = new List<Recipient>();
                // A null array throws here and is wrapped in EncryptionException.
                _recipients.AddRange(recipients);
                _recipientsMap = new Dictionary<string, Recipient>();
                foreach (var recipient in _recipients)
                {
                    _recipientsMap[recipient.Id] = recipient;
                }
            }
            catch (Exception ex)
            {
                throw new EncryptionException("exception while constructing instance", ex);
            }
        }

        /// <summary>
        /// Construct with just known recipients, no available default recipient
        /// </summary>
        /// <param name="recipients"> List of recipients</param>
        public EncryptedDataBsgne(Recipient[] recipients)
        {
            try
            {
                _recipients = new List<Recipient>();
                _recipients.AddRange(recipients);
                _recipientsMap = new Dictionary<string, Recipient>();
                foreach (var recipient in _recipients)
                {
                    _recipientsMap[recipient.Id] = recipient;
                }
            }
            catch (Exception ex)
            {
                throw new EncryptionException("exception while constructing instance", ex);
            }
        }

        /// <summary>
        /// Construct from plain data and known master key, no available recipients
        /// </summary>
        /// <param name="plainData">Data to encrypt</param>
        /// <param name="masterKey"> Master key used to encrypt data</param>
        public EncryptedDataBsgne(byte[] plainData, byte[] masterKey)
        {
            try
            {
                // The master key is used as is, with no recipient to wrap it; the caller must keep
                // it in order to decrypt.
                EncryptData(plainData, masterKey);

                _recipients = new List<Recipient>();
                _recipientsMap = new Dictionary<string, Recipient>();
            }
            catch (Exception ex)
            {
                throw new EncryptionException("exception while constructing instance", ex);
            }
        }

        /// <summary>
        /// Construct from data only, to decrypt we need master key from recipient
        /// </summary>
        /// <param name="encryptedData"> Data encrypted using master key</param>
        public EncryptedDataBsgne(byte[] encryptedData)
        {
            try
            {
                _encryptedData = encryptedData;
                // Structure and SHA-256 are checked now; the HMAC is checked only when DecryptData
                // is given the master key.
                CheckDataFormat();

                _recipients = new List<Recipient>();
                _recipientsMap = new Dictionary<string, Recipient>();
            }
            catch (Exception ex)
            {
                throw new EncryptionException("exception while constructing instance", ex);
            }
        }

        /// <summary>
        /// Get EncryptedData, can't be changed from outside
        /// </summary>
        public byte[] EncryptedData
        {
            get
            {
                // Returns the live array, so callers can still change its bytes.
                return _encryptedData;
            }
        }

        /// <summary>
        /// Get list of recipients, can't be changed from outside
        /// </summary>
        public List<Recipient> Recipients
        {
            get
            {
                // Returns the live list; adding to it bypasses the Id map used by DecryptData and
                // ReplaceEncryptedData.
                return _recipients;
            }
        }


        private int GetVersionOffset()
        {
            return Magic.Length;
        }

        private int GetLengthOffset()
        {
            return Magic.Length + VersionLen;
        }

        private int GetIvOffset()
        {
            return Magic.Length + VersionLen + LengthLen;
        }

        /// <summary>
        /// HMAC and hash are the last 64 bytes, located from the end, not from the length field.
        /// </summary>
        private int GetHmacOffset()
        {
            return _encryptedData.Length - HmacSize - HashSize;
        }

        private int GetHashOffset()
        {
            return _encryptedData.Length - HashSize;
        }

        /// <summary>
        /// Fixed overhead is 5 + 1 + 4 + 16 + 32 + 32 = 90 bytes. For example, a 10-byte plaintext
        /// pads to 16 bytes of ciphertext, which gives a 106-byte blob.
        /// </summary>
        private int GetMetadataLength()
        {
            return Magic.Length + VersionLen + LengthLen + IvSize + HmacSize + HashSize;
        }

        /// <summary>
        /// Reads the 4-byte big-endian length field. Only CheckDataFormat guarantees that the field
        /// matches the real size.
        /// </summary>
        private int GetDataLength()
        {
            var lenBytes = new byte[LengthLen];
            Array.Copy(_encryptedData, GetLengthOffset(), lenBytes, 0, LengthLen);
            return BytesToInt32Be(lenBytes);
        }

        private int GetHmacDataLength()
        {
            // The HMAC covers everything from Magic through the ciphertext.
            return Magic.Length + VersionLen + LengthLen + IvSize + GetDataLength();
        }

        private int GetHashDataLength()
        {
            // The hash covers everything the HMAC covers, plus the HMAC itself.
            return GetHmacDataLength() + HmacSize;
        }

        private byte[] GetIVBytes()
        {
            var ivBytes = new byte[IvSize];
            Array.Copy(_encryptedData, GetIvOffset(), ivBytes, 0, IvSize);
            return ivBytes;
        }

        private int GetDataOffset()
        {
            return Magic.Length + VersionLen + LengthLen + IvSize;
        }

        private byte[] GetDataBytes()
        {
            var dataBytes = new byte[GetDataLength()];
            Array.Copy(_encryptedData, GetDataOffset(), dataBytes, 0, GetDataLength());
            return dataBytes;
        }

        /// <summary>
        /// Order matters: the minimum length is checked first so that the later fixed-offset reads
        /// stay inside the array. A null blob throws NullReferenceException.
        /// </summary>
        public void CheckDataFormat()
        {
            //check length
            if (_encryptedData.Length < Magic.Length + VersionLen + LengthLen + IvSize + HmacSize + HashSize)
            {
                throw new Exception("data too short");
            }

            //check magic
            if (!CompareBytes(Magic, 0, _encryptedData, 0, Magic.Length))
            {
                throw new Exception("bad magic - expected BSGNE");
            }

            //check version
            if (_encryptedData[GetVersionOffset()] != 0x01)
            {
                throw new Exception("bad version - expected 0x01");
            }

            //check length
            if (GetDataLength() != _encryptedData.Length - GetMetadataLength())
            {
                throw new Exception("bad length field");
            }


            //check hash
            CheckHash();
        }

        private void CheckHash()
        {
            using (var sha256 = new SHA256CryptoServiceProvider())
            {
                var hash = sha256.ComputeHash(_encryptedData, 0, GetHashDataLength());
                if (!CompareBytes(hash, 0, _encryptedData, GetHashOffset(), HashSize))
                {
                    throw new EncryptionException("hash check failed");
                }
            }
        }

        /// <summary>
        /// Returns early at the first differing byte. The caller must ensure that both ranges are
        /// in bounds.
        /// </summary>
        public bool CompareBytes(byte[] b1, int offset1, byte[] b2, int offset2, int length)
        {
            for (int index = 0; index < length; index++)
            {
                if (b1[index + offset1] != b2[index + offset2])
                {
                    return false;
                }
            }
            return true;
        }




        /// <summary>
        /// Encrypt given data with a new random key, store it in this instance and return the key
        /// </summary>
        /// <param name="plainData">data to encrypt</param>
        /// <returns> random encryption key used for the data</returns>
        public byte[] EncryptData(byte[] plainData)
        {
            try
            {
                using (var rng = new RNGCryptoServiceProvider())
                {
                    var key = new byte[KeySize];
                    // create random bytes from RNGCryptoServiceProvider
                    rng.GetBytes(key);

                    EncryptData(plainData, key);

                    return key;
                }
            }
            catch (Exception ex)
            {
                throw new EncryptionException("failed to encrypt data", ex);
            }
        }

        /// <summary>
        /// The key is derived exactly as in EncryptData. A wrong master key throws here, before any
        /// decryption is tried.
        /// </summary>
        public void CheckHmac(byte[] masterKey)
        {
            byte[] k2key;
            using (var keyDeriver = new Rfc2898DeriveBytes(masterKey, K2Salt, K1K2Iterations))
            {
                k2key = keyDeriver.GetBytes(KeySize);
            }

            using (var hmacsha256 = new HMACSHA256(k2key))
            {
                var hmac = hmacsha256.ComputeHash(_encryptedData, 0, GetHmacDataLength());
                if (!CompareBytes(hmac, 0, _encryptedData, GetHmacOffset(), HmacSize))
                {
                    throw new EncryptionException("failed to verify hmac befor decryption");
                }
            }
        }

        /// <summary>
        /// Encrypt given data with the master key and replace this instance's encrypted data
        /// </summary>
        /// <param name="plainData">Data to encrypt</param>
        /// <param name="masterKey">Master key</param>
        public void EncryptData(byte[] plainData, byte[] masterKey)
        {
            try
            {
                using (var rng = new RNGCryptoServiceProvider())
                {
                    using (var rijndael = new AesCryptoServiceProvider())
                    {
                        //extract master key
                        {
                            var key = masterKey;
                            // The null check must come before the Length access on the alias
                            // below.
                            if (masterKey == null)
                            {
                                throw new NullReferenceException("master key can't be null");
                            }
                            if (key.Length != KeySize)
                            {
                                throw new Exception("bad key size");
                            }

                            //derive k1, k2 keys
                            byte[] k1Key;
                            using (var keyDeriver = new Rfc2898DeriveBytes(key, K1Salt, K1K2Iterations))
                            {
                                k1Key = keyDeriver.GetBytes(KeySize);
                            }
                            byte[] k2Key;
                            using (var keyDeriver = new Rfc2898DeriveBytes(key, K2Salt, K1K2Iterations))
                            {
                                k2Key = keyDeriver.GetBytes(KeySize);
                            }

                            //generate IV
                            var iv = new byte[rijndael.BlockSize / 8];
                            // create random bytes from RNGCryptoServiceProvider
                            rng.GetBytes(iv);

                            //encrypt data 
                            rijndael.Key = k1Key;
                            rijndael.IV = iv;
                            rijndael.Mode = CipherMode.CBC;
                            rijndael.Padding = PaddingMode.PKCS7;
                            var memoryStream = new MemoryStream();
                            byte[] encryptedData;
                            using (var encryptor = rijndael.CreateEncryptor())
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                //write
                                cryptoStream.Write(plainData, 0, plainData.Length);
                                // Writes the final PKCS7 padding block; without it the ciphertext
                                // would be truncated.
                                cryptoStream.FlushFinalBlock();
                                encryptedData = memoryStream.ToArray();
                            }

                            //prepare sizes
                            // Stored big-endian; BytesToInt32Be reverses it on read.
                            var lenBytes = Int32ToBytesBe(encryptedData.Length);
                            var allData = new byte[Magic.Length + VersionLen + lenBytes.Length + iv.Length + encryptedData.Length + HmacSize + HashSize];

                            //copy magic bytes
                            int finalOffset = 0;
                            Array.Copy(Magic, 0, allData, finalOffset, Magic.Length);
                            finalOffset += Magic.Length;
                            //copy version bytes
                            allData[finalOffset] = 0x01;
                            finalOffset += VersionLen;
                            //copy length bytes
                            Array.Copy(lenBytes, 0, allData, finalOffset, lenBytes.Length);
                            finalOffset += lenBytes.Length;
                            //copy iv bytes
                            Array.Copy(iv, 0, allData, finalOffset, iv.Length);
                            finalOffset += iv.Length;
                            //copy data bytes
                            Array.Copy(encryptedData, 0, allData, finalOffset, encryptedData.Length);
                            finalOffset += encryptedData.Length;

                            //hmac followed by hash of all above data, key and other parameters are lost
                            //calculate hmac sha256 of above data to ensure at least one recipient (or default recipient) can decrypt data
                            using (var hmacsha256 = new HMACSHA256(k2Key))
                            {
                                var hmac = hmacsha256.ComputeHash(allData, 0, finalOffset);

                                //copy hmac bytes
                                Array.Copy(hmac, 0, allData, finalOffset, hmac.Length);
                                finalOffset += hmac.Length;
                            }

                            //calculate sha256 of all data including hmac to ensure data integrity
                            using (var sha256 = new SHA256CryptoServiceProvider())
                            {
                                var hash = sha256.ComputeHash(allData, 0, finalOffset);

                                //copy hash bytes
                                Array.Copy(hash, 0, allData, finalOffset, hash.Length);
                                finalOffset += hash.Length;
                            }

                            //encrypted data ready
                            _encryptedData = allData;
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                throw new EncryptionException("exception while encrypting data", ex);
            }
        }

        /// <summary>
        /// Decrypt data given a recipient and matching secret, recipient's key is decrypted with recipient's secret
        /// </summary>
        /// <param name="recipientId"> Recipient id</param>
        /// <param name="recipientSecret"> Secret of the recipient</param>
        /// <returns> </returns>
        public byte[] DecryptData(string recipientId, RecipientSecret recipientSecret)
        {
            try
            {
                var key = _recipientsMap[recipientId].DecryptKey(recipientSecret);
                return DecryptData(key);
            }
            catch (Exception ex)
            {
                throw new EncryptionException("exception while decrypting data", ex);
            }
        }


        /// <summary>
        /// Decrypt encryptedData and returns byte[] of unencrypted data
        /// </summary>
        /// <param name="masterKey">Master key used to encrypt data</param>
        /// <returns></returns>
        public byte[] DecryptData(byte[] masterKey)
        {
            try
            {
                //derive k1, k2 keys
                byte[] k1Key;
                using (var keyDeriver = new Rfc2898DeriveBytes(masterKey, K1Salt, K1K2Iterations))
                {
                    k1Key = keyDeriver.GetBytes(KeySize);
                }

                //check whole data and hmac
                CheckHash();
                CheckHmac(masterKey);

                //decrypt
                using (var rijndael = new AesCryptoServiceProvider())
                {
                    // KeySize is set before Key; k1 is 32 bytes, which needs 256.
                    rijndael.KeySize = 256;
                    rijndael.Key = k1Key;
                    rijndael.IV = GetIVBytes();
                    rijndael.Mode = CipherMode.CBC;
                    rijndael.Padding = PaddingMode.PKCS7;
                    using (var decryptor = rijndael.CreateDecryptor())
                    using (var cryptoStream = new CryptoStream(new MemoryStream(GetDataBytes(), false),
                        decryptor, CryptoStreamMode.Read))
                    {
                        var decryptedStream = new MemoryStream();
                        //write
                        var cbBuffer = new byte[1024];
                        // Reads until the stream ends, so output of any length is collected; PKCS7
                        // padding is removed by the decryptor.
                        while (true)
                        {
                            var readSize = cryptoStream.Read(cbBuffer, 0, cbBuffer.Length);
                            if (readSize == 0)
                            {
                                break;
                            }
                            decryptedStream.Write(cbBuffer, 0, readSize);
                        }
                        //return as bytes
                        return decryptedStream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new EncryptionException("exception while decrypting data", ex);
            }
        }


        public byte[] Int32ToBytesBe(int len)
        {
            // BitConverter follows machine byte order; the reverse produces big-endian only on
            // little-endian hosts.
            byte[] lenBytes = BitConverter.GetBytes(len);
            Array.Reverse(lenBytes);
            return lenBytes;
        }

        /// <summary>
        /// Expects exactly 4 bytes. The input is copied before it is reversed, so the caller's
        /// array is left as it was.
        /// </summary>
        public int BytesToInt32Be(byte[] data)
        {
            var lenBytes = new byte[data.Length];
            Array.Copy(data, 0, lenBytes, 0, data.Length);
            Array.Reverse(lenBytes);
            return BitConverter.ToInt32(lenBytes, 0);
        }


        /// <summary>
        /// Add new recipient to this instance, use old recipient key in data to decrypt and encrypt with new recipient's key
        /// </summary>
        /// <param name="oldRecipient">Old recipient for the decryption of current encrypted data</param>
        /// <param name="oldRecipientSecret">Old recipient secret</param>
        /// <param name="newRecipient">New recipient</param>
        /// <param name="newRecipientSecret">New recipient secret</param>
        public void AddRecipient(Recipient oldRecipient, RecipientSecret oldRecipientSecret, Recipient newRecipient,
            RecipientSecret newRecipientSecret)
        {
            try
            {
                // With no blob present, the old recipient's key cannot be checked against data and
                // is wrapped for the new recipient unchecked.
                if (EncryptedData != null)
                {
                    CheckDataFormat();
                }

                var key = oldRecipient.DecryptKey(oldRecipientSecret);
                if (EncryptedData != null)
                {
                    // Proves that the recovered key really opens this blob, before anyone else is
                    // given access to it.
                    CheckHmac(key);
                }

                // The new recipient is added only after a successful wrap, so a failure leaves the
                // recipient list unchanged.
                newRecipient.EncryptKey(newRecipientSecret, key);

                _recipients.Add(newRecipient);
                _recipientsMap[newRecipient.Id] = newRecipient;
            }
            catch (Exception ex)
            {
                throw new EncryptionException("exception while adding recipient", ex);
            }
        }
        /// <summary>
        /// Replace encrypted data while keeping current encryption key
        /// </summary>
        /// <param name="newPlainData">New unencrypted data</param>
        /// <param name="recipientId">Recipient id</param>
        /// <param name="recipientSecret">Recipient secret</param>
        public void ReplaceEncryptedData(byte[] newPlainData, string recipientId, RecipientSecret recipientSecret)
        {
            try
            {
                var recipient = _recipientsMap[recipientId];
                ReplaceEncryptedData(newPlainData, recipient, recipientSecret);
            }
            catch (Exception ex)
            {
                throw new EncryptionException("exception while replacing enc data", ex);
            }
        }

        /// <summary>
        /// Keeps the same master key, so every existing recipient can still decrypt the new
        /// content; only the IV and ciphertext change.
        /// </summary>
        public void ReplaceEncryptedData(byte[] newPlainData, Recipient recipient, RecipientSecret recipientSecret)
        {
            try
            {
                var key = recipient.DecryptKey(recipientSecret);
                if (EncryptedData != null)
                {
                    CheckHmac(key);
                }
                EncryptData(newPlainData, key);
            }
            catch (Exception ex)
            {
                throw new EncryptionException("exception while replacing enc data", ex);
            }
        }
    }

}
