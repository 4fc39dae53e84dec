/*
 * Stores email templates as files and keeps their metadata (file name, display name, subject and
 * creation time) as records in the email repository, and fills templates with models to produce
 * email bodies. An upload is decoded, then checked for size and display name, then trial-parsed
 * against a sample model chosen by template id, all before any file or record changes. A read
 * finds the record first and then the file at the path the application settings give for its file
 * name. A file whose detected encoding is not UTF-8 is written back as UTF-8 during the read. Most
 * operations come in synchronous and asynchronous forms that follow the same steps, and most
 * failures return operation results rather than exceptions.
 */
namespace Silhouette.Api.Admin
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using DataAccess;
    using DataAccess.Domain;
    using log4net;
    using Shared.Security;
    using System.IO.Abstractions;
    using DataAccess.Repositories;
    using Silhouette.Api.Admin.EmailTemplate;
    using Silhouette.Api.Config;
    using Silhouette.Api.Email;
    using Silhouette.Common.OperationHandling;
    using Silhouette.DataAccess.Repositories;
    using Silhouette.Email.Template;
    using Silhouette.Email.Template.Models;
    using System;

    public class EmailTemplateService : IEmailTemplateService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EmailTemplateService));
        /// <summary>
        /// Compared in IsTemplateValid with the decoded template string's Length, which counts
        /// characters. For example, a 5,000,001-character template is refused with the 5 megabytes
        /// message, and one of exactly 5,000,000 passes this check.
        /// </summary>
        private const int MaximumTemplateByteSize = 5000000;
        private readonly IEmailRepository emailRepository;
        private readonly IApplicationSettings applicationSettings;
        private readonly ITemplateService templateService;
        private readonly IAssessmentEmailModelFactory assessmentEmailModelFactory;
        private readonly IWelcomeEmailModelFactory welcomeEmailModelFactory;
        private readonly IStaffUserRepository userRepository;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        /// <summary>
        /// File reads and writes go through this abstraction, with three exceptions: the UTF-8
        /// rewrite in GetEmailTemplate, and the existence check and read in GetEmailTemplateStream,
        /// which use System.IO directly.
        /// </summary>
        private readonly IFileSystem fileSystem;
        private readonly IAssessmentRepository assessmentRepository;

        /// <summary>
        /// Every dependency is required, and a null argument throws ArgumentNullException naming
        /// that parameter.
        /// </summary>
        public EmailTemplateService(
            IEmailRepository emailRepository,
            IApplicationSettings applicationSettings,
            ITemplateService templateService,
            IAssessmentEmailModelFactory assessmentEmailModelFactory,
            IWelcomeEmailModelFactory welcomeEmailModelFactory,
            IStaffUserRepository userRepository,
            IClaimsPrincipalProvider claimsPrincipalProvider,
            IFileSystem fileSystem,
            IAssessmentRepository assessmentRepository)
        {
            this.emailRepository = emailRepository ?? throw new System.ArgumentNullException(nameof(emailRepository));
            this.applicationSettings = applicationSettings ?? throw new System.ArgumentNullException(nameof(applicationSettings));
            this.templateService = templateService ?? throw new System.ArgumentNullException(nameof(templateService));
            this.assessmentEmailModelFactory = assessmentEmailModelFactory ?? throw new System.ArgumentNullException(nameof(assessmentEmailModelFactory));
            this.welcomeEmailModelFactory = welcomeEmailModelFactory ?? throw new System.ArgumentNullException(nameof(welcomeEmailModelFactory));
            this.userRepository = userRepository ?? throw new System.ArgumentNullException(nameof(userRepository));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new System.ArgumentNullException(nameof(claimsPrincipalProvider));
            this.fileSystem = fileSystem ?? throw new System.ArgumentNullException(nameof(fileSystem));
            this.assessmentRepository = assessmentRepository ?? throw new System.ArgumentNullException(nameof(assessmentRepository));
        }

        /// <summary>
        /// Saves uploaded template bytes for id. The bytes are decoded and validated first. If no
        /// record exists for id, a new file and record are created; otherwise the existing record's
        /// display name and subject are updated and its file is overwritten. Any exception,
        /// including those from decoding, test-model creation, repository calls or file writes, is
        /// logged and returned as ValidationFailed with a generic message. Validation failures
        /// return Invalid with the specific reason.
        /// </summary>
        public async Task<OperationResult<EmailTemplateDto>> UpdateTemplateAsync(System.Guid id, EmailTemplateUpdateParameters parameters, byte[] template)
        {
            try
            {

                var templateString = templateService.GetTemplateString(template);

                // Validation runs before any repository or file change, so a template that fails
                // to parse leaves the stored file and its record as they were.
                if (!IsTemplateValid(id, templateString, parameters, out string errorMessage))
                {
                    return OperationResult<EmailTemplateDto>.Error(OperationStatus.Invalid, errorMessage);
                }

                var emailTemplateFile = emailRepository.GetEmailTemplateFile(id);
                if (emailTemplateFile == null)
                {
                    // No record exists yet, so the file name is derived from id, or from a fresh
                    // Guid when id is Guid.Empty. The file is written before the record is
                    // created.
                    emailTemplateFile = await CreateEmailTemplateFileAsync(id, templateString, parameters.DisplayFilename, parameters.Subject);
                }
                else
                {
                    // The repository update is made before the file write is attempted, so if the
                    // write throws, the display name and subject have already been passed to the
                    // repository while the catch below reports failure.
                    emailTemplateFile = emailRepository.UpdateEmailTemplateFile(id, parameters.DisplayFilename, parameters.Subject);
                    var filePath = this.GetEmailTemplateFilePath(emailTemplateFile.FileName);
                    await SaveTemplateAsync(filePath, templateString);
                }

                return OperationResult<EmailTemplateDto>.Ok(ToDto(emailTemplateFile), null);
            }
            catch (System.Exception ex)
            {
                Log.Error("An error occurred when saving the email template.", ex);
                return OperationResult<EmailTemplateDto>.Error(OperationStatus.ValidationFailed, "Unable to save the email template.");
            }
        }

        /// <summary>
        /// Synchronous counterpart of UpdateTemplateAsync, with the same validation,
        /// create-or-update branching and error mapping; it writes through SaveTemplate and
        /// CreateEmailTemplateFile.
        /// </summary>
        public OperationResult<EmailTemplateDto> UpdateTemplate(System.Guid id, EmailTemplateUpdateParameters parameters, byte[] template)
        {
            try
            {

                var templateString = templateService.GetTemplateString(template);

                if (!IsTemplateValid(id, templateString, parameters, out string errorMessage))
                {
                    return OperationResult<EmailTemplateDto>.Error(OperationStatus.Invalid, errorMessage);
                }

                var emailTemplateFile = emailRepository.GetEmailTemplateFile(id);
                if (emailTemplateFile == null)
                {
                    emailTemplateFile = CreateEmailTemplateFile(id, templateString, parameters.DisplayFilename, parameters.Subject);
                }
                else
                {
                    emailTemplateFile = emailRepository.UpdateEmailTemplateFile(id, parameters.DisplayFilename, parameters.Subject);
                    var filePath = this.GetEmailTemplateFilePath(emailTemplateFile.FileName);
                    SaveTemplate(filePath, templateString);
                }

                return OperationResult<EmailTemplateDto>.Ok(ToDto(emailTemplateFile), null);
            }
            catch (System.Exception ex)
            {
                Log.Error("An error occurred when saving the email template.", ex);
                return OperationResult<EmailTemplateDto>.Error(OperationStatus.ValidationFailed, "Unable to save the email template.");
            }
        }

        /// <summary>
        /// Return full contents of a template.
        /// </summary>
        /// <param name="id">The email template unique identifier.</param>
        /// <returns>An operation the <see cref="EmailTemplateContentDto" /> subject and the parsed template.</returns>
        public async Task<IOperationResult<EmailTemplateContentDto>> GetEmailTemplateAsync(System.Guid id)
        {
            // There are two NotFound cases, told apart by the error key: "id" when no record
            // exists, and "FileName" when the record exists but its file is missing.
            var emailTemplateFile = emailRepository.GetEmailTemplateFile(id);
            if (emailTemplateFile == null)
            {
                return OperationResult<EmailTemplateContentDto>.Error(OperationStatus.NotFound,
                    new OperationError("id", "Unknown email template Id"));
            }

            var filePath = this.GetEmailTemplateFilePath(emailTemplateFile.FileName);

            if (!fileSystem.File.Exists(filePath))
            {
                Log.Warn($"Email template file '{emailTemplateFile.FileName}' no longer exists.");
                return OperationResult<EmailTemplateContentDto>.Error(OperationStatus.NotFound,
                    new OperationError("FileName", $"Template file does not exist."));
            }

            // Stays empty for an empty file, which CreateEmailTemplateContentResult reports as
            // NotFound whichever branch follows.
            var template = string.Empty;
            var isUtf8 = false;
            // FileShare.Read lets other readers open the file at the same time. The reader is
            // asked to detect the encoding from a byte-order mark, and CurrentEncoding is checked
            // only after ReadToEnd, once detection has run.
            using (var fileStream = fileSystem.FileStream.New(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var reader = new StreamReader(fileStream, true))
                {
                    template = await reader.ReadToEndAsync();
                    isUtf8 = reader.CurrentEncoding.Equals(Encoding.UTF8);
                }
            }

            // Content whose detected encoding equals Encoding.UTF8 is returned without touching
            // the file.
            if (isUtf8)
            {
                return CreateEmailTemplateContentResult(template, emailTemplateFile);
            }

            // Otherwise the decoded text is written over the file as UTF-8 bytes. FileMode.Create
            // truncates the old content, and Encoding.UTF8.GetBytes adds no byte-order mark. The
            // caller still receives the text decoded from the original file.
            using (var fileStream = fileSystem.FileStream.New(filePath, FileMode.Create))
            {
                var buffer = Encoding.UTF8.GetBytes(template);
                await fileStream.WriteAsync(buffer, 0, buffer.Length);
            }

            return CreateEmailTemplateContentResult(template, emailTemplateFile);
        }

        /// <summary>
        /// Return full contents of a template.
        /// </summary>
        /// <param name="id">The email template unique identifier.</param>
        /// <returns>An operation the <see cref="EmailTemplateContentDto" /> subject and the parsed template.</returns>
        public IOperationResult<EmailTemplateContentDto> GetEmailTemplate(System.Guid id)
        {
            // Mirrors GetEmailTemplateAsync step for step, using blocking reads and writes.
            var emailTemplateFile = emailRepository.GetEmailTemplateFile(id);
            if (emailTemplateFile == null)
            {
                return OperationResult<EmailTemplateContentDto>.Error(OperationStatus.NotFound,
                    new OperationError("id", "Unknown email template Id"));
            }

            var filePath = this.GetEmailTemplateFilePath(emailTemplateFile.FileName);

            if (!fileSystem.File.Exists(filePath))
            {
                Log.Warn($"Email template file '{emailTemplateFile.FileName}' no longer exists.");
                return OperationResult<EmailTemplateContentDto>.Error(OperationStatus.NotFound,
                    new OperationError("FileName", $"Template file does not exist."));
            }

            var template = string.Empty;
            var isUtf8 = false;
            using (var fileStream = fileSystem.FileStream.New(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var reader = new StreamReader(fileStream, true))
                {
                    template = reader.ReadToEnd();
                    isUtf8 = reader.CurrentEncoding.Equals(Encoding.UTF8);
                }
            }


            if (isUtf8)
            {
                return CreateEmailTemplateContentResult(template, emailTemplateFile);
            }

            // Rewrites through System.IO on the path itself. Append is false, so the old contents
            // are replaced. StreamWriter with Encoding.UTF8 writes a byte-order mark before the
            // text, unlike the byte write in the asynchronous version.
            using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                writer.Write(template);
            }

            return CreateEmailTemplateContentResult(template, emailTemplateFile);
        }

        /// <summary>
        /// Return full contents of a template as a stream
        /// </summary>
        /// <param name="id">The email template unique identifier.</param>
        /// <returns>An operation the <see cref="EmailTemplateStreamDto" /> subject and the template stream.</returns>
        public async Task<IOperationResult<EmailTemplateStreamDto>> GetEmailTemplateStreamAsync(System.Guid id)
        {
            // An unknown id gives NotFound. A known id with a missing or empty file gets through
            // to CreateEmailTemplateStreamResult, which turns the zero-length stream into
            // NotFound.
            var emailTemplateFile = emailRepository.GetEmailTemplateFile(id);
            if (emailTemplateFile == null)
            {
                return OperationResult<EmailTemplateStreamDto>.Error(OperationStatus.NotFound,
                    new OperationError("id", "Unknown email template Id"));
            }

            // The helper may rewrite a non-UTF-8 file as UTF-8 before returning. The MemoryStream
            // is handed to the caller inside the DTO and is not disposed here.
            var stream = await GetEmailTemplateStreamAsync(emailTemplateFile.FileName);

            return CreateEmailTemplateStreamResult(stream, emailTemplateFile);
        }

        /// <summary>
        /// Return full contents of a template as a stream
        /// </summary>
        /// <param name="id">The email template unique identifier.</param>
        /// <returns>An operation the <see cref="EmailTemplateStreamDto" /> subject and the template stream.</returns>
        public IOperationResult<EmailTemplateStreamDto> GetEmailTemplateStream(System.Guid id)
        {
            // Synchronous counterpart of GetEmailTemplateStreamAsync with the same NotFound
            // handling.
            var emailTemplateFile = emailRepository.GetEmailTemplateFile(id);
            if (emailTemplateFile == null)
            {
                return OperationResult<EmailTemplateStreamDto>.Error(OperationStatus.NotFound,
                    new OperationError("id", "Unknown email template Id"));
            }

            var stream = GetEmailTemplateStream(emailTemplateFile.FileName);

            return CreateEmailTemplateStreamResult(stream, emailTemplateFile);
        }

        /// <summary>
        /// Looks up the five built-in templates by their fixed ids, in a fixed order: home user,
        /// clinical user, password reset, certificate expiring, certificate expired. Any id without
        /// a record is skipped, so the list can be shorter or empty, but the result is always Ok.
        /// </summary>
        public IOperationResult<List<EmailTemplateDto>> GetSystemEmailTemplates()
        {
            var result = new List<EmailTemplateDto>();

            var homeEmailTemplate = emailRepository.GetEmailTemplateFile(DataAccessConstants.EmailTemplateFileHomeUser);
            if (homeEmailTemplate != null)
            {
                result.Add(ToDto(homeEmailTemplate));
            }

            var clinicalEmailTemplate = emailRepository.GetEmailTemplateFile(DataAccessConstants.EmailTemplateFileClinicalUser);
            if (clinicalEmailTemplate != null)
            {
                result.Add(ToDto(clinicalEmailTemplate));
            }

            var passwordResetEmailTemplate = emailRepository.GetEmailTemplateFile(DataAccessConstants.EmailTemplateFilePasswordReset);
            if (passwordResetEmailTemplate != null)
            {
                result.Add(ToDto(passwordResetEmailTemplate));
            }

            var certificateExpiringEmailTemplate = emailRepository.GetEmailTemplateFile(DataAccessConstants.EmailTemplateFileCertificateExpiring);
            if (certificateExpiringEmailTemplate != null)
            {
                result.Add(ToDto(certificateExpiringEmailTemplate));
            }

            var certificateExpiredEmailTemplate = emailRepository.GetEmailTemplateFile(DataAccessConstants.EmailTemplateFileCertificateExpired);
            if (certificateExpiredEmailTemplate != null)
            {
                result.Add(ToDto(certificateExpiredEmailTemplate));
            }

            return OperationResult<List<EmailTemplateDto>>.Ok(result);
        }

        /// <summary>
        /// Changes the display name and subject of existing templates without touching their files.
        /// Items are checked and saved one at a time. The first unknown id, blank display name or
        /// blank subject returns an error, and updates already passed to the repository for earlier
        /// items are not undone here. An empty list returns Ok with an empty list.
        /// </summary>
        public IOperationResult<List<EmailTemplateDto>> Update(List<EmailTemplateDto> emailTemplateDtos)
        {
            if (emailTemplateDtos == null)
            {
                return OperationResult<List<EmailTemplateDto>>.Error(OperationStatus.Invalid, "An email template dto is required.");
            }

            var templates = new List<EmailTemplateFile>();
            foreach (var emailTemplateDto in emailTemplateDtos)
            {
                // Checking for an existing record first means this method never creates records;
                // unknown ids end the whole call with NotFound.
                var existingEmailTemplateFile = emailRepository.GetEmailTemplateFile(emailTemplateDto.Id);
                if (existingEmailTemplateFile == null)
                {
                    return OperationResult<List<EmailTemplateDto>>.Error(OperationStatus.NotFound, $"Unknown email template Id '{emailTemplateDto.Id}'");
                }

                if (string.IsNullOrWhiteSpace(emailTemplateDto.DisplayFilename))
                {
                    return OperationResult<List<EmailTemplateDto>>.Error(OperationStatus.Invalid, $"A display file name is required for email template '{emailTemplateDto.Id}'");
                }

                if (string.IsNullOrWhiteSpace(emailTemplateDto.Subject))
                {
                    return OperationResult<List<EmailTemplateDto>>.Error(OperationStatus.Invalid, $"A subject is required for email template '{emailTemplateDto.Id}'");
                }

                var template = emailRepository.UpdateEmailTemplateFile(emailTemplateDto.Id, emailTemplateDto.DisplayFilename, emailTemplateDto.Subject);
                templates.Add(template);
            }

            // DTOs are built from the records returned by the repository, in the same order as the
            // input.
            return OperationResult<List<EmailTemplateDto>>.Ok(templates.Select(ToDto).ToList(), null);
        }

        /// <summary>
        /// Parse a password reset email template.
        /// </summary>
        /// <param name="model">View model with populated variables that will be set into the template.</param>
        /// <returns>An operation result with the populated and parsed email body.</returns>
        public async Task<IOperationResult<PasswordResetEmailContent>> GetPopulatedPasswordResetEmailTemplateAsync(Silhouette.Email.Template.Models.PasswordReset model)
        {
            // A null model throws instead of returning an error result, unlike the lookup and
            // parse failures below.
            if (model == null)
            {
                throw new System.ArgumentNullException(nameof(model));
            }

            // Uses the fixed password-reset template id. Any lookup failure, whether a missing
            // record, a missing file or an empty template, is collapsed into one NotFound message.
            var emailTemplateResponse = await this.GetEmailTemplateAsync(DataAccessConstants.EmailTemplateFilePasswordReset).ConfigureAwait(false);

            if (!emailTemplateResponse.Success)
            {
                return OperationResult<PasswordResetEmailContent>.Error(OperationStatus.NotFound, "Unknown email template Id.");
            }

            // Parse fills the template with the model's values. An invalid response carries
            // ParseError, which is logged, while the caller gets only a generic ValidationFailed.
            var populatedResponse = templateService.Parse(emailTemplateResponse.Result.Template, model);

            if (!populatedResponse.IsValid)
            {
                Log.Error("An error occurred while parsing password reset template. Error: " + populatedResponse.ParseError);
                return OperationResult<PasswordResetEmailContent>.Error(OperationStatus.ValidationFailed, "The email template is invalid and could not be parsed.");
            }

            // The subject comes from the template record and the body from the parsed HTML.
            var content = new PasswordResetEmailContent(emailTemplateResponse.Result.Subject, populatedResponse.ParsedHtml);
            return OperationResult<PasswordResetEmailContent>.Ok(content);
        }

        /// <summary>
        /// Parse a welcome email template.
        /// </summary>
        /// <param name="templateId">Template id.</param>
        /// <param name="userId">Staff user id.</param>
        /// <returns>An operation result with the populated and parsed email body.</returns>
        public IOperationResult<string> GetPopulatedWelcomeEmailTemplate(System.Guid templateId, System.Guid userId)
        {
            // The template is checked before the user, so when both ids are unknown the result
            // names the template.
            var emailTemplateResponse = GetEmailTemplate(templateId);

            if (!emailTemplateResponse.Success)
            {
                return OperationResult<string>.Error(OperationStatus.NotFound, "Unknown email template Id.");
            }

            var user = userRepository.Get(userId, false);

            if (user == null)
            {
                return OperationResult<string>.Error(OperationStatus.NotFound, "Unknown user Id.");
            }

            // The model is built from the loaded user by the welcome model factory, then parsed
            // into the template.
            var populatedResponse = GetWelcomeEmailTemplate(emailTemplateResponse.Result.Template, user);

            if (!populatedResponse.IsValid)
            {
                Log.Error($"An error occurred while parsing welcome email template '{templateId}'. Error: {populatedResponse.ParseError}");
                return OperationResult<string>.Error(OperationStatus.ValidationFailed, "The email template is invalid and could not be parsed.");
            }

            return OperationResult<string>.Ok(populatedResponse.ParsedHtml);
        }

        /// <summary>
        /// Queues the welcome email built from the template for the user, addressed to the user's
        /// e-mail address, and gives the queued e-mail's id.
        /// </summary>
        public IOperationResult<Guid> QueueEmail(Guid templateId, Guid userId)
        {
            // Population checks both the template and the user, and on failure its status and
            // message are passed through unchanged.
            var populatedResponse = GetPopulatedWelcomeEmailTemplate(templateId, userId);
            if (!populatedResponse.Success)
            {
                return OperationResult<Guid>.Error(populatedResponse.Status, populatedResponse.Message);
            }

            // The template and user are fetched again for the subject and address. Both lookups
            // succeeded just before in GetPopulatedWelcomeEmailTemplate, which is why Result and
            // user.Email are read here without checks.
            var template = GetEmailTemplate(templateId).Result;
            var user = userRepository.Get(userId, false);
            // Queued as EmailType.Welcome whatever templateId was given; the id returned is the Id
            // of the queued email record.
            var email = emailRepository.QueueEmail(template.Subject, populatedResponse.Result, user.Email, EmailType.Welcome);

            return OperationResult<Guid>.Ok(email.Id);
        }

        /// <summary>
        /// Parse a certificate reminder email template.
        /// </summary>
        /// <param name="templateId">Template id.</param>
        /// <param name="model">View model with populated variables that will be set into the template.</param>
        /// <returns>An operation result with the populated and parsed email body.</returns>
        public async Task<IOperationResult<EmailContent>> GetPopulatedCertificateReminderEmailTemplate(Guid templateId, ExpiringCertificate model)
        {
            // A null model throws ArgumentNullException before any lookup.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Uses the synchronous GetEmailTemplate, so a non-UTF-8 template file can be rewritten
            // during this call as well.
            var emailTemplateResponse = GetEmailTemplate(templateId);

            if (!emailTemplateResponse.Success)
            {
                // The error key is the parameter name "templateId", unlike the "id" key
                // GetEmailTemplate uses for the same case.
                return OperationResult<EmailContent>.Error(OperationStatus.NotFound,
                    new OperationError(nameof(templateId), "Unknown email template Id."));
            }

            var populatedResponse = templateService.Parse(emailTemplateResponse.Result.Template, model);

            if (!populatedResponse.IsValid)
            {
                // The logged FileName is the DTO's name, which already carries the ".cshtml"
                // suffix.
                Log.Error($"An error occurred while parsing '{emailTemplateResponse.Result.FileName}'. Error: {populatedResponse.ParseError}");
                return OperationResult<EmailContent>.Error(OperationStatus.ValidationFailed, "The email template is invalid and could not be parsed.");
            }

            var content = new EmailContent(emailTemplateResponse.Result.Subject, populatedResponse.ParsedHtml);
            return OperationResult<EmailContent>.Ok(content);
        }

        /// <summary>
        /// Keeps model creation next to the parse so GetPopulatedWelcomeEmailTemplate deals only in
        /// template text and user.
        /// </summary>
        private TemplateParseResponse GetWelcomeEmailTemplate(string template, StaffUser user)
        {
            var model = welcomeEmailModelFactory.CreatePopulatedModel(user);
            return templateService.Parse(template, model);
        }

        /// <summary>
        /// A null or empty template becomes NotFound. Otherwise the stored name gains ".cshtml" for
        /// display, and a missing CreatedDateTime becomes default(DateTime).
        /// </summary>
        private static IOperationResult<EmailTemplateContentDto> CreateEmailTemplateContentResult(string template, EmailTemplateFile emailTemplateFile)
        {
            if (string.IsNullOrEmpty(template))
            {
                return OperationResult<EmailTemplateContentDto>.Error(OperationStatus.NotFound, "Email template " + emailTemplateFile.FileName + " was not found.");
            }

            var res = new EmailTemplateContentDto
            {
                Id = emailTemplateFile.Id,
                FileName = emailTemplateFile.FileName + ".cshtml",
                CreatedDateTime = emailTemplateFile.CreatedDateTime.GetValueOrDefault(),
                Template = template,
                DisplayFilename = emailTemplateFile.DisplayFilename,
                Subject = emailTemplateFile.Subject
            };

            return OperationResult<EmailTemplateContentDto>.Ok(res);
        }

        private static IOperationResult<EmailTemplateStreamDto> CreateEmailTemplateStreamResult(MemoryStream templateStream, EmailTemplateFile emailTemplateFile)
        {
            // A zero-length stream covers both a missing file and an empty one, and both become
            // NotFound.
            if (templateStream.Length <= 0)
            {
                return OperationResult<EmailTemplateStreamDto>.Error(OperationStatus.NotFound, "Email template " + emailTemplateFile.FileName + " was not found.");
            }

            var res = new EmailTemplateStreamDto
            {
                Id = emailTemplateFile.Id,
                FileName = emailTemplateFile.FileName + ".cshtml",
                CreatedDateTime = emailTemplateFile.CreatedDateTime.GetValueOrDefault(),
                Template = templateStream,
                DisplayFilename = emailTemplateFile.DisplayFilename,
                Subject = emailTemplateFile.Subject
            };

            return OperationResult<EmailTemplateStreamDto>.Ok(res);
        }

        /// <summary>
        /// Checks run in order: non-empty text, a Length of at most 5,000,000, a non-blank display
        /// filename, then a trial parse against the model from CreateTestModel. The subject is not
        /// checked here. errorMessage is empty when true is returned and holds the first failed
        /// rule otherwise.
        /// </summary>
        private bool IsTemplateValid(System.Guid templateId, string template, EmailTemplateUpdateParameters parameters, out string errorMessage)
        {
            if (template == null || template.Length == 0)
            {
                errorMessage = "An email template is required.";
                return false;
            }


            if (template.Length > MaximumTemplateByteSize)
            {
                errorMessage = "The email template has exceeded the maximum size of 5 megabytes.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(parameters.DisplayFilename))
            {
                errorMessage = "A filename is required.";
                return false;
            }


            // CreateTestModel and the repository calls it makes can throw. Those exceptions leave
            // this method and are caught by the update methods, which report a generic save
            // failure.
            var testModel = this.CreateTestModel(templateId, parameters);
            var response = templateService.Parse(template, testModel);

            if (!response.IsValid)
            {
                // The parse error detail goes only to the debug log; the caller sees the display
                // filename in a generic message.
                Log.Debug("An error occurred when validating the email template. Error: " + response.ParseError + ".");
                errorMessage = $"Email template {parameters.DisplayFilename} is invalid.";
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Picks a sample model for the variables a template may use. Home and clinical user
        /// templates get the welcome factory's default model, the password-reset template gets an
        /// empty PasswordReset, and both certificate templates get an empty ExpiringCertificate.
        /// Any other id gets an assessment model built from the assessment type version named in
        /// the parameters.
        /// </summary>
        private object CreateTestModel(System.Guid templateId, EmailTemplateUpdateParameters parameters)
        {

            if (templateId == DataAccessConstants.EmailTemplateFileClinicalUser ||
                templateId == DataAccessConstants.EmailTemplateFileHomeUser)
            {
                return welcomeEmailModelFactory.CreateDefaultModel();
            }

            if (templateId == DataAccessConstants.EmailTemplateFilePasswordReset)
            {
                return new PasswordReset();
            }

            if (templateId == DataAccessConstants.EmailTemplateFileCertificateExpiring ||
                templateId == DataAccessConstants.EmailTemplateFileCertificateExpired)
            {
                return new ExpiringCertificate();
            }

            // For example, if AssessmentTypeId is set and DefinitionVersion is null, the active
            // version is used, or the draft when there is no active one. If neither exists,
            // InvalidOperationException is thrown.
            if (parameters.AssessmentTypeId != null)
            {
                AssessmentTypeVersion assessmentTypeVersion = null;
                if (parameters.DefinitionVersion != null)
                {
                    assessmentTypeVersion = assessmentRepository.GetAssessmentTypeVersion(new AssessmentTypeVersionId(parameters.AssessmentTypeId.Value, parameters.DefinitionVersion.Value));
                }
                else
                {
                    assessmentTypeVersion = assessmentRepository.GetActiveAssessmentTypeVersion(parameters.AssessmentTypeId.Value) ??
                        assessmentRepository.GetDraftAssessmentTypeVersion(parameters.AssessmentTypeId.Value);
                }

                if (assessmentTypeVersion == null)
                {
                    throw new InvalidOperationException($"Failed to find assessment type version. AssessmentTypeId: '{parameters.AssessmentTypeId}' DefinitionVersion: '{parameters.DefinitionVersion}' ");
                }

                // The model comes from the version's Id, not from the parameters, so an explicit
                // DefinitionVersion and a looked-up active or draft version are treated the same
                // way.
                var emailModel = assessmentEmailModelFactory.Create(assessmentTypeVersion.Id);
                if (emailModel == null)
                {
                    throw new InvalidOperationException($"Unable to create an assessment model for assessment type version {assessmentTypeVersion.Id}");
                }
                return emailModel;

            }

            // Any other template id without an AssessmentTypeId has no model to validate against,
            // so validation throws.
            throw new InvalidOperationException("assessmentTypeId must be provided for an assessment email template.");
        }

        /// <summary>
        /// Guid.Empty is replaced by a fresh Guid to name the file. The id serves only to derive
        /// the file name; the repository receives the file name, display name and subject. The file
        /// is written before the record exists, so a failed write creates no record.
        /// </summary>
        private async Task<EmailTemplateFile> CreateEmailTemplateFileAsync(System.Guid id, string template, string displayFilename, string subject)
        {

            if (id == System.Guid.Empty)
            {
                id = System.Guid.NewGuid();
            }

            var fileName = this.GetEmailTemplateFileName(id);
            var filePath = this.GetEmailTemplateFilePath(fileName);
            Log.Debug("Creating email template " + filePath);

            await SaveTemplateAsync(filePath, template);

            return emailRepository.CreateEmailTemplateFile(fileName, displayFilename, subject);
        }

        /// <summary>
        /// Same steps as CreateEmailTemplateFileAsync, writing through SaveTemplate.
        /// </summary>
        private EmailTemplateFile CreateEmailTemplateFile(System.Guid id, string template, string displayFilename, string subject)
        {

            if (id == System.Guid.Empty)
            {
                id = System.Guid.NewGuid();
            }

            var fileName = this.GetEmailTemplateFileName(id);
            var filePath = this.GetEmailTemplateFilePath(fileName);
            Log.Debug("Creating email template " + filePath);



            SaveTemplate(filePath, template);

            return emailRepository.CreateEmailTemplateFile(fileName, displayFilename, subject);
        }

        /// <summary>
        /// Get the content of an email template file
        /// </summary>
        /// <param name="fileName">Relative filename of a template</param>
        /// <returns>Content of a file.</returns>
        private async Task<MemoryStream> GetEmailTemplateStreamAsync(string fileName)
        {
            // Resolves the stored name, which has no extension, into a full path through the
            // application settings.
            var filePath = this.GetEmailTemplateFilePath(fileName);

            // Returned empty when the file is missing; callers treat a zero-length stream as not
            // found.
            var memoryStream = new MemoryStream();

            if (!fileSystem.File.Exists(filePath))
            {
                Log.Warn($"Email template file '{fileName}' no longer exists.");
                return memoryStream;
            }

            var templateText = string.Empty;
            using (var fileStream = fileSystem.FileStream.New(filePath, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(fileStream))
            {
                // Peek makes the reader fill its buffer, which is when StreamReader looks for a
                // byte-order mark and updates CurrentEncoding. Checking before any read would only
                // see the reader's initial encoding.
                reader.Peek();
                if (reader.CurrentEncoding.Equals(Encoding.UTF8))
                {
                    // The reader has already pulled bytes into its buffer, so the file stream is
                    // rewound before the raw bytes are copied, including any byte-order mark.
                    fileStream.Seek(0, SeekOrigin.Begin);
                    await fileStream.CopyToAsync(memoryStream);
                }
                else
                {
                    // Non-UTF-8 content is decoded and re-encoded as UTF-8 into the memory stream.
                    // The text is kept so the file can be rewritten below.
                    templateText = await reader.ReadToEndAsync();
                    var buffer = Encoding.UTF8.GetBytes(templateText);
                    await memoryStream.WriteAsync(buffer, 0, buffer.Length);
                }

                // Rewound so the caller reads the content from its start.
                memoryStream.Position = 0;
            }

            // templateText is filled only in the non-UTF-8 branch, so the file is rewritten only
            // there, and not when that branch read an empty file.
            if (!string.IsNullOrEmpty(templateText))
            {
                using (var fileStream = fileSystem.FileStream.New(filePath, FileMode.Create))
                {
                    var buffer = Encoding.UTF8.GetBytes(templateText);
                    await fileStream.WriteAsync(buffer, 0, buffer.Length);
                }
            }

            return memoryStream;
        }

        /// <summary>
        /// Get the content of an email template file
        /// </summary>
        /// <param name="fileName">Relative filename of a template</param>
        /// <returns>Content of a file.</returns>
        private MemoryStream GetEmailTemplateStream(string fileName)
        {
            // Same flow as GetEmailTemplateStreamAsync.
            var filePath = this.GetEmailTemplateFilePath(fileName);

            var memoryStream = new MemoryStream();

            // The existence check and the read here use System.IO directly, while the rewrite
            // below goes through fileSystem.
            if (!File.Exists(filePath))
            {
                Log.Warn($"Email template file '{fileName}' no longer exists.");
                return memoryStream;
            }

            var templateText = string.Empty;

            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(fileStream))
            {
                reader.Peek();
                if (reader.CurrentEncoding.Equals(Encoding.UTF8))
                {
                    fileStream.Seek(0, SeekOrigin.Begin);
                    fileStream.CopyTo(memoryStream);
                }
                else
                {
                    templateText = reader.ReadToEnd();
                    var buffer = Encoding.UTF8.GetBytes(templateText);
                    memoryStream.Write(buffer, 0, buffer.Length);
                }

                memoryStream.Position = 0;
            }

            if (!string.IsNullOrEmpty(templateText))
            {
                using (var fileStream = fileSystem.FileStream.New(filePath, FileMode.Create))
                {
                    var buffer = Encoding.UTF8.GetBytes(templateText);
                    fileStream.Write(buffer, 0, buffer.Length);
                }
            }

            return memoryStream;
        }


        /// <summary>
        /// Records store file names without an extension, so ".cshtml" is appended for display. A
        /// missing CreatedDateTime becomes default(DateTime).
        /// </summary>
        private static EmailTemplateDto ToDto(EmailTemplateFile emailTemplateFile)
        {
            return new EmailTemplateDto
            {
                CreatedDateTime = emailTemplateFile.CreatedDateTime.GetValueOrDefault(),
                FileName = emailTemplateFile.FileName + ".cshtml",
                Id = emailTemplateFile.Id,
                DisplayFilename = emailTemplateFile.DisplayFilename,
                Subject = emailTemplateFile.Subject
            };
        }

        /// <summary>
        /// Asks the settings for the full path of a file named after the Guid and keeps only the
        /// name, without directory or extension. That is the form records store and
        /// GetEmailTemplateFilePath accepts back.
        /// </summary>
        private string GetEmailTemplateFileName(System.Guid id)
        {
            var path = this.applicationSettings.GetEmailTemplatePath(id.ToString());
            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// Where templates live is decided entirely by the application settings.
        /// </summary>
        private string GetEmailTemplateFilePath(string fileName)
        {
            return this.applicationSettings.GetEmailTemplatePath(fileName);
        }

        /// <summary>
        /// A blank path or an empty template throws ArgumentNullException, even though neither is
        /// necessarily null. IsTemplateValid has already ruled out an empty template on the update
        /// paths.
        /// </summary>
        private async Task SaveTemplateAsync(string filePath, string template)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new System.ArgumentNullException(nameof(filePath));
            }

            if (string.IsNullOrEmpty(template))
            {
                throw new System.ArgumentNullException(nameof(template));
            }

            Log.Debug($"Writing email template to {filePath}.  Template size {template.Length} (bytes).");
            // FileMode.Create replaces any existing file. Encoding.UTF8.GetBytes adds no
            // byte-order mark.
            using (var fileStream = fileSystem.FileStream.New(filePath, FileMode.Create))
            {
                var buffer = Encoding.UTF8.GetBytes(template);
                await fileStream.WriteAsync(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Same checks as SaveTemplateAsync; writes the whole text in one call through the file
        /// system abstraction.
        /// </summary>
        private void SaveTemplate(string filePath, string template)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new System.ArgumentNullException(nameof(filePath));
            }

            if (string.IsNullOrEmpty(template))
            {
                throw new System.ArgumentNullException(nameof(template));
            }

            Log.Debug($"Writing email template to {filePath}.  Template size {template.Length} (bytes).");
            fileSystem.File.WriteAllText(filePath, template, Encoding.UTF8);
        }
    }
}
