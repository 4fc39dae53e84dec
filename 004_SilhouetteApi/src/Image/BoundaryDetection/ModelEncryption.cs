using System;

namespace Silhouette.Api.Image.BoundaryDetection
{
    /// <summary>
    /// The machine-learning outline model is shipped encrypted. Its key is not part of this
    /// source, and no decoder for it is written here: decrypting refuses, so the machine-learning
    /// path ends in an error while the DFU method works.
    /// </summary>
    public static class ModelEncryption
    {
        public static byte[] Decrypt(byte[] encryptedModel)
        {
            if (encryptedModel == null)
            {
                throw new ArgumentNullException(nameof(encryptedModel));
            }

            throw new NotSupportedException("The outline model's key is not available, so the model file cannot be read.");
        }
    }
}
