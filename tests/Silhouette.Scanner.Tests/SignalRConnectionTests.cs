using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Galtetec.Scanner;
using Microsoft.AspNet.SignalR.Client;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Models;
using Silhouette.Processing.ScanDataRecord;
using Xunit;

namespace Silhouette.Scanner.Tests
{
    public class SignalRConnectionTests
    {
        [Fact]
        public void Connection_pairs_with_the_camera_hub_and_takes_the_browser_state_and_commands()
        {
            using (var hub = new CameraHub())
            {
                var staff = Guid.NewGuid();
                var patient = Guid.NewGuid();
                hub.Persistence.Patients[patient] = new PatientDto { Id = patient };
                // Hub messages arrive on SignalR client threads. The blocking collections let the
                // test wait for each one, with a timeout.
                var states = new BlockingCollection<StarState>();
                var commands = new BlockingCollection<KeyValuePair<CameraCommand, object>>();

                var scanner = new TestScanner("4102000001", CameraModel.SilhouetteStar3MP, "02");
                // The session id must equal the browser's "s" query value, or the hub does not
                // pair them.
                using (var connection = new SignalRConnectionFactory().Create(hub.BaseAddress, "session-1", scanner))
                {
                    connection.StateUpdated += states.Add;
                    connection.CameraCommand += (c, d) => commands.Add(new KeyValuePair<CameraCommand, object>(c, d));
                    connection.Connect();

                    // "staff" is read by QueryStringUser as the signed-in staff user.
                    var browser = new HubConnection(hub.BaseAddress.ToString(), new Dictionary<string, string> { { "s", "session-1" }, { "staff", staff.ToString() } });
                    var central = browser.CreateHubProxy("central");
                    var paired = new BlockingCollection<Newtonsoft.Json.Linq.JToken>();
                    // The handler is registered before Start so that the pairing message cannot be
                    // missed.
                    central.On<Newtonsoft.Json.Linq.JToken>("cameraPaired", paired.Add);
                    try
                    {
                        Assert.True(browser.Start().Wait(TimeSpan.FromSeconds(20)));

                        // The hub asks the session's camera to check in; the connection answers and they pair.
                        Assert.True(paired.TryTake(out var camera, TimeSpan.FromSeconds(20)));
                        Assert.Equal("4102000001", (string)camera["CameraSerial"]);
                        Assert.Equal("2000", (string)camera["CameraModel"]);
                        Assert.Contains("4102000001", hub.Persistence.Cameras);

                        central.Invoke("UpdateState", new ClientStateDto { PatientId = patient, Muted = true, TimeStamp = DateTime.UtcNow }).Wait();
                        Assert.True(states.TryTake(out var state, TimeSpan.FromSeconds(20)));
                        // The staff id is not in the DTO. It comes from the browser's user lookup
                        // on the hub.
                        Assert.Equal(staff, state.StaffUserId);
                        Assert.Equal(patient, state.Patient.Id);
                        Assert.True(state.Muted);

                        central.Invoke("CameraCommand", CameraCommand.Calibration_LaserLed, new LaserLedCommand()).Wait();
                        Assert.True(commands.TryTake(out var command, TimeSpan.FromSeconds(20)));
                        Assert.Equal(CameraCommand.Calibration_LaserLed, command.Key);
                        Assert.IsType<LaserLedCommand>(command.Value);
                    }
                    finally
                    {
                        // The browser connection is closed before the hub host is disposed, even
                        // if an assertion failed.
                        browser.Stop(TimeSpan.FromSeconds(5));
                        browser.Dispose();
                    }
                }
            }
        }
    }
}
