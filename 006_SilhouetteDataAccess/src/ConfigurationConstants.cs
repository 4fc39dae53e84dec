/*
 * Collects the string keys under which configuration settings are stored, the text values stored
 * for booleans and for the integration auth type, and conversions between those texts and bool or
 * enum values. Keys are lower-case, hyphenated and dotted, and they share leading segments such as
 * "integration." or "3d-mobile.". ConfigurationGroup exposes those segments as prefixes for
 * picking out a whole set of keys. The nested enums fix integer values for boundary detection
 * methods and integration auth types, and ConfigurationName re-exposes the same keys through
 * inheritance, several of them under a second name.
 */
using System;
namespace Silhouette.DataAccess
{
    public class ConfigurationConstants
    {
        /// <summary>
        /// Constants are ordered alphabetically by name. The few that are stored values rather than
        /// keys (FalseDatabaseValue, TrueDatabaseValue and the two IntegrationAuthType values) sit
        /// among the keys by that order.
        /// </summary>
        public const string AssessmentFilter = "assessment.filter";
        /// <summary>
        /// Two keys share the automatic-boundary-detection prefix: an enabled flag and a method
        /// setting.
        /// </summary>
        public const string AutomaticBoundaryDetectionEnabled = "automatic-boundary-detection.enabled";
        public const string AutomaticBoundaryDetectionMethod = "automatic-boundary-detection.method";
        /// <summary>
        /// The expression and its replacement text are two separate keys; ConfigurationName lists
        /// them without the Barcode prefix.
        /// </summary>
        public const string BarcodeRegularExpression = "barcode.regular-expression";
        public const string BarcodeRegularExpressionReplacement = "barcode.regular-expression-replacement";
        /// <summary>
        /// This key sits under "login.", so the Login group covers it, together with
        /// SilhouetteConnectMaximumOfflineTime, even though neither constant name starts with
        /// Login.
        /// </summary>
        public const string CentralIdleSessionTimeoutMinutes = "login.central-idle-session-timeout-minutes";
        public const string CopyAssessmentNotesEnabled = "copy-assessment-notes.enabled";
        /// <summary>
        /// The message text and its on/off flag are stored under two separate keys below
        /// "connect.".
        /// </summary>
        public const string CustomUpgradeMessage = "connect.custom-upgrade-message";
        public const string CustomUpgradeMessageEnabled = "connect.custom-upgrade-message-enabled";
        /// <summary>
        /// All three e-signature keys share the "e-signature." prefix held by the static ESignature
        /// group.
        /// </summary>
        public const string ESignatureAllowExternalUsers = "e-signature.allow-external-users";
        public const string ESignatureInfoDescription = "e-signature.info-description";
        public const string ESignatureInfoTitle = "e-signature.info-title";
        /// <summary>
        /// This is not a key but the text ToBooleanDbValue writes for false. FromBooleanDbValue
        /// never compares against it, because any text other than "true" already reads as false.
        /// </summary>
        public const string FalseDatabaseValue = "false";
        public const string HelpUrl = "features.help-url";
        public const string ImageReplicationEnabled = "image-replication.enabled";
        /// <summary>
        /// The four "image-sdr." keys are exactly what the ImageSdr group's prefix matches.
        /// </summary>
        public const string ImageSdrClientResize = "image-sdr.client-resize";
        public const string ImageSdrClientResizeMinSize = "image-sdr.client-resize-min-size";
        public const string ImageSdrJpegQuality = "image-sdr.jpeg-quality";
        public const string ImageSdrMaxPixelCount = "image-sdr.max-pixel-count";
        /// <summary>
        /// These sit under "integration." next to the auth-type key, whose stored value MapAuthType
        /// turns into an enum.
        /// </summary>
        public const string IntegrationAuthBasicPassword = "integration.auth-basic-password";
        public const string IntegrationAuthBasicUsername = "integration.auth-basic-username";
        /// <summary>
        /// This and the next constant are stored values of the IntegrationAuthType key, not keys
        /// themselves; MapAuthType converts between them and IntegrationAuthorizationType.
        /// </summary>
        public const string IntegrationAuthTypeBasic = "basic";
        public const string IntegrationAuthTypeNone = "none";
        public const string IntegrationAuthType = "integration.auth-type";
        public const string IntegrationCreateOnUpdateIfNotFound = "integration.create-on-update-if-not-found";
        public const string IntegrationEnabled = "integration.enabled";
        /// <summary>
        /// The host's URL and port are kept as separate keys.
        /// </summary>
        public const string IntegrationHostPort = "integration.host-port";
        public const string IntegrationHostUrl = "integration.host-url";
        public const string LoginScreenBannerText = "login-screen.banner-text";
        public const string LoginScreenProductIdentification = "login-screen.product-identification";
        public const string MessagesEnabled = "messages.enabled";
        /// <summary>
        /// The 2D mobile keys start with "2d-mobile.", and no ConfigurationGroup has that prefix.
        /// </summary>
        public const string Mobile2DFiducialDetectionLimitUVMax = "2d-mobile.processing.fiducial-diameter-uv-max";
        public const string Mobile2DFiducialDetectionLimitUVMin = "2d-mobile.processing.fiducial-diameter-uv-min";
        public const string Mobile2DJpegQuality = "2d-mobile.jpeg-quality";
        public const string Mobile2DUploadResizeClientSizeThreshold = "2d-mobile.upload-image-resize.client-size-threshold";
        public const string Mobile2DUploadResizeImage = "2d-mobile.upload-image-resize.max-pixel-count";
        /// <summary>
        /// The processing-service keys, the cleanup pairs and the measurement keys all start with
        /// "3d-mobile.", the prefix of the Mobile3D group.
        /// </summary>
        public const string Mobile3DAuthorityUrl = "3d-mobile.processing-service.authority-url";
        public const string Mobile3DCentralClientId = "3d-mobile.processing-service.client-id";
        public const string Mobile3DCertificateExpiryAlertEmailEnabled = "3d-mobile.certificate-expiry-alert-email-enabled";
        public const string Mobile3DCertificateExpiryAlertEmailGroup = "3d-mobile.certificate-expiry-alert-email-group";
        /// <summary>
        /// Each cleanup kind has a removal-days key and an enabled key, under "cleanup.jpeg" and
        /// "cleanup.output" respectively.
        /// </summary>
        public const string Mobile3DJpegFileRemovalDays = "3d-mobile.cleanup.jpeg.removal-days";
        public const string Mobile3DJpegFileRemovalEnabled = "3d-mobile.cleanup.jpeg.enabled";
        public const string Mobile3DJpegQuality = "3d-mobile.jpeg-quality";
        /// <summary>
        /// Measurement keys share "3d-mobile.measurement-parameters.". The Mobile3DMeasurements
        /// group selects only these, while the wider Mobile3D group also includes them.
        /// </summary>
        public const string Mobile3DMeasurementsMaxDepthIgnoreCount = "3d-mobile.measurement-parameters.max-depth-ignore-count";
        public const string Mobile3DMeasurementsMaxDepthPercentile = "3d-mobile.measurement-parameters.max-depth-percentile";
        public const string Mobile3DMeasurementsOutlineContextInsideMaxPoints = "3d-mobile.measurement-parameters.outline-context-inside-max-points";
        public const string Mobile3DMeasurementsOutlineOutsideKeepRadiusPixels = "3d-mobile.measurement-parameters.outline-outside-keep-radius-pixels";
        public const string Mobile3DMeasurementsOutlineOutsideMaxPoints = "3d-mobile.measurement-parameters.outline-outside-max-points";
        public const string Mobile3DMeasurementsOutlineOutsideResampleMaxPixels = "3d-mobile.measurement-parameters.outline-outside-resample-maxspacing-pixels";
        public const string Mobile3DMeasurementsResampleMaxSpacingMm = "3d-mobile.measurement-parameters.measurement-1d-resample-max-spacing-mm";
        public const string Mobile3DMeasurementsRulerOutsideKeepRadiusPixels = "3d-mobile.measurement-parameters.ruler-outside-keep-radius-pixels";
        public const string Mobile3DMeasurementsRulerOutsideMaxPoints = "3d-mobile.measurement-parameters.ruler-outside-max-points";
        public const string Mobile3DOutputFileRemovalDays = "3d-mobile.cleanup.output.removal-days";
        public const string Mobile3DOutputFileRemovalEnabled = "3d-mobile.cleanup.output.enabled";
        public const string Mobile3DParameterOverrides = "3d-mobile.processing-overrides.all-as-json";
        public const string Mobile3DServiceUrl = "3d-mobile.processing-service.url";
        public const string Mobile3DTokenScope = "3d-mobile.processing-service.token-scope";
        /// <summary>
        /// The upload resize settings hold one client size threshold plus separate primary and
        /// secondary pixel limits.
        /// </summary>
        public const string Mobile3DUploadResizeClientSizeThreshold = "3d-mobile.upload-image-resize.client-size-threshold";
        public const string Mobile3DUploadResizeImagePrimary = "3d-mobile.upload-image-resize.primary-max-pixel-count";
        public const string Mobile3DUploadResizeImageSecondary = "3d-mobile.upload-image-resize.secondary-max-pixel-count";
        public const string MobileCaptureAllowNonMobileBrowsers = "mobile-capture.allow-captures-from-non-mobile-browsers";
        public const string OrdersEnabled = "orders.enabled";
        public const string PatternHidingTimeoutMinutes = "pattern-hiding.timeout-minutes";
        public const string ProgressNotesEnabled = "progress-notes.enabled";
        public const string SearchAutomaticallyEnabled = "search-automatically.enabled";
        public const string ShowDatabaseVersionEnabled = "about-screen.show-database-version.enabled";
        /// <summary>
        /// This key is also under "login.", so the Login group includes it.
        /// </summary>
        public const string SilhouetteConnectMaximumOfflineTime = "login.connect-max-offline-time";
        /// <summary>
        /// These keys start with "silhouette-mobile.", and no ConfigurationGroup covers that
        /// prefix.
        /// </summary>
        public const string SilhouetteMobileFiducialDetectionLimitUVMax = "silhouette-mobile.fiducial-detection.limit-us-max";
        public const string SilhouetteMobileFiducialDetectionLimitUVMin = "silhouette-mobile.fiducial-detection.limit-us-min";
        public const string SilhouetteMobileUpload2DImageResizeMaxPixelCount = "silhouette-mobile.2d.upload-image-resize-max-pixel-count";
        public const string SilhouetteMobileUpload2DJpegQuality = "silhouette-mobile.2d.upload-jpeg-quality";
        public const string SilhouetteMobileUploadReferenceImageResizeMaxPixelCount = "silhouette-mobile.upload-reference-image-resize-max-pixel-count";
        /// <summary>
        /// The three "star2." keys form the Star2 group.
        /// </summary>
        public const string Star2IdleTimeNoImagesSeconds = "star2.idle-time-no-images-seconds";
        public const string Star2IdleTimeoutWithImagesCount = "star2.idle-timeout-with-images-count";
        public const string Star2SleepTimeBeforeTurnOffSeconds = "star2.sleep-time-before-turn-off-seconds";
        /// <summary>
        /// ConfigurationName re-exposes these four keys under download-oriented names.
        /// </summary>
        public const string SyncImageLimitBaselineImages = "sync-image-limit.always-download-baseline-images";
        public const string SyncImageLimitDaysForNonPinnedPatients = "sync-image-limit.days-for-non-pinned-patients";
        public const string SyncImageLimitDaysForPinnedPatients = "sync-image-limit.days-for-pinned-patients";
        public const string SyncImageLimitInactiveWounds = "sync-image-limit.include-inactive-wounds";
        /// <summary>
        /// This is not a key but the text for true, which FromBooleanDbValue matches
        /// case-insensitively.
        /// </summary>
        public const string TrueDatabaseValue = "true";
        /// <summary>
        /// The match is exact and case-sensitive. Only "basic" gives Basic; "Basic", null, an empty
        /// string or any other text gives None.
        /// </summary>
        public static IntegrationAuthorizationType MapAuthType(string value)
        {
            if (value == IntegrationAuthTypeBasic) return IntegrationAuthorizationType.Basic;
            return IntegrationAuthorizationType.None;
        }

        /// <summary>
        /// This is the inverse of the method above. Any value other than Basic, including an
        /// undefined cast number such as (IntegrationAuthorizationType)5, falls through to default
        /// and yields "none".
        /// </summary>
        public static string MapAuthType(IntegrationAuthorizationType value)
        {
            switch (value)
            {
                case IntegrationAuthorizationType.Basic:
                    return IntegrationAuthTypeBasic;
                case IntegrationAuthorizationType.None:
                default:
                    return IntegrationAuthTypeNone;
            }
        }

        /// <summary>
        /// Writes "true" or "false", and FromBooleanDbValue reads both back to the same bool.
        /// </summary>
        public static string ToBooleanDbValue(bool value)
        {
            return value ? TrueDatabaseValue : FalseDatabaseValue;
        }

        /// <summary>
        /// The comparison ignores case, so "TRUE" and "True" give true. Null, an empty string,
        /// "false", "1" or "yes" all give false.
        /// </summary>
        public static bool FromBooleanDbValue(string value)
        {
            return string.Equals(value, TrueDatabaseValue, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Wraps a key prefix so callers can pick a set of keys by their leading text. The
        /// constructor is private, so only the members below create instances.
        /// </summary>
        public class ConfigurationGroup
        {
            /// <summary>
            /// ESignature and SyncImageLimit are created once and shared, but each read of the
            /// properties below builds a new instance. The class does not override equality, so
            /// compare groups through Value rather than by reference.
            /// </summary>
            public static readonly ConfigurationGroup ESignature = new ConfigurationGroup("e-signature.");
            public static readonly ConfigurationGroup SyncImageLimit = new ConfigurationGroup("sync-image-limit");

            public static ConfigurationGroup ImageSdr => new ConfigurationGroup("image-sdr.");

            public static ConfigurationGroup Integration => new ConfigurationGroup("integration.");

            public static ConfigurationGroup Login => new ConfigurationGroup("login.");

            public static ConfigurationGroup Star2 => new ConfigurationGroup("star2.");

            public static ConfigurationGroup MobileCapture => new ConfigurationGroup("mobile-capture.");

            public static ConfigurationGroup Mobile3D => new ConfigurationGroup("3d-mobile.");

            /// <summary>
            /// This prefix extends Mobile3D's, so every key it matches also matches the Mobile3D
            /// prefix.
            /// </summary>
            public static ConfigurationGroup Mobile3DMeasurements => new ConfigurationGroup("3d-mobile.measurement-parameters.");

            public string Value { get; }

            private ConfigurationGroup(string value)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Members have explicit numbers, so each keeps its integer value if the list is reordered.
        /// DFU and MachineLearning are aliases that share values 1 and 2, so turning such a value
        /// into text may give either name.
        /// </summary>
        public enum BoundaryDetectionMethod
        {
            /// <summary>
            /// Zero is the enum's default, so an unset field of this type reads as None.
            /// </summary>
            None = 0,
            Argon = 1,
            MachineLearningOutlining = 2,
            Simple = 3,

            // The boundary detection service's names: Argon is the DFU detector's method.
            DFU = Argon,
            MachineLearning = MachineLearningOutlining
        }

        /// <summary>
        /// Zero, the default, is None, which is also what MapAuthType returns for unrecognized
        /// text.
        /// </summary>
        public enum IntegrationAuthorizationType
        {
            None = 0,
            Basic = 1
        }

        /// <summary>
        /// The names the admin configuration service reads settings under: the keys above, some
        /// under a second name.
        /// </summary>
        public class ConfigurationName : ConfigurationConstants
        {
            /// <summary>
            /// Each alias holds the same string as the key it names, so reading a setting through
            /// either constant hits the same entry. Inheriting ConfigurationConstants lets these
            /// initializers use the parent keys unqualified, and it also makes every parent key
            /// reachable as ConfigurationName.X.
            /// </summary>
            public const string AboutShowDatabaseVersion = ShowDatabaseVersionEnabled;
            public const string AllowCapturesFromNonMobileBrowsers = MobileCaptureAllowNonMobileBrowsers;
            public const string AllowExternalUsersSignNotes = ESignatureAllowExternalUsers;
            public const string AlwaysDownloadBaselineImages = SyncImageLimitBaselineImages;
            public const string DaysForDownloadNonPinnedPatientImages = SyncImageLimitDaysForNonPinnedPatients;
            public const string DaysForDownloadPinnedPatientImages = SyncImageLimitDaysForPinnedPatients;
            public const string DownloadImagesForInactiveWounds = SyncImageLimitInactiveWounds;
            public const string ExternalUsersSignNotesInfoDescription = ESignatureInfoDescription;
            public const string ExternalUsersSignNotesInfoTitle = ESignatureInfoTitle;
            public const string ImageSdrClientMinPixels = ImageSdrClientResizeMinSize;
            public const string ImageSdrPerformClientResize = ImageSdrClientResize;
            public const string LoginCentralIdleSessionTimeoutMinutes = CentralIdleSessionTimeoutMinutes;
            public const string LoginConnectMaximumOfflineTime = SilhouetteConnectMaximumOfflineTime;
            public const string LoginProductIdentification = LoginScreenProductIdentification;
            /// <summary>
            /// These two differ from the parent names only in writing UV as Uv.
            /// </summary>
            public const string Mobile2DFiducialDetectionLimitUvMax = Mobile2DFiducialDetectionLimitUVMax;
            public const string Mobile2DFiducialDetectionLimitUvMin = Mobile2DFiducialDetectionLimitUVMin;
            public const string Mobile2DUploadImageResizeClientSizeThreshold = Mobile2DUploadResizeClientSizeThreshold;
            public const string Mobile2DUploadImageResizeMaxPixelCount = Mobile2DUploadResizeImage;
            public const string Mobile3DCleanupJpegEnabled = Mobile3DJpegFileRemovalEnabled;
            public const string Mobile3DCleanupJpegRemovalDays = Mobile3DJpegFileRemovalDays;
            public const string Mobile3DCleanupOutputEnabled = Mobile3DOutputFileRemovalEnabled;
            public const string Mobile3DCleanupOutputRemovalDays = Mobile3DOutputFileRemovalDays;
            public const string Mobile3DProcessingServiceAuthorityUrl = Mobile3DAuthorityUrl;
            public const string Mobile3DProcessingServiceBaseUrl = Mobile3DServiceUrl;
            public const string Mobile3DProcessingServiceClientId = Mobile3DCentralClientId;
            public const string Mobile3DProcessingServiceTokenScope = Mobile3DTokenScope;
            public const string Mobile3DUploadImageResizeClientSizeThreshold = Mobile3DUploadResizeClientSizeThreshold;
            public const string Mobile3DUploadImageResizePrimaryMaxPixelCount = Mobile3DUploadResizeImagePrimary;
            public const string Mobile3DUploadImageResizeSecondaryMaxPixelCount = Mobile3DUploadResizeImageSecondary;
            public const string MobileFiducialDetectionLimitUvMax = SilhouetteMobileFiducialDetectionLimitUVMax;
            public const string MobileFiducialDetectionLimitUvMin = SilhouetteMobileFiducialDetectionLimitUVMin;
            public const string MobileUpload2DImageResizeMaxPixelCount = SilhouetteMobileUpload2DImageResizeMaxPixelCount;
            public const string MobileUpload2DJpegQuality = SilhouetteMobileUpload2DJpegQuality;
            public const string MobileUploadReferenceImageResizeMaxPixelCount = SilhouetteMobileUploadReferenceImageResizeMaxPixelCount;
            /// <summary>
            /// The barcode keys appear here without their Barcode prefix.
            /// </summary>
            public const string RegularExpression = BarcodeRegularExpression;
            public const string RegularExpressionReplacement = BarcodeRegularExpressionReplacement;
        }
    }
}
