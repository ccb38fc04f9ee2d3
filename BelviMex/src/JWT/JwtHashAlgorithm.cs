namespace BelviMex.JWT
{
    /// <summary>
    /// Specifies hash types to be used for cryptographic hashing functions.
    /// </summary>
    public enum JwtHashAlgorithm
    {
        /// <summary>
        /// Specifies the SHA256 hash function.
        /// </summary>
        HS256,

        /// <summary>
        /// Specifies the SHA384 hash function.
        /// </summary>
        HS384,

        /// <summary>
        /// Specifies the SHA512 hash function.
        /// </summary>
        HS512,
    }
}
