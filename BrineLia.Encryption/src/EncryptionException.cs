using System;

namespace BrineLia.Encryption
{
    /// <summary>
    ///     Custom Exception, to be thrown when encryption services errors happen.
    /// </summary>
    internal class EncryptionException : Exception
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="EncryptionException"/> class, with the specified message.
        /// </summary>
        /// <param name="message">
        ///     Some meaningfull message.
        /// </param>
        /// <param name="inner">
        ///     The inner <see cref="Exception"/>.
        /// </param>
        public EncryptionException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="EncryptionException"/> class, with the specified message.
        /// </summary>
        /// <param name="message">
        ///     Some meaningfull message.
        /// </param>
        public EncryptionException(string message): base(message) { }
    }
}
