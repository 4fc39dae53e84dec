namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Action type of an AuditLogAction
    /// </summary>
    public enum AuditAction
    {
        /// <summary>
        /// The wound was deleted/removed.  ObjectId: WoundId
        /// </summary>
        DataCorrectionDeleteWound = 0,

        /// <summary>
        /// The wound was moved from one patient record to another.  ObjectId: WoundId, ObjectReferenceId: source PatientId.
        /// </summary>
        DataCorrectionMoveWound = 1,

        /// <summary>
        /// The wounds were merged into a single wound.  ObjectId: WoundId, ObjectReferenceId1: source WoundId,  ObjectReferenceId2: target WoundId.
        /// </summary>
        DataCorrectionMergeWounds = 2,

        /// <summary>
        /// The patient was deleted/removed/inactivated.  ObjectId: PatientId.
        /// </summary>
        DataCorrectionDeletePatient = 21,

        /// <summary>
        /// The patient was merged into a single patient record.  ObjectId: PatientId, ObjectReferenceId1: source PatientId,  ObjectReferenceId2: target PatientId.
        /// </summary>
        DataCorrectionMergePatient = 22,

        /// <summary>
        /// The patient was undeleted/activated.  ObjectId: PatientId.
        /// </summary>
        DataCorrectionUndeletePatient = 23,

        /// <summary>
        /// The assessment was moved from one.  ObjectId: WoundStateId, ObjectReferenceId: source WoundId.
        /// </summary>
        DataCorrectionMoveAssessment = 41,

        /// <summary>
        /// The assessment was deleted/removed.  ObjectId: WoundStateId.
        /// </summary>
        DataCorrectionDeleteAssessment = 42,

        /// <summary>
        /// The date of the assessment was updated.  ObjectId: WoundStateId, ObjectReferenceId: source date, .
        /// </summary>
        DataCorrectionUpdateAssessmentDate = 43,

        /// <summary>
        /// The assessment was returned to the unassigned image portfolio.  ObjectId: WoundStateId, ObjectReferenceId: source WoundId.
        /// </summary>
        DataCorrectionReturnImageToPortfolio = 44,

        /// <summary>
        /// The image was moved into another patient's portfolio.  ObjectId: ImageCaptureDataId, ObjectReferenceId: source PatientNoteId.
        /// </summary>
        DataCorrectionMovePatientImage = 61,

        /// <summary>
        /// The assessment was deleted that was associated to a wound state.
        /// </summary>
        DataCorrectionDeleteWoundStateWithoutAssessment = 201,

        /// <summary>
        /// The order was deleted/removed.  ObjectId: OrderId
        /// </summary>
        DataCorrectionDeleteOrder = 221,

        /// <summary>
        /// A wound was created.  ObjectId: WoundId, 
        /// </summary>
        CreateWound = 1000,

        /// <summary>
        /// An assessment was created.  ObjectId: WoundStateId, 
        /// </summary>
        CreateAssessment = 1100,

        /// <summary>
        /// An assessment was updated.  ObjectId: WoundStateId, 
        /// </summary>
        UpdateAssessment = 1101,

        /// <summary>
        /// A report was created.  ObjectId: WoundStateId, 
        /// </summary>
        CreateAssessmentReport = 1102,

        /// <summary>
        /// An assessment email has been queued.  ObjectId: WoundStateId, ObjectReferenceId1: recipientID, ObjectReferenceId2: emailTypeID, 
        /// </summary>
        AssessmentEmailQueued = 1103,

        /// <summary>
        /// An assessment was signed.  ObjectId: WoundStateId, 
        /// </summary>
        SignAssessment = 1104,

        /// <summary>
        /// An assessment was unsigned.  ObjectId: WoundStateId, 
        /// </summary>
        UnsignAssessment = 1105,

        /// <summary>
        /// A patient was created.  ObjectId: PatientId, 
        /// </summary>
        CreatePatient = 1200,

        /// <summary>
        /// An image was captured with silhouette star.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        ImageCaptureStar = 1300,

        /// <summary>
        /// An image was captured with silhouette lite.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        ImageCaptureLite = 1301,

        /// <summary>
        /// An image was captured with silhouette lite Plus.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        ImageCaptureLitePlus = 1302,

        /// <summary>
        /// An image was captured with an image importer.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        ImageCaptureImage = 1303,

        /// <summary>
        /// An image was captured with a mobile device in 3D mode.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        ImageCaptureMobile3D = 1304,

        /// <summary>
        /// An image was captured with a mobile device in 2D mode.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        ImageCaptureMobile2D = 1305,

        /// <summary>
        /// An image was captured with a device = 3D mode.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        ImageCaptureDevice3D = 1306,

        /// <summary>
        /// An image was captured with a device = 2D mode.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        ImageCaptureDevice2D = 1307,

        /// <summary>
        /// An image was traced and not an original image source type.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        ImageTraced = 1350,

        /// <summary>
        /// An uploaded an audio file.  ObjectId: AttachmentId, 
        /// </summary>
        UploadAudioFile = 1400,

        /// <summary>
        /// An uploaded an image file.  ObjectId: AttachmentId, 
        /// </summary>
        UploadImageFile = 1401,

        /// <summary>
        /// An uploaded an pdf file.  ObjectId: AttachmentId, 
        /// </summary>
        UploadPdfFile = 1402,

        /// <summary>
        /// An uploaded an video file.  ObjectId: AttachmentId, 
        /// </summary>
        UploadVideoFile = 1403,

        // Names the API uses for the actions above: one stored value each.
        WoundAddState = CreateWound,
        WoundStateDelete = DataCorrectionDeleteWound,
        DeletePatient = DataCorrectionDeletePatient,
        MergePatients = DataCorrectionMergePatient,
        MoveAssessment = DataCorrectionMoveAssessment,
        DeleteAssessment = DataCorrectionDeleteAssessment,
        ChangeAssessmentDate = DataCorrectionUpdateAssessmentDate,
        AddAssetToPortfolio = DataCorrectionReturnImageToPortfolio,
        MoveImageCapture = DataCorrectionMovePatientImage,
        DeleteWoundState = DataCorrectionDeleteWoundStateWithoutAssessment,
        AssessmentCreated = CreateAssessment,
        AssessmentUpdated = UpdateAssessment,
        EditAssessment = UpdateAssessment,
        DeleteAssessmentSignature = UnsignAssessment,
        AddedSilhouetteRecord = ImageCaptureStar,
        AddedImage = ImageCaptureImage,
        AddedMobile3D = ImageCaptureMobile3D,
        AddedMobile2D = ImageCaptureMobile2D,
        TracingSave = ImageTraced,
        AttributeFileAudioUpload = UploadAudioFile,
        AttributeFileImageUpload = UploadImageFile,
        AttributeFilePdfUpload = UploadPdfFile,
        AttributeFileVideoUpload = UploadVideoFile,

        /// <summary>
        /// The deletion of an assessment was requested.  ObjectId: WoundStateId, 
        /// </summary>
        RequestDeleteAssessment = 1106,

        /// <summary>
        /// An image was captured with a structure sensor.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        AddedStructure = 1308,

        /// <summary>
        /// An image was captured with a TrueDepth camera.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        AddedTrueDepth = 1309,

        /// <summary>
        /// A scaled image was added.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        AddedScaledImage = 1310,

        /// <summary>
        /// An anonymised image was added.  ObjectId: ImageCaptureDataId, 
        /// </summary>
        AddedAnonymised = 1311
    }
}
