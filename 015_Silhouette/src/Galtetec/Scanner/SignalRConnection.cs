/*
 * Wraps one SignalR hub connection from a scanner to the central server. The constructor builds
 * the connection with the scanner's identity in the query string and wires the hub callbacks,
 * which filter or deserialize incoming messages before raising this class's CameraUnpaired,
 * StateUpdated and CameraCommand events. Connect, Disconnect, SendCommand and NotifyShutdown all
 * act on that same connection, and outgoing calls are only made while it is Connected. Nothing is
 * received until Connect is called, because the constructor does not start the connection.
 * lastStateUpdateDate is the one mutable field, and it is shared across UpdateState messages to
 * drop stale ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using log4net;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Infrastructure;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json;
using Silhouette.M2.Models;
using Silhouette.Scanner.uEye;

namespace Galtetec.Scanner
{
    public sealed class SignalRConnection : ISignalRConnection
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SignalRConnection));
        private readonly HubConnection wirelessStarHubConnection;
        private readonly IHubProxy wirelessStarHubProxy;
        private DateTime lastStateUpdateDate = DateTime.MinValue;

        public SignalRConnection(Uri silhouetteCentralUri, string sessionId, ISilhouetteScanner scanner)
        {
            SilhouetteCentralUri = silhouetteCentralUri;
            // This is a process-wide setting: it raises the concurrent HTTP connection limit for
            // every service point created afterwards, not just this hub, and it is applied again
            // each time a connection is built.
            ServicePointManager.DefaultConnectionLimit = 10;

            // Relative resolution follows Uri rules. A base path ending in '/central/' gives
            // '/central/signalr', while '/central' without the trailing slash gives '/signalr'.
            var hubUri = new Uri(SilhouetteCentralUri, "signalr");
            Log.InfoFormat("Setting Up Connection With Central At: {0}", hubUri);
            var serialNumber = scanner.SerialNumber;
            // These values are sent as query parameters on the connection requests. ModelNo is the
            // model enum's integer value, and numbers are formatted with the invariant culture so
            // local digit formatting never applies.
            var queryString = new Dictionary<string, string>
            {
                { "SerialNo", serialNumber },
                { "ModelNo", ((int)scanner.Model).ToString(CultureInfo.InvariantCulture) },
                { "RevisionNo", scanner.Revision.ToString(CultureInfo.InvariantCulture) },
                { "SessionId", sessionId },
                { "AllocatedIp", "::1" }
            };

            wirelessStarHubConnection = new HubConnection(hubUri.ToString(), queryString);
            wirelessStarHubConnection.StateChanged += WirelessStarHubConnectionStateChanged;
            wirelessStarHubConnection.ConnectionSlow += () => Log.Info("WirelessStarHubConnection: Slow connection");
            wirelessStarHubConnection.Closed += () => Log.Info("WirelessStarHubConnection: Closed");
            wirelessStarHubConnection.Reconnecting += () => Log.Info("WirelessStarHubConnection: Reconnecting");
            wirelessStarHubConnection.Reconnected += () => Log.Info("WirelessStarHubConnection: Reconnected");
            wirelessStarHubConnection.Error +=
                e => Log.Error("WirelessStarHubConnection: Connection error", e);

            wirelessStarHubProxy = wirelessStarHubConnection.CreateHubProxy("WirelessStarHub");
            wirelessStarHubProxy.On<string>("CameraUnpaired", cameraSerial =>
            {
                // The unpair is accepted when this scanner has no serial number or when the serial
                // matches. A scanner with an empty serial therefore reacts to every unpair
                // broadcast.
                if (string.IsNullOrEmpty(serialNumber) || cameraSerial == serialNumber)
                {
                    Log.Info("CameraUnpaired received");
                    CameraUnpaired?.Invoke();
                }
                else
                {
                    Log.InfoFormat("Received CameraUnpaired for another camera. Ignoring. Serial {0}", serialNumber);
                }
            });

            wirelessStarHubProxy.On<StarState>("UpdateState", state =>
            {
                // Only strictly newer timestamps pass. lastStateUpdateDate starts at
                // DateTime.MinValue, so the first state is taken; a later state with the same
                // timestamp as the last accepted one is dropped, as are older ones.
                if (state.TimeStamp > lastStateUpdateDate)
                {
                    Log.Info("UpdateState received");
                    lastStateUpdateDate = state.TimeStamp;
                    StateUpdated?.Invoke(state);
                }
                else
                {
                    Log.WarnFormat("UpdateState received out of sequence. Ignoring.");
                }
            });

            wirelessStarHubProxy.On("PairedCameraCheck",
                () =>
                {
                    Log.InfoFormat("PairedCameraCheck received");
                    // Replies to the server's check by invoking CameraPaired without waiting on
                    // the returned task, so a failed reply is not observed here.
                    wirelessStarHubProxy.Invoke("CameraPaired");
                });

            wirelessStarHubProxy.On<int, string>("CameraCommand",
                (command, jsonData) =>
                {
                    Log.InfoFormat("Command received: {0}", (CameraCommand)command);
                    var cameraCommand = (CameraCommand)command;
                    // The raw integer is cast to CameraCommand without a range check, and the JSON
                    // payload is converted to a typed object before the event is raised. A command
                    // outside the deserializer's switch that carries data makes it throw, so the
                    // event is not raised for that command.
                    var commandData = DeserialiseCameraCommandData(cameraCommand, jsonData);
                    CameraCommand?.Invoke(cameraCommand, commandData);
                });
        }

        public void Dispose()
        {
            wirelessStarHubConnection.TraceLevel = TraceLevels.None;
            wirelessStarHubConnection.TraceWriter?.Dispose();

            // Tracing is switched off and its writer disposed first. The connection itself is
            // disposed only when it is not already Disconnected.
            if (wirelessStarHubConnection.State != ConnectionState.Disconnected)
            {
                wirelessStarHubConnection.Dispose();
                Log.Info("SignalR connection disposed...");
            }
        }

        public event Action CameraUnpaired;
        public event Action<CameraCommand, object> CameraCommand;
        public event Action<StarState> StateUpdated;

        public void NotifyShutdown()
        {
            if (wirelessStarHubConnection.State == ConnectionState.Connected)
            {
                // Blocks until the server has handled CameraShutdown. When the connection is not
                // Connected, nothing is sent and the method returns at once.
                wirelessStarHubProxy.Invoke("CameraShutdown").Wait();
            }
        }

        public void SendCommand(CameraCommand command, object data = null)
        {
            try
            {
                // When the connection is not Connected, the command is dropped without a log
                // entry. Otherwise the call blocks on the server invocation.
                if (wirelessStarHubConnection.State == ConnectionState.Connected)
                {
                    Log.InfoFormat("SignalRConnection::SendCommand Command: {0}", command);
                    wirelessStarHubProxy.Invoke("CameraCommand", command, data).Wait();
                }
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is caught and logged; any other exception leaves
                // SendCommand and reaches the caller.
                Log.Warn($"Failed to send {command}", ex);
            }
        }

        /// <summary>
        /// Subscribers are attached directly to the hub connection's Closed event, so they run
        /// alongside the Closed logging handler added in the constructor.
        /// </summary>
        public event Action Closed
        {
            add => wirelessStarHubConnection.Closed += value;
            remove => wirelessStarHubConnection.Closed -= value;
        }

        public Uri SilhouetteCentralUri { get; }

        public void Disconnect()
        {
            if (wirelessStarHubConnection.State != ConnectionState.Disconnected)
            {
                Log.Debug("Stopping active connection");
                // Waits at most two seconds for the stop to finish.
                wirelessStarHubConnection.Stop(TimeSpan.FromSeconds(2));
            }
        }

        public void Connect()
        {
            Log.Debug("Attempting to connect to the signalr hub");
            // A connection in any state other than Disconnected is stopped, and Connect returns
            // without starting it. A second Connect call is needed to start a fresh connection.
            if (wirelessStarHubConnection.State != ConnectionState.Disconnected)
            {
                wirelessStarHubConnection.Stop();
                return;
            }

            try
            {
                Log.Info("Starting WirelessStarHubConnection...");
                // Start uses the server-sent events transport and blocks the calling thread until
                // it completes or fails.
                wirelessStarHubConnection.Start(new ServerSentEventsTransport()).GetAwaiter().GetResult();
                Log.Debug("Finished wirelessStarHubConnection.Start() call");
            }
            catch (StartException ex)
            {
                // An HTTP failure arrives as a StartException wrapping an AggregateException that
                // wraps an HttpClientException. For 401 and 400 responses the failure is logged
                // and Connect returns normally.
                if (ex.InnerException is AggregateException aggregateException)
                {
                    if (aggregateException.InnerException is HttpClientException clientException)
                    {
                        var httpStatusCode = clientException.Response.StatusCode;
                        switch (httpStatusCode)
                        {
                            case HttpStatusCode.Unauthorized:
                                Log.Error("Star is not authorized to access this instance of Silhouette Central");
                                return;
                            case HttpStatusCode.BadRequest:
                                Log.Error("Bad request when trying to peer");
                                return;
                        }
                    }

                    // Other AggregateException cases are rethrown and leave Connect, because a
                    // sibling catch clause does not handle exceptions thrown inside another catch.
                    // A StartException whose inner exception is not an AggregateException ends
                    // Connect with neither a rethrow nor a log entry.
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Any other start failure is logged, and Connect returns normally.
                Log.Error("Unable to connect to signalr", ex);
            }
        }

        private static void WirelessStarHubConnectionStateChanged(StateChange stateChange)
        {
            Log.InfoFormat("WirelessStarHubConnection state changed from '{0}' to '{1}'", stateChange.OldState,
                stateChange.NewState);
        }

        private static object DeserialiseCameraCommandData(CameraCommand cameraCommand, string jsonData)
        {
            // Empty or missing JSON yields null for every command, including commands the switch
            // below does not list.
            if (string.IsNullOrEmpty(jsonData))
            {
                return null;
            }

            switch (cameraCommand)
            {
                case Silhouette.M2.Models.CameraCommand.Calibration_General:
                case Silhouette.M2.Models.CameraCommand.Calibration_StartCalibration:
                    return JsonConvert.DeserializeObject<ExposureSettingsDto>(jsonData);
                case Silhouette.M2.Models.CameraCommand.Calibration_SaveCalibration:
                    return JsonConvert.DeserializeObject<SaveCalibrationRecordCommand>(jsonData);
                case Silhouette.M2.Models.CameraCommand.Calibration_LaserLed:
                    return JsonConvert.DeserializeObject<LaserLedCommand>(jsonData);
                case Silhouette.M2.Models.CameraCommand.Calibration_Flash:
                    // Calibration_Flash carries a bare JSON boolean, which is returned boxed.
                    return JsonConvert.DeserializeObject<bool>(jsonData);
                case Silhouette.M2.Models.CameraCommand.Calibration_ColorCorrection:
                    return JsonConvert.DeserializeObject<ColorCorrectionCommand>(jsonData);
                case Silhouette.M2.Models.CameraCommand.Calibration_SaveFocus:
                    return JsonConvert.DeserializeObject<SaveFocusRecordCommand>(jsonData);
                case Silhouette.M2.Models.CameraCommand.Calibration_ShareCalibrationFolder:
                    return JsonConvert.DeserializeObject<ShareCalibrationFolderCommand>(jsonData);
                // Unlisted commands that do carry data are logged and rejected with
                // ArgumentOutOfRangeException.
                default:
                    Log.WarnFormat("Unexpected data provided for command {0}", cameraCommand);
                    throw new ArgumentOutOfRangeException(nameof(cameraCommand), cameraCommand, null);
            }
        }
    }
}
