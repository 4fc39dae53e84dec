/*
 * Builds the notes-definitions view model as a three-level structure read from the data layer: one
 * NoteSets per active assessment type version, one NoteSet per attribute set, and one NoteItem per
 * attribute type. Each item copies its settings from the attribute row, then gets its lookup texts
 * as list items. Image-capture attributes also get validation data built from their
 * capture-validation rows. Each level runs its own queries per parent, and entries keep the order
 * in which the data layer returns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Export.ViewModels.NotesDefinitions
{
    public sealed class NotesDefinitionsViewModelBuilder : IViewModelBuilder
    {
        public object Build(bool madcap)
        {
            NotesDefinitionsViewModel vm = new NotesDefinitionsViewModel(madcap);

            // Only active assessment type versions are exported; each one becomes one entry in
            // Types.
            IReadOnlyList<AssessmentTypeVersion> typeVersions = AssessmentTypeVersion.GetAllActive();

            foreach (AssessmentTypeVersion typeVersion in typeVersions)
            {
                vm.Types.Add(BuildSet(typeVersion.Id, typeVersion.Row.name));
            }


            return vm;
        }
        private static NoteSets BuildSet(Guid assessmentTypeVersionId, string name)
        {
            NoteSets vm = new NoteSets(name);

            // Attribute sets are fetched by the version id, and each set is added to its NoteSets
            // before it is filled.
            List<AttributeSet> attributeSets = AttributeSet.GetAttributeSets(assessmentTypeVersionId);

            foreach (AttributeSet attributeSet in attributeSets)
            {
                NoteSet set = new NoteSet(attributeSet.Row.name);
                vm.Sets.Add(set);

                List<AttributeType> types = AttributeType.SelectAttributeTypes(attributeSet.Id);

                foreach (AttributeType type in types)
                {
                    AttributeType_rowdata r = type.Row;

                    // Active is the inverse of the row's deleted flag. The row's integer data type
                    // is cast to the enum, and the numeric limits are copied as they are.
                    NoteItem item = new NoteItem
                    {
                        Active = !r.isDeleted,
                        DataType = (DataTypes.AttributeTypeDataType)r.dataType,
                        Name = r.name,
                        Required = r.isRequired,
                        VariableName = r.variableName,
                        Visible = r.isVisible,
                        MultiLine = r.isMultiLine,
                        MaxValue = r.maxValue,
                        MinValue = r.minValue,
                        Step = r.step,
                        UnitString = r.unitString,
                        ValidationErrorMessage = r.validationErrorMessage
                    };
                    set.Items.Add(item);

                    // Lookup texts are appended to the item after it has been added to the set;
                    // the set holds the same item object, so it sees them.
                    IReadOnlyList<AttributeLookup> lookups = AttributeLookup.GetAttributeLookups(type.Id);

                    foreach (AttributeLookup lookup in lookups)
                    {
                        item.ListItems.Add(lookup.Text);
                    }

                    // Only image-capture attributes get an ImageValidation; for all other types it
                    // stays null, so HasImageValidation is false.
                    if (type.Row.dataType == (int)DataTypes.AttributeTypeDataType.ImageCapture)
                    {
                        List<ImageCaptureValidation> imageValidations = ImageCaptureValidation.GetByAttributeType(type.Id);
                        // Tracing is allowed when there are no validation rows, or when at least
                        // one row allows it. Example: two rows that both forbid tracing give
                        // false. The attribute's max and min values are reused as image counts,
                        // cast to int, which drops any fraction (2.9 becomes 2).
                        item.ImageValidation = new ImageValidation
                        {
                            CanTrace = !imageValidations.Any() || imageValidations.Any(v => v.CanTraceImage),
                            MaxImages = (int?)type.Row.maxValue,
                            MinImages = (int?)type.Row.minValue
                        };
                        // Every capture-validation row becomes one rule, copied field for field
                        // and kept in query order.
                        foreach (ImageCaptureValidation validation in imageValidations)
                        {
                            item.ImageValidation.Rules.Add(new ImageValidationRule
                            {
                                AllowOutlines = validation.AllowOutlines,
                                AllowRulers = validation.AllowRulers,
                                ImageMax = validation.Row.imageMax,
                                ImageMin = validation.Row.imageMin,
                                OutlineMax = validation.Row.outlineMax,
                                OutlineMin = validation.Row.outlineMin,
                                RulerMax = validation.Row.rulerMax,
                                RulerMin = validation.Row.rulerMin
                            });
                        }
                    }
                }
            }

            return vm;
        }
    }
}
