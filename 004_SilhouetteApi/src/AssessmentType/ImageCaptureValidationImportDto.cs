using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType
{
    /// <summary>
    /// Import/export form of an image capture field's limits on images, rulers and outlines. Each
    /// limit is optional: its "Specified" flag keeps a missing limit apart from a real zero.
    /// </summary>
    [XmlRoot("imageValidation")]
    public class ImageCaptureValidationImportDto
    {
        /// <summary>
        /// XmlSerializer writes imageMin only when ImageMinSpecified is true, and sets the flag
        /// when it reads the attribute. [XmlIgnore] keeps the flag out of the XML. The five limits
        /// below follow the same pairing.
        /// </summary>
        [XmlAttribute("imageMin")] public int ImageMin { get; set; }
        [XmlIgnore] public bool ImageMinSpecified { get; set; }

        [XmlAttribute("imageMax")] public int ImageMax { get; set; }
        [XmlIgnore] public bool ImageMaxSpecified { get; set; }

        [XmlAttribute("rulerMin")] public int RulerMin { get; set; }
        [XmlIgnore] public bool RulerMinSpecified { get; set; }

        [XmlAttribute("rulerMax")] public int RulerMax { get; set; }
        [XmlIgnore] public bool RulerMaxSpecified { get; set; }

        [XmlAttribute("outlineMin")] public int OutlineMin { get; set; }
        [XmlIgnore] public bool OutlineMinSpecified { get; set; }

        [XmlAttribute("outlineMax")] public int OutlineMax { get; set; }
        [XmlIgnore] public bool OutlineMaxSpecified { get; set; }

        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public ImageCaptureValidationImportDto()
        {
        }

        /// <summary>
        /// validation must not be null. A null limit in the row becomes 0 with its flag false, so
        /// it is left out of the XML. For example, imageMin null gives ImageMin 0, unspecified.
        /// </summary>
        public ImageCaptureValidationImportDto(ImageCaptureValidation validation)
        {
            var row = validation.Row;
            (ImageMin, ImageMinSpecified) = (row.imageMin ?? 0, row.imageMin.HasValue);
            (ImageMax, ImageMaxSpecified) = (row.imageMax ?? 0, row.imageMax.HasValue);
            (RulerMin, RulerMinSpecified) = (row.rulerMin ?? 0, row.rulerMin.HasValue);
            (RulerMax, RulerMaxSpecified) = (row.rulerMax ?? 0, row.rulerMax.HasValue);
            (OutlineMin, OutlineMinSpecified) = (row.outlineMin ?? 0, row.outlineMin.HasValue);
            (OutlineMax, OutlineMaxSpecified) = (row.outlineMax ?? 0, row.outlineMax.HasValue);
        }

        /// <summary>
        /// Creates and saves a new validation row for the attribute type.
        /// </summary>
        public ImageCaptureValidation Import(Guid attributeTypeId, bool logChanges)
        {
            // The row is filled before Save, so it is stored once with all six limits. An
            // unspecified limit is stored as null, never as 0.
            var validation = ImageCaptureValidation.CreateNew(attributeTypeId);
            var row = validation.Row;
            row.imageMin = ImageMinSpecified ? ImageMin : (int?)null;
            row.imageMax = ImageMaxSpecified ? ImageMax : (int?)null;
            row.rulerMin = RulerMinSpecified ? RulerMin : (int?)null;
            row.rulerMax = RulerMaxSpecified ? RulerMax : (int?)null;
            row.outlineMin = OutlineMinSpecified ? OutlineMin : (int?)null;
            row.outlineMax = OutlineMaxSpecified ? OutlineMax : (int?)null;
            validation.Save(logChanges);
            return validation;
        }

        /// <summary>
        /// The value counts only through its flag. ImageMin 5 unspecified gives null, the same as
        /// ImageMin 0 unspecified, so two such DTOs are equal.
        /// </summary>
        private (int?, int?, int?, int?, int?, int?) Limits()
            => (ImageMinSpecified ? ImageMin : (int?)null, ImageMaxSpecified ? ImageMax : (int?)null,
                RulerMinSpecified ? RulerMin : (int?)null, RulerMaxSpecified ? RulerMax : (int?)null,
                OutlineMinSpecified ? OutlineMin : (int?)null, OutlineMaxSpecified ? OutlineMax : (int?)null);

        /// <summary>
        /// Value equality over the six limits, so stored and imported validations can be compared
        /// regardless of instance.
        /// </summary>
        public sealed class ImageCaptureValidationImportDtoEqualityComparer : IEqualityComparer<ImageCaptureValidationImportDto>
        {
            public bool Equals(ImageCaptureValidationImportDto x, ImageCaptureValidationImportDto y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (x is null || y is null)
                {
                    return false;
                }

                // Value tuples compare item by item, and null equals null. A missing limit matches
                // only another missing limit, never a 0.
                return x.Limits().Equals(y.Limits());
            }

            /// <summary>
            /// This agrees with Equals because both use Limits(). obj must not be null, since
            /// Limits() is called on it.
            /// </summary>
            public int GetHashCode(ImageCaptureValidationImportDto obj) => obj.Limits().GetHashCode();
        }
    }
}
