/*
 * Reads system configuration and saves changes to it. GetAll and Update work on the whole
 * ConfigurationDto, and the remaining getters each return one section. The mobile 3D section is
 * the only one with its own update call. Every result is wrapped in an operation result that
 * carries errors, except the image SDR settings.
 */
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Admin.Configuration;

public interface IConfigurationService
{
    IOperationResult<ConfigurationDto> GetAll();
    IOperationResult<AutomaticBoundaryDetectionConfiguration> GetAutomaticBoundaryDetectionConfiguration();
    IOperationResult<HelpUrlConfiguration> GetHelpUrlConfiguration();
    IOperationResult<IntegrationConfiguration> GetIntegrationConfiguration();
    IOperationResult<ConfigurationDto> Update(ConfigurationDto configuration);
    IOperationResult<OrdersConfiguration> GetOrdersConfiguration();
    IOperationResult<SearchAutomaticallyConfiguration> GetSearchConfiguration();
    IOperationResult<ProgressNotesConfiguration> GetProgressNotesConfiguration();
    IOperationResult<MessagesConfiguration> GetMessagesConfiguration();
    IOperationResult<AboutScreenConfiguration> GetAboutScreenConfiguration();
    IOperationResult<MobileCaptureConfiguration> GetMobileCaptureConfiguration();
    IOperationResult<Mobile2DConfiguration> GetMobile2DConfiguration();
    IOperationResult<Mobile3DConfiguration> GetMobile3DConfiguration();
    IOperationResult<Mobile3DConfiguration> UpdateMobile3DConfiguration(Mobile3DConfiguration configuration);
    IOperationResult<SilhouetteMobileConfiguration> GetSilhouetteMobileConfiguration();
    IOperationResult<LoginConfiguration> GetLoginConfiguration();
    /// <summary>
    /// Unlike every other member, this returns the section directly with no operation result, so
    /// the caller gets no error list.
    /// </summary>
    ImageSdrConfiguration GetImageSdrConfiguration();
}
