using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    /// <summary>
    /// Writes the imported attribute sets into the draft version: each set is matched to the
    /// draft set with the same key or created, its fields and group validations follow the file,
    /// and the draft's set list becomes the file's list in the file's order.
    /// </summary>
    public sealed partial class AssessmentTypeImportExport
    {
        private void ImportAttributeSets(AssessmentTypeImportDto dto, AssessmentType assessmentType, AssessmentTypeVersion draftAssessmentTypeVersion)
        {
            // All links are deleted up front. A set left out of the file ends up unlinked, while
            // its own record is kept.
            foreach (var existingLink in AttributeSetAssessmentTypeVersion.SelectByAssessmentTypeVersion(draftAssessmentTypeVersion.Id))
            {
                existingLink.Delete(true);
            }

            var orderIndex = 0;
            foreach (var setDto in dto.AttributeSets ?? Array.Empty<AttributeSetImportDto>())
            {
                // Only a draft set with this key is reused. If the key exists only on non-draft
                // sets, a new draft set is created with the same key, and those other sets are
                // left unchanged.
                var attributeSet = DataAccess.Domain.AttributeSet.GetAttributeSetsByAttributeSetKey(setDto.AttributeSetKey).FirstOrDefault(set => set.IsDraft())
                                   ?? DataAccess.Domain.AttributeSet.CreateNew();
                attributeSet.AttributeSetKey = setDto.AttributeSetKey;
                attributeSet.Name = setDto.Name;
                attributeSet.Description = setDto.Description;
                attributeSet.AttributeSetType = setDto.AttributeSetType;
                attributeSet.ViewerInfo = setDto.ViewerInfo;
                attributeSet.EditorInfo = setDto.EditorInfo;
                attributeSet.VersionType = AttributeSetVersionType.Draft;
                attributeSet.Save(logChanges);

                // The existing fields are loaded before the import so each imported field can be
                // matched against them. The index passed gives each field its position in file
                // order.
                var existingAttributeTypes = DataAccess.Domain.AttributeType.GetAttributeTypes(attributeSet.Id, false);
                var importedAttributeTypes = new List<DataAccess.Domain.AttributeType>();
                var attributeTypeDtos = setDto.AttributeTypes ?? Array.Empty<AttributeTypeImportDto>();
                for (var index = 0; index < attributeTypeDtos.Length; index++)
                {
                    importedAttributeTypes.Add(attributeTypeDtos[index].Import(attributeSet, existingAttributeTypes, index, logChanges));
                }

                // Fields of the draft set that the file no longer holds are removed.
                foreach (var removed in existingAttributeTypes.Where(existing => importedAttributeTypes.All(imported => imported.Id != existing.Id)))
                {
                    removed.Delete(false, logChanges);
                }

                // Validations are deleted and recreated from the file. They run after the fields
                // because each validation is imported against importedAttributeTypes.
                foreach (var validation in AttributeSetValidation.SelectByAttributeSet(attributeSet.Id))
                {
                    validation.Delete(false, logChanges);
                }

                var validationDtos = setDto.Validations ?? Array.Empty<AttributeSetValidationImportDto>();
                for (var index = 0; index < validationDtos.Length; index++)
                {
                    validationDtos[index].Import(attributeSet.Id, importedAttributeTypes, index, logChanges);
                }

                // Sets are numbered in file order from 0, counting only sets that reach this line.
                AttributeSetAssessmentTypeVersion.CreateNew(draftAssessmentTypeVersion.Id, attributeSet.Id, orderIndex++).Save(logChanges);
            }
        }
    }
}
