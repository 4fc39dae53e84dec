/*
 * Usage metric kinds, each with a readable Description label. The integer value of each member is
 * what UsageMetric.Key stores and sends as the "k" attribute, so renumbering a member changes what
 * existing data means. Members come in groups that start at explicit values (20, 30, 50, 70, 80),
 * and the members after each start are numbered implicitly. Inserting a member inside a group
 * shifts every later value in that group. Adding members at the end of a group is only safe while
 * the group stays below the next group's start.
 */
using System.ComponentModel;

namespace Silhouette.Licensing.DataTypes
{
    public enum UsageMetricType
    {
        /// <summary>
        /// There is no explicit value, so numbering starts at 0. The implicit sequence runs through
        /// UntraceableDevice3DCaptures at 12, which leaves 13 to 19 free.
        /// </summary>
        [Description("SilhouetteStar Captures")]
        SilhouetteStarCaptures,

        [Description("SilhouetteLite Captures")]
        LiteCaptures,

        [Description("SilhouetteLite+ Captures")]
        LitePlusCaptures,

        [Description("Secure Image Captures")]
        SecureImageCaptures,

        [Description("SilhouetteCentral 3D Captures")]
        SilhouetteCentral3DCaptures,

        [Description("SilhouetteCentral 2D Captures")]
        SilhouetteCentral2DCaptures,

        [Description("Untraceable SilhouetteCentral 2D Captures")]
        UntraceableSilhouetteCentral2DCaptures,

        [Description("Untraceable SilhouetteCentral 3D Captures")]
        UntraceableSilhouetteCentral3DCaptures,

        [Description("Untraceable Lite+ Captures")]
        UntraceableLitePlusCaptures,

        [Description("Device 2D Captures")]
        Device2DCaptures,

        [Description("Untraceable Device 2D Captures")]
        UntraceableDevice2DCaptures,

        [Description("Device 3D Captures")]
        Device3DCaptures,

        [Description("Untraceable Device 3D Captures")]
        UntraceableDevice3DCaptures,

        /// <summary>
        /// Restarts numbering at 20. This group runs from 20 to 23, ending at ImagesTraced.
        /// </summary>
        [Description("Assessments Created")]
        AssessmentsCreated = 20,

        [Description("Assessment Reports Generated")]
        AssessmentReportsGenerated,

        [Description("Assessment Emails Queued")]
        AssessmentEmailsQueued,

        [Description("Images Traced")]
        ImagesTraced,

        /// <summary>
        /// Restarts at 30. The fifteen per-user capture and activity members take 30 to 44, ending
        /// at UsersWhoCapturedUntraceableDevice3DImage.
        /// </summary>
        [Description("Users Who Created An Assessment")]
        UsersWhoCreatedAnAssessment = 30,

        [Description("Users Who Traced An Image")]
        UsersWhoTracedAnImage,

        [Description("Users Who Captured SilhouetteStar Image")]
        UsersWhoCapturedStarImage,
        
        [Description("Users Who Captured SilhouetteLite Image")]
        UsersWhoCapturedLiteImage,

        [Description("Users Who Captured SilhouetteLite+ Image")]
        UsersWhoCapturedLitePlusImage,

        [Description("Users Who Captured SilhouetteCentral 2D Image")]
        UsersWhoCapturedSilhouetteCentral2DImage,

        [Description("Users Who Captured SilhouetteCentral 3D Image")]
        UsersWhoCapturedSilhouetteCentral3DImage,

        [Description("Users Who Captured Secure Image Image")]
        UsersWhoCapturedSecureImageImage,

        [Description("Users Who Captured Untraceable SilhouetteCentral 2D Image")]
        UsersWhoCapturedUntraceableSilhouetteCentral2DImage,

        [Description("Users Who Captured Untraceable SilhouetteCentral 3D Image")]
        UsersWhoCapturedUntraceableSilhouetteCentral3DImage,

        [Description("Users Who Captured Untraceable Lite+ Image")]
        UsersWhoCapturedUntraceableLitePlusImage,

        [Description("Users Who Captured Device2D Image")]
        UsersWhoCapturedDevice2DImage,

        [Description("Users Who Captured Untraceable Device2D Image")]
        UsersWhoCapturedUntraceableDevice2DImage,

        [Description("Users Who Captured Device3D Image")]
        UsersWhoCapturedDevice3DImage,

        [Description("Users Who Captured Untraceable Device3D Image")]
        UsersWhoCapturedUntraceableDevice3DImage,

        /// <summary>
        /// Restarts at 50. The login counts take 50 to 54, so UserLoginsConnect is 51.
        /// </summary>
        [Description("User Logins SilhouetteCentral")]
        UserLoginsCentral = 50,
        
        [Description("User Logins SilhouetteConnect")]
        UserLoginsConnect,

        [Description("User Logins SilhouetteLite")]
        UserLoginsLite,

        [Description("User Logins SilhouetteLite+")]
        UserLoginsLitePlus,

        [Description("User Logins SilhouetteMobile")]
        UserLoginsSilhouetteMobile,

        /// <summary>
        /// Restarts at 70. This group holds 70 to 73.
        /// </summary>
        [Description("Assessments With 3D Images")]
        AssessmentsWith3DImages = 70,

        [Description("Assessments With 2D Images")]
        AssessmentsWith2DImages,

        [Description("Assessments With Reference Images")]
        AssessmentsWithReferenceImages,

        [Description("Assessments With No Images")]
        AssessmentsWithNoImages,

        /// <summary>
        /// Restarts at 80. The attachment counts run to VideoFileAttachments at 84.
        /// </summary>
        [Description("Assessments With Files")]
        AssessmentsWithFiles = 80,

        [Description("Audio File Attachments")]
        AudioFileAttachments,

        [Description("Image File Attachments")]
        ImageFileAttachments,

        [Description("PDF File Attachments")]
        PdfFileAttachments,

        [Description("Video File Attachments")]
        VideoFileAttachments
    }
}
