/*
 * Lists, fetches, saves, streams and deletes report templates by Guid, and each call returns an
 * operation result.
 */
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using System;
using System.Collections.Generic;
using System.IO;

namespace Silhouette.Api.Admin;

public interface IReportTemplateService
{
    IOperationResult<IReadOnlyList<ReportTemplateDto>> Get();

    IOperationResult<ReportTemplateDto> Get(Guid id);

    /// <summary>
    /// The template goes in as a byte array with a nullable id, while GetReportTemplate hands the
    /// content back as a stream.
    /// </summary>
    IOperationResult<ReportTemplateDto> SaveReportTemplate(Guid? id, string name, byte[] template);

    IOperationResult<Stream> GetReportTemplate(Guid reportTemplateId);

    IOperationResult DeleteReportTemplate(Guid id);
}
