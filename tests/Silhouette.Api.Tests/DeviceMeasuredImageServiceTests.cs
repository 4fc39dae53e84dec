/*
 * Calls DeviceMeasuredImageService.Create for 2D and 3D captures whose fiducial type is unknown
 * and checks that validation refuses them before any repository stores anything. Every repository
 * is a proxy fake that records calls named Create in a per-test list. An empty list therefore
 * shows that nothing was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Castle.DynamicProxy;
using Silhouette.Api.Image;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// A capture sent by a device is checked against what it refers to before any of it is stored.
    /// </summary>
    public class DeviceMeasuredImageServiceTests
    {
        /// <summary>
        /// Holds the names of the repository types whose Create was called. xUnit's new instance
        /// per test starts it empty.
        /// </summary>
        private readonly List<string> stored = new List<string>();

        [Fact]
        public void A_2D_capture_with_an_unknown_fiducial_type_is_refused_and_nothing_is_stored()
        {
            var capture = new ImageCaptureDto { Id = Guid.NewGuid() };

            // The image data points at the capture's own id and has a completed status and a
            // scale, so the fiducial type is the only thing left to fail.
            var result = Service().Create(new Device2DImageCreationDto
            {
                ImageCapture = capture,
                Mobile2DImageData = new Mobile2DImageDataDto { ImageCaptureId = capture.Id, Status = Mobile2DImageStatus.Completed, ImageScale = 0.1, FiducialTypeId = Guid.NewGuid() }
            });

            Assert.Equal(OperationStatus.ValidationError, result.Status);
            // Single fails if any other error is reported as well, so the fiducial type must be
            // the only error.
            Assert.Equal(nameof(Mobile2DImageDataDto.FiducialTypeId), result.Errors.Single().Field);
            Assert.Empty(stored);
        }

        [Fact]
        public void A_3D_capture_with_an_unknown_fiducial_type_is_refused_and_nothing_is_stored()
        {
            var capture = new ImageCaptureDto { Id = Guid.NewGuid() };

            // As in the 2D case, the surface model set shares the capture's id, and only its
            // fiducial type id is unknown.
            var result = Service().Create(new Device3DImageCreationDto
            {
                MainImage = capture,
                SurfaceModelImageSet = new SurfaceModelImageSetCreationDto { Id = capture.Id, FiducialTypeId = Guid.NewGuid(), SurfaceModelVersion = 1 }
            });

            Assert.Equal(OperationStatus.ValidationError, result.Status);
            Assert.Equal(nameof(SurfaceModelImageSetCreationDto.FiducialTypeId), result.Errors.Single().Field);
            Assert.Empty(stored);
        }

        /// <summary>The patient and the user exist; no fiducial type does.</summary>
        private DeviceMeasuredImageService Service()
        {
            return new DeviceMeasuredImageService(
                Fake<IImageCaptureRepository>(), Fake<IPatientRepository>(), Fake<IStaffUserRepository>(), Fake<IFiducialTypeRepository>(),
                Fake<IMobile2DImageDataRepository>(), Fake<IDetectedFiducialRepository>(), Fake<ISurfaceModelImageSetRepository>(),
                Fake<ISurfaceModelVersionRepository>(), Fake<ISurfaceModelImageRepository>(), Fake<ISurfaceModelMatchingResultsRepository>());
        }

        private T Fake<T>() where T : class => new ProxyGenerator().CreateInterfaceProxyWithoutTarget<T>(new Answer(invocation =>
        {
            // Any call named Create counts as a write and is recorded under the repository's type
            // name.
            if (invocation.Method.Name == "Create")
            {
                stored.Add(typeof(T).Name);
                return null;
            }
            // The fiducial type repository answers null to every lookup, so no fiducial type is
            // found. Other repositories answer an instance of the method's return type built
            // without a constructor, so patients and users are found.
            return typeof(T) == typeof(IFiducialTypeRepository) ? null : FormatterServices.GetUninitializedObject(invocation.Method.ReturnType);
        }));
    }
}
