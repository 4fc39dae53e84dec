/*
 * Creates image records from device capture data, with separate overloads for 2D and 3D payloads.
 */
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Image
{
    public interface IDeviceMeasuredImageService
    {
        IOperationResult Create(Device2DImageCreationDto data);
        IOperationResult Create(Device3DImageCreationDto data);
    }
}
