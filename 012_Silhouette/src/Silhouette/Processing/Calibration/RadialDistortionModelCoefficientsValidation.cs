namespace Silhouette.Processing.Calibration
{
    /// <summary>
    /// Validation result for RDM M2 Coefficients
    /// </summary>
    public sealed class RadialDistortionModelCoefficientsValidation
    {
        /// <summary>
        /// Is valid
        /// </summary>
        public bool Valid { get; }

        /// <summary>
        /// Validation Error
        /// </summary>
        public string Error { get; }

        /// <summary>
        /// Path for creating a successfull validation
        /// </summary>
        public static readonly RadialDistortionModelCoefficientsValidation Success = new RadialDistortionModelCoefficientsValidation();

        /// <summary>
        /// Ctor for success
        /// </summary>
        RadialDistortionModelCoefficientsValidation()
        {
            // The constructor has no modifier and so is private, which makes Success the only
            // instance with Valid true. Error stays null on success.
            this.Valid = true;
        }

        /// <summary>
        /// Ctor for error
        /// </summary>
        /// <param name="error"></param>
        public RadialDistortionModelCoefficientsValidation(string error)
        {
            // Any message, even null or empty, gives an invalid result. Callers must test Valid,
            // not Error.
            Error = error;
            Valid = false;
        }
    }
}
