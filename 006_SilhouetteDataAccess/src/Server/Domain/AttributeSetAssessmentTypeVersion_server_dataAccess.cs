/*
 * Lists the links between attribute sets and assessment type versions for one attribute set, with
 * the general ordering appended after the standard select's filter.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;
    using Silhouette.DataAccess.Framework;

    internal class AttributeSetAssessmentTypeVersion_server_dataAccess : AttributeSetAssessmentTypeVersion_dataAccess, IAttributeSetAssessmentTypeVersion_dataAccess
    {
        public AttributeSetAssessmentTypeVersion_server_dataAccess(IDataAccess connection)
            : base(connection)
        { }

        public List<AttributeSetAssessmentTypeVersion_rowdata> SelectByAttributeSet(Guid attributeSetId, bool includeDeleted)
        {
            // The attribute set id is bound as a Guid parameter, and includeDeleted goes to the
            // standard select to decide whether deleted links are returned.
            string commandText = GetStandardSelect(includeDeleted, " attributeSetFk = @attributeSetId ") + GetGeneralOrderByString();

            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("@attributeSetId", DbType.Guid, attributeSetId);
                return doSelectQuery(command);
            }
        }
    }
}
