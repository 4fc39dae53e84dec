using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web.Http;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.Owin.Hosting;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.M2.Api;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Api.Infrastructure;
using Silhouette.M2.Api.SignalR;
using Silhouette.M2.Models;

namespace Silhouette.Scanner.Tests
{
    /// <summary>
    /// The camera hub of part 010 as the program serves it (CameraApiConfiguration.ConfigureSignalR on the
    /// container from CameraApiInstaller), on 127.0.0.1 at a free port. The database and the signed-in
    /// browser user are test doubles.
    /// </summary>
    public sealed class CameraHub : IDisposable
    {
        private readonly IDisposable host;

        /// <summary>
        /// Nothing is started until the container, its doubles and the port are ready.
        /// </summary>
        public CameraHub()
        {
            Persistence = new InMemoryPersistence();
            var container = new WindsorContainer();
            container.Install(new CameraApiInstaller(ApplicationType.Connect));
            // Replaces the database and the signed-in user with the doubles below.
            container.Register(
                Component.For<IM2APIPersistence>().Instance(Persistence),
                Component.For<IGetUserFromContext>().Instance(new QueryStringUser()));

            // Port 0 lets the OS choose a free port. The listener is stopped again at once so that
            // WebApp can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BaseAddress = new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
            listener.Stop();
            host = WebApp.Start(BaseAddress.ToString(), app => app.ConfigureSignalR(container));
        }

        public Uri BaseAddress { get; }

        public InMemoryPersistence Persistence { get; }

        public void Dispose() => host.Dispose();

        /// <summary>
        /// Serves only the calls the hub tests make. SaveImageAsync throws, so a test that saves an
        /// image fails.
        /// </summary>
        public sealed class InMemoryPersistence : IM2APIPersistence
        {
            public Dictionary<Guid, PatientDto> Patients { get; } = new Dictionary<Guid, PatientDto>();

            public List<string> Cameras { get; } = new List<string>();

            /// <summary>
            /// Unknown patient ids give null.
            /// </summary>
            public PatientDto LoadPatientDto(Guid patientId) => Patients.TryGetValue(patientId, out var patient) ? patient : null;

            public StaffDto LoadStaffUser(Guid staffUserId, bool includeDeleted) => new StaffDto();

            public CameraSettingsDto GetCameraSettings() => new CameraSettingsDto();

            public void SaveCameraIfNotExists(string modelNo, string revisionNo, string serialNumber)
            {
                // Hub calls run on server threads while the test reads Cameras, so adds are
                // locked. Each call is recorded, duplicates included.
                lock (Cameras)
                {
                    Cameras.Add(serialNumber);
                }
            }

            /// <summary>
            /// null stands for "no newer version".
            /// </summary>
            public SoftwareVersionDto SelectLatest(DeviceType m2Camera, string baseVersion) => null;

            public List<SoftwareVersionDto> Select(DeviceType m2Camera) => new List<SoftwareVersionDto>();

            public string GetCabInstallPath(string cabName) => cabName;

            public Task<IOperationResult<RawImageViewModel>> SaveImageAsync(SdrDto sdr, byte[] sdrContent) => throw new NotSupportedException();

            public bool DoesImageExistInDatabase(Guid imageId) => false;
        }

        /// <summary>
        /// The staff user comes from the "staff" query parameter. A missing or unparsable value
        /// gives null, that is, no user.
        /// </summary>
        private sealed class QueryStringUser : IGetUserFromContext
        {
            public Guid? GetCurrentStaffUserId(HubCallerContext hubCallerContext)
            {
                return Guid.TryParse(hubCallerContext.QueryString["staff"], out var id) ? id : (Guid?)null;
            }
        }
    }
}
