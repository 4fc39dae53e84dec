/*
 * Declares the attribute contract: id, deletion flag, attribute type link and server change
 * instant exposed read-only, a settable string value, and formatting against an attribute type;
 * the domain-object form adds new/dirty tracking, saving and deleting.
 */
using System;
using NodaTime;
using Silhouette.Common;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public interface IAttribute
    {
        Guid id { get; }

        bool isDeleted { get; }

        Guid attributeTypeFk { get; }

        string value { get; set; }

        Instant serverChangeDate { get; }

        string FormatValue(AttributeType_rowdata attributeType, string dateFormat, bool keepImageCapturesAsListOfIds);
    }

    public interface IAttributeDomainObject : IAttribute
    {
        bool IsNew { get; }
        bool IsDirty { get; }

        void Save(bool logChanges);

        void Delete(bool hardDelete, bool logChanges);
    }
}
