/*
 * Holds one note attribute value as a tagged union: Type selects which single property carries the
 * data, and the rest stay unset. Values come in from API input through CreateByType, or from
 * storage through CreateFromDatabase. CreateFromDatabase parses the stored string for the date,
 * text and lookup kinds, and reloads images, files and user lists from their own tables by note
 * id. Match dispatches on Type to one of seven handlers. DatabaseValue and HasValue are built on
 * Match, so the stored string and the emptiness test follow the same branch choice.
 */
using Silhouette.Api.AttributeFile;
using Silhouette.Api.Image;
using Silhouette.Api.Image.Dtos;
using Silhouette.DataAccess;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NodaTime;

namespace Silhouette.Api.Note
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;
    /// <summary>
    /// Every property is get-only and every constructor is private, so CreateByType and
    /// CreateFromDatabase are the only ways to build an instance, and it cannot change after that.
    /// </summary>
    public sealed class NoteValue
    {
        /// <summary>
        /// Casts the untyped value to the CLR type its kind expects, and a value of another type
        /// throws InvalidCastException. For the two date kinds a null value gives an empty
        /// NoteValue. The string kinds keep null as the string, and the array kinds turn null into
        /// an empty array in their constructors.
        /// </summary>
        public static NoteValue CreateByType(AttributeTypeDataType type, object value)
        {
            switch (type)
            {
                case AttributeTypeDataType.WoundAttributeDate:
                    return value is null
                        ? new NoteValue(type)
                        : new NoteValue(type, ((LocalDate?) value)!.Value);
                case AttributeTypeDataType.WoundAttributeDateTime:
                    return value is null 
                        ? new NoteValue(type) 
                        : new NoteValue(type, ((OffsetDateTime?) value)!.Value);
                // Text is read back in CreateFromDatabase the same way as the other string
                // kinds.
                case AttributeTypeDataType.String:
                case AttributeTypeDataType.Text:
                case AttributeTypeDataType.WoundAttributeBool:
                case AttributeTypeDataType.LongString:
                case AttributeTypeDataType.LongerString:
                case AttributeTypeDataType.WoundAttributeNumeric:
                case AttributeTypeDataType.WoundAttributeSentence:
                case AttributeTypeDataType.WoundAttributeShortSentence:
                case AttributeTypeDataType.WoundAttributeTime:
                    return new NoteValue(type, (string) value);
                case AttributeTypeDataType.ImageList:
                    return new NoteValue(type, (ImageDto[]) value);
                case AttributeTypeDataType.AttributeFileList:
                    return new NoteValue(type, (AttributeFileDto[]) value);
                case AttributeTypeDataType.UserList:
                    return new NoteValue((UserListNoteValue[]) value);
                case AttributeTypeDataType.Lookup:
                    // Lookup uses as rather than a cast, so a value that is not a LookupNoteValue
                    // array becomes null here, and the constructor turns that into an empty list
                    // instead of throwing.
                    return new NoteValue(value as LookupNoteValue[]);
                default:
                    // Kinds not listed above are rejected here, whereas Match sends any unlisted
                    // kind to its string handler.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Rebuilds a value read back from storage. dbValue is used only for the date, string and
        /// lookup kinds. Images, files and user lists ignore it and are loaded again by noteId, and
        /// noteSource picks which tables files and user lists come from.
        /// </summary>
        public static NoteValue CreateFromDatabase(AttributeTypeDataType type, Guid noteId, string dbValue, AssessmentType.Type noteSource)
        {
            switch (type)
            {
                case AttributeTypeDataType.WoundAttributeDateTime:
                    // The pattern must match the one DatabaseValue writes. An empty or unparsable
                    // string is not an error: it yields an empty value whose HasValue is false.
                    if (!string.IsNullOrEmpty(dbValue) && DateTime.TryParseExact(dbValue, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime resultDateTime))
                    {
                        var dateTime = DateHelper.ToOffsetDateTimeInUtc(resultDateTime);
                        return new NoteValue(type, dateTime);
                    }
                    return new NoteValue(type);
                case AttributeTypeDataType.WoundAttributeDate:
                    if (!string.IsNullOrEmpty(dbValue) && DateTime.TryParseExact(dbValue, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime resultDate))
                    {
                        // LocalDate.FromDateTime drops the time part, so stored strings ending in
                        // 00:00:00 and in 14:30:00 on the same day give the same date.
                        return new NoteValue(type, LocalDate.FromDateTime(resultDate));
                    }
                    return new NoteValue(type);
                case AttributeTypeDataType.String:
                case AttributeTypeDataType.Text:
                case AttributeTypeDataType.WoundAttributeBool:
                case AttributeTypeDataType.LongString:
                case AttributeTypeDataType.LongerString:
                case AttributeTypeDataType.WoundAttributeNumeric:
                case AttributeTypeDataType.WoundAttributeSentence:
                case AttributeTypeDataType.WoundAttributeShortSentence:
                case AttributeTypeDataType.WoundAttributeTime:
                    return new NoteValue(type, dbValue);
                case AttributeTypeDataType.ImageList:
                    // Each image captured for this note is mapped together with its outlines and
                    // rulers, which takes two further lookups per image.
                    var images = ImageCapture.SelectByWoundAttribute(noteId)
                        .Select(image => ImageMapper.MapImage(
                            image,
                            Outline.SelectByImageCaptureId(image.Id),
                            Ruler.SelectByImageCapture(image.Id))).ToArray();
                    return new NoteValue(type, images);
                case AttributeTypeDataType.AttributeFileList:
                    return GetAttributeFilesNoteValue(noteId, noteSource);
                case AttributeTypeDataType.UserList:
                    return GetUserListNoteValue(noteId, noteSource);
                case AttributeTypeDataType.Lookup:
                    return GetLookupNoteValue(dbValue);
                default:
                    // Unlike CreateByType, this exception carries no parameter name or value.
                    throw new ArgumentOutOfRangeException();
            }

        }
        /// <summary>
        /// The lookup string format is owned by LookupNoteValue; FromDatabaseValue here pairs with
        /// ToDatabaseValue in DatabaseValue.
        /// </summary>
        private static NoteValue GetLookupNoteValue(string dbValue)
        {
            LookupNoteValue[] items = LookupNoteValue.FromDatabaseValue(dbValue);
            return new NoteValue(items);
        }

        private static NoteValue GetUserListNoteValue(Guid noteId, AssessmentType.Type noteSource)
        {
            UserListNoteValue[] userListItems = GetUserListAttributes(noteId, noteSource)
                .Select(UserListNoteValue.Create)
                .ToArray();
            return new NoteValue(userListItems);
        }

        /// <summary>
        /// Patient notes read the patient-attribute table, while Wound and Dressing notes share the
        /// wound-attribute table. Examination, Surgery and Treatment throw NotSupportedException,
        /// and any other enum value throws ArgumentOutOfRangeException.
        /// </summary>
        private static IReadOnlyList<IUserListAttribute> GetUserListAttributes(Guid noteId, AssessmentType.Type noteSource)
        {
            switch (noteSource)
            {
                case AssessmentType.Type.Patient:
                    return PatientAttributeUserList.GetByPatientAttributeId(noteId);
                case AssessmentType.Type.Wound:
                case AssessmentType.Type.Dressing:
                    return WoundAttributeUserList.GetByWoundAttributeId(noteId);
                case AssessmentType.Type.Examination:
                case AssessmentType.Type.Surgery:
                case AssessmentType.Type.Treatment:
                    throw new NotSupportedException($"UserList note type is not supported for note source: '{noteSource}'");
                default:
                    throw new ArgumentOutOfRangeException(nameof(noteSource), noteSource, null);
            }
        }

        /// <summary>
        /// Only Patient and Wound notes can hold files; unlike user lists, Dressing is rejected
        /// here. Every file found is marked IsAttached, which DatabaseValue needs in order to
        /// include its name in the stored list.
        /// </summary>
        private static NoteValue GetAttributeFilesNoteValue(Guid noteId, AssessmentType.Type noteSource)
        {
            switch (noteSource)
            {
                case AssessmentType.Type.Patient:
                    AttributeFileDto[] patientFiles = Silhouette.DataAccess.Domain.AttributeFile.GetByPatientAttributeId(noteId)
                        .Select(file => new AttributeFileDto
                        {
                            FileName = file.FileName,
                            Id = file.Id,
                            IsAttached = true,
                            Type = file.FileType,
                            UploadedDate = DateHelper.ToOffsetDateTimeInUtc(file.UploadedDate),
                            SupportsThumbnail = file.SupportsThumbnail
                        })
                        .ToArray();
                    return new NoteValue(AttributeTypeDataType.AttributeFileList, patientFiles);
                case AssessmentType.Type.Wound:
                    AttributeFileDto[] woundFiles = Silhouette.DataAccess.Domain.AttributeFile.GetByWoundAttributeId(noteId)
                        .Select(file => new AttributeFileDto
                        {
                            FileName = file.FileName,
                            Id = file.Id,
                            IsAttached = true,
                            Type = file.FileType,
                            UploadedDate = DateHelper.ToOffsetDateTimeInUtc(file.UploadedDate),
                            SupportsThumbnail = file.SupportsThumbnail
                        })
                        .ToArray();
                    return new NoteValue(AttributeTypeDataType.AttributeFileList, woundFiles);
                case AssessmentType.Type.Dressing:
                case AssessmentType.Type.Examination:
                case AssessmentType.Type.Surgery:
                case AssessmentType.Type.Treatment:
                    throw new NotSupportedException($"Assessment type '{noteSource}' does not support file attributes.");
                default:
                    throw new ArgumentOutOfRangeException(nameof(noteSource), noteSource, null);
            }
        }

        /// <summary>
        /// Sets only Type; used alone it makes the empty date and date-time values that HasValue
        /// reports as false.
        /// </summary>
        private NoteValue(AttributeTypeDataType type)
        {
            Type = type;
        }

        private NoteValue(AttributeTypeDataType type, LocalDate? value) : this(type)
        {
            DateValue = value;
        }

        private NoteValue(AttributeTypeDataType type, OffsetDateTime? value) : this(type)
        {
            DateTimeValue = value;
        }

        private NoteValue(AttributeTypeDataType type, string value) : this(type)
        {
            StringValue = value;
        }

        /// <summary>
        /// The array constructors replace null with an empty array, so HasValue and DatabaseValue
        /// can call Any and Where on the list without a null check.
        /// </summary>
        private NoteValue(AttributeTypeDataType type, ImageDto[] images) : this(type)
        {
            Images = images ?? Array.Empty<ImageDto>();
        }

        private NoteValue(AttributeTypeDataType type, AttributeFileDto[] files) : this(type)
        {
            AttributeFiles = files ?? Array.Empty<AttributeFileDto>();
        }

        private NoteValue(UserListNoteValue[] userListItems) : this(AttributeTypeDataType.UserList)
        {
            UserListValues = userListItems ?? Array.Empty<UserListNoteValue>();
        }

        private NoteValue(LookupNoteValue[] lookupItems) : this(AttributeTypeDataType.Lookup)
        {
            LookupNoteValues = lookupItems ?? Array.Empty<LookupNoteValue>();
        }

        public LookupNoteValue[] LookupNoteValues { get; }
        public UserListNoteValue[] UserListValues { get; }

        public LocalDate? DateValue { get; }
        public OffsetDateTime? DateTimeValue { get; }
        /// <summary>
        /// StringValue is private, so callers reach text only through Match, DatabaseValue or
        /// HasValue.
        /// </summary>
        private string StringValue { get; }
        public ImageDto[] Images { get; }
        public AttributeFileDto[] AttributeFiles { get; }

        public AttributeTypeDataType Type { get; }

        /// <summary>
        /// Serialises the value into the single string it is stored as, with null strings and dates
        /// becoming empty strings. Dates are written at midnight, and date-times are written after
        /// conversion to UTC, both in the pattern CreateFromDatabase parses. A LocalDate therefore
        /// round-trips exactly, but an OffsetDateTime comes back without its original offset.
        /// Images give a comma-joined list of the ids of those assigned to the assessment, sorted
        /// by id. Files give the attached file names sorted and joined by a comma and a space, so
        /// b.png and a.pdf become a.pdf, b.png.
        /// </summary>
        public string DatabaseValue => Match(
            (stringValue, dataType) => stringValue ?? string.Empty,
            (date, dataType) => date?.ToDateTimeUnspecified().ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) ?? string.Empty,
            (dateTime, dataType) => dateTime?.InZone(DateTimeZone.Utc).ToDateTimeUtc().ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) ?? string.Empty,
            (images, dataType) => string.Join(",", images.Where(i => i.AssignedToAssessment()).OrderBy(i => i.Id).Select(i => i.Id)),
            (attributeFiles, dataType) => attributeFiles.Any()
                ? string.Join(", ", attributeFiles.Where(d => d.IsAttached).OrderBy(d => d.FileName).Select(d => d.FileName))
                : string.Empty,
            (userListValues, dataType) =>
            {
                // Only names are written, ordered by name with StaffUserId breaking ties, so names
                // b and a give a;b. The id is not kept, and CreateFromDatabase reloads user lists
                // by note id rather than from this string.
                var ordered = userListValues
                    .OrderBy(value => value.Name)
                    .ThenBy(value => value.StaffUserId);
                return string.Join(";", ordered.Select(x => x.Name));
            },
            (lookupValues, dataType) => LookupNoteValue.ToDatabaseValue(lookupValues)
        );

        /// <summary>
        /// Treats a whitespace-only string, a null date and an empty list as no value. For images
        /// it counts every image, including ones that DatabaseValue leaves out because they are not
        /// assigned to the assessment.
        /// </summary>
        public bool HasValue => Match(
            (s, t) => !string.IsNullOrWhiteSpace(s),
            (d, t) => d is not null,
            (d, t) => d is not null,
            (images, t) => images.Any(),
            (documents, t) => documents.Any(),
            (userListValues, t) => userListValues.Any(),
            (lookupValues, t) => lookupValues.Any()
        );

        /// <summary>
        /// Generic helpers whose method groups can be passed for any handler slot of Match.
        /// IgnoreAction does nothing and NotSupportedAction throws. NotSupported returns object, so
        /// it fits only Match&lt;object&gt;.
        /// </summary>
        public static void IgnoreAction<T>(T s, AttributeTypeDataType t)
        {
        }
        public static void NotSupportedAction<T>(T s, AttributeTypeDataType t)
        {
            throw new NotSupportedException("This action is not supported");
        }

        public static object NotSupported<T>(T s, AttributeTypeDataType t)
        {
            throw new NotSupportedException("This func is not supported");
        }

        /// <summary>
        /// Calls the handler for the kind named by Type and returns its result. The six listed
        /// kinds have their own handlers. Every other kind, including all the text-like ones, goes
        /// to stringProcessor with StringValue. Each handler also gets Type, so one string handler
        /// can tell the text kinds apart.
        /// </summary>
        public T Match<T>(
            Func<string, AttributeTypeDataType, T> stringProcessor,
            Func<LocalDate?, AttributeTypeDataType, T> dateProcessor,
            Func<OffsetDateTime?, AttributeTypeDataType, T> dateTimeProcessor,
            Func<ImageDto[], AttributeTypeDataType, T> imageProcessor,
            Func<AttributeFileDto[], AttributeTypeDataType, T> attributeFileProcessor,
            Func<UserListNoteValue[], AttributeTypeDataType, T> userListProcessor,
            Func<LookupNoteValue[], AttributeTypeDataType, T> lookupProcessor)
        {
            if (stringProcessor == null)
            {
                throw new ArgumentNullException(nameof(stringProcessor));
            }
            if (dateProcessor == null)
            {
                throw new ArgumentNullException(nameof(dateProcessor));
            }
            if (imageProcessor == null)
            {
                throw new ArgumentNullException(nameof(imageProcessor));
            }
            if (attributeFileProcessor == null)
            {
                throw new ArgumentNullException(nameof(attributeFileProcessor));
            }
            if (userListProcessor == null)
            {
                throw new ArgumentNullException(nameof(userListProcessor));
            }
            if (lookupProcessor == null)
            {
                throw new ArgumentNullException(nameof(lookupProcessor));
            }

            switch (Type)
            {
                case AttributeTypeDataType.WoundAttributeDate:
                    return dateProcessor(DateValue!, Type);
                case AttributeTypeDataType.WoundAttributeDateTime:
                    return dateTimeProcessor(DateTimeValue!, Type);
                case AttributeTypeDataType.ImageList:
                    return imageProcessor(Images, Type);
                case AttributeTypeDataType.AttributeFileList:
                    return attributeFileProcessor(AttributeFiles, Type);
                case AttributeTypeDataType.UserList:
                    return userListProcessor(UserListValues, Type);
                case AttributeTypeDataType.Lookup:
                    return lookupProcessor(LookupNoteValues, Type);
                default:
                    return stringProcessor(StringValue, Type);
            }
        }

	    /// <summary>
	    /// Same dispatch as the generic overload, for handlers that return nothing.
	    /// </summary>
	    public void Match(
            Action<string, AttributeTypeDataType> stringProcessor,
            Action<LocalDate?, AttributeTypeDataType> dateProcessor,
            Action<OffsetDateTime?, AttributeTypeDataType> dateTimeProcessor,
            Action<ImageDto[], AttributeTypeDataType> imageProcessor,
            Action<AttributeFileDto[], AttributeTypeDataType> attributeFileProcessor,
            Action<UserListNoteValue[], AttributeTypeDataType> userListProcessor,
            Action<LookupNoteValue[], AttributeTypeDataType> lookupProcessor)
        {
            if (stringProcessor == null)
            {
                throw new ArgumentNullException(nameof(stringProcessor));
            }
            if (dateProcessor == null)
            {
                throw new ArgumentNullException(nameof(dateProcessor));
            }
            if (imageProcessor == null)
            {
                throw new ArgumentNullException(nameof(imageProcessor));
            }
            if (userListProcessor == null)
            {
                throw new ArgumentNullException(nameof(userListProcessor));
            }
            if (attributeFileProcessor == null)
            {
                throw new ArgumentNullException(nameof(attributeFileProcessor));
            }
            if (lookupProcessor == null)
            {
                throw new ArgumentNullException(nameof(lookupProcessor));
            }

            switch (Type)
            {
                case AttributeTypeDataType.WoundAttributeDate:
                    dateProcessor(DateValue!, Type);
                    break;
                case AttributeTypeDataType.WoundAttributeDateTime:
                    dateTimeProcessor(DateTimeValue!, Type);
                    break;
                case AttributeTypeDataType.ImageList:
                    imageProcessor(Images, Type);
                    break;
                case AttributeTypeDataType.AttributeFileList:
                    attributeFileProcessor(AttributeFiles, Type);
                    break;
                case AttributeTypeDataType.UserList:
                    userListProcessor(UserListValues, Type);
                    break;
                case AttributeTypeDataType.Lookup:
                    lookupProcessor(LookupNoteValues, Type);
                    break;
                default:
                    stringProcessor(StringValue, Type);
                    break;
            }
    	}
    }
}
