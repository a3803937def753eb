namespace Origin.Client.Authentication
{
    using System;
    using System.Security.Cryptography;
    using Origin.Client.Contracts;

    /// <summary>
    /// An RSA key
    /// </summary>
    public class RsaSecurityKey : ISecurityKey
    {
        /// <summary>
        /// Initializes the instance
        /// </summary>
        /// <param name="rsa">The RSA algorithm</param>
        public RsaSecurityKey(RSA rsa)
        {
            // The key takes the caller's RSA instance as it is and keeps a reference to it.
            this.Rsa = rsa ?? throw new ArgumentNullException(nameof(rsa));
        }

        /// <summary>
        /// Creates a new instance with the <see cref="RSAParameters"/>
        /// </summary>
        /// <param name="parameters">The RSA algorithm parameter</param>
        public RsaSecurityKey(RSAParameters parameters)
        {
            // This constructor creates its own RSA instance. ImportParameters throws a
            // CryptographicException when the parameters do not form a usable key.
            this.Rsa = RSA.Create();
            this.Rsa.ImportParameters(parameters);
        }

        /// <summary>
        /// Gets the RSA algorithm
        /// </summary>
        public RSA Rsa { get; }

        /// <inheritdoc/>
        public int KeySize => this.Rsa.KeySize;

        /// <inheritdoc/>
        public string KeyAlgorithm => "RS256";

        /// <inheritdoc/>
        public bool IsAsymmetric => true;

        /// <inheritdoc/>
        public byte[] SignData(byte[] data, string algorithm)
        {
            // Only RS256 is accepted, whatever algorithm name the caller passes.
            if (algorithm != "RS256")
            {
                throw new NotSupportedException($"Algorithm {algorithm} is not supported. Only RS256 is currently supported.");
            }

            // RS256 means PKCS#1 v1.5 padding over a SHA-256 hash. Changing either one produces
            // signatures that RS256 verifiers reject.
            return this.Rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
    }
}
