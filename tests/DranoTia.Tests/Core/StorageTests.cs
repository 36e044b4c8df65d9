/*
 * Tests the encryption and disk storage services. EncryptionService with PasswordRecipientFactory
 * encrypts bytes, DiskSecurePersistenceService pairs it with FileStorageService, and
 * DiskObjectPersistenceService stores typed objects under keys in a folder. Each key gives a data
 * file named by the key and a metadata file with CryptoMetadataFileSuffix appended, and results
 * carry Data and HasViolations.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BrineLia.Encryption;
using BrineLia.Encryption.Services;
using BrineLia.Storage;
using Xunit;

namespace DranoTia.Tests.Core
{
    /// <summary>
    /// The type the object store saves and loads in these tests.
    /// </summary>
    [Serializable]
    public class StoredItem
    {
        public string Name { get; set; }
    }

    public class StorageTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dranotia-store-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so each test gets
        /// and removes its own temporary folder.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        [Fact]
        public void Encryption_service_round_trips_and_does_not_store_plain_text()
        {
            var service = new EncryptionService(new PasswordRecipientFactory());
            var plain = Encoding.UTF8.GetBytes("signature data");

            var encrypted = service.Encrypt(plain);
            Assert.False(encrypted.HasViolations);
            Assert.DoesNotContain("signature data", Encoding.UTF8.GetString(encrypted.Data.EncryptedData));

            Assert.Equal(plain, service.Decrypt(encrypted.Data).Data);
        }

        [Fact]
        public void Password_recipient_wraps_with_a_costly_derivation_and_still_opens_keys_wrapped_with_the_former_count()
        {
            var password = new RecipientSecretPassword("secret".ToCharArray());
            // The master key is the 32 bytes 0, 1, ..., 31.
            var masterKey = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
            var recipient = new RecipientPassword("user", "type", "hint");

            recipient.EncryptKey(password, masterKey);

            // EncryptKey chooses the iteration count, which must be at least 100000.
            Assert.True(recipient.Iterations >= 100000);
            Assert.Equal(masterKey, recipient.DecryptKey(password));
            var salt = new byte[8];
            // Wraps a key as the former 4096-iteration derivation did: PBKDF2 over the UTF-8
            // password and an 8-byte salt gives a 32-byte wrapping key. A recipient built with the
            // same salt and count must still unwrap it.
            using (var derive = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes("secret"), salt, 4096))
            {
                var stored = new RecipientPassword("id", salt, 4096, "user", "type", "hint", new EncryptedDataBsgne(masterKey, derive.GetBytes(32)).EncryptedData);
                Assert.Equal(masterKey, stored.DecryptKey(password));
            }
        }

        [Fact]
        public void Disk_persistence_saves_loads_lists_and_deletes_encrypted_objects()
        {
            var secure = new DiskSecurePersistenceService(new EncryptionService(new PasswordRecipientFactory()), new FileStorageService());
            var store = new DiskObjectPersistenceService<StoredItem>(secure, Directory.CreateDirectory(_folder).FullName);

            Assert.False(store.SaveObject("a", new StoredItem { Name = "first" }).HasViolations);
            Assert.False(store.SaveObject("b", new StoredItem { Name = "second" }).HasViolations);
            // The saved file for key a must not hold the object's text in plain form.
            Assert.DoesNotContain("first", File.ReadAllText(Path.Combine(_folder, "a")));

            Assert.Equal("first", store.LoadObject("a").Data.Name);
            // The test does not rely on the order LoadAll returns, so names are sorted before
            // comparing.
            Assert.Equal(new[] { "first", "second" }, store.LoadAll().Data.Select(i => i.Name).OrderBy(n => n));

            // The deletion has ended when DeleteObject returns.
            Assert.False(store.DeleteObject("a").HasViolations);
            // Neither the data file nor its metadata file may remain.
            Assert.False(File.Exists(Path.Combine(_folder, "a")) || File.Exists(Path.Combine(_folder, "a" + secure.CryptoMetadataFileSuffix)));
            Assert.Equal(new[] { "second" }, store.LoadAll().Data.Select(i => i.Name));
            Assert.True(store.LoadObject("a").HasViolations);
        }

        [Fact]
        public void Disk_persistence_reports_what_it_fails_to_save_load_or_delete()
        {
            var secure = new DiskSecurePersistenceService(new EncryptionService(new PasswordRecipientFactory()), new FileStorageService());
            var store = new DiskObjectPersistenceService<StoredItem>(secure, Directory.CreateDirectory(_folder).FullName);
            Assert.False(store.SaveObject("a", new StoredItem { Name = "first" }).HasViolations);
            Assert.False(store.SaveObject("b", new StoredItem { Name = "second" }).HasViolations);

            // An object whose metadata file is lost is left out, with its violation.
            File.Delete(Path.Combine(_folder, "b" + secure.CryptoMetadataFileSuffix));
            var all = store.LoadAll();
            Assert.True(all.HasViolations);
            Assert.Equal(new[] { "first" }, all.Data.Select(i => i.Name));

            // A folder where a file is expected can be neither written nor deleted.
            Directory.CreateDirectory(Path.Combine(_folder, "c"));
            Assert.True(store.SaveObject("c", new StoredItem { Name = "third" }).HasViolations);
            Assert.True(store.DeleteObject("c").HasViolations);
        }
    }
}
