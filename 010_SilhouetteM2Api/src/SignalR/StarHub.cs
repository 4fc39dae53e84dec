/*
 * A SignalR hub for camera clients. For each connection event or client call, it reads the
 * camera's details from the connection query string and reports them to the connection manager. It
 * also tells the website context that the camera is paired with a browser session. If the website
 * reports that session does not exist, the calling camera is sent an unpaired message. A first
 * connect also saves the camera through persistence and joins the connection to a group named
 * after the session id. A reconnect re-sends any cached state for that session.
 */
using System;
using System.Threading.Tasks;
 
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Hubs;

using Silhouette.M2.Api.Services;
using Silhouette.M2.Models;

using log4net; 

namespace Silhouette.M2.Api.SignalR
{
  /// <summary>
  /// The HubName attribute sets the name clients use to reach this hub, in place of the class name.
  /// </summary>
  [HubName( "WirelessStarHub" )]
  public class StarHub : Hub
  {
    private readonly IM2APIPersistence persistence;
    private readonly IWebsiteContext websiteContext;
    private readonly IBrowserStateCache browserStateCache;
    private readonly IStarConnectionManager starConnectionManager;
    private static readonly ILog Log = LogManager.GetLogger( typeof( StarHub ) );

    /// <summary>
    /// Every dependency is required; a null argument throws ArgumentNullException naming that
    /// parameter.
    /// </summary>
    public StarHub( IM2APIPersistence persistence, IWebsiteContext websiteContext, IBrowserStateCache browserStateCache, IStarConnectionManager starConnectionManager )
    {
      this.persistence = persistence ?? throw new ArgumentNullException( "persistence" );
      this.websiteContext = websiteContext ?? throw new ArgumentNullException( "websiteContext" );
      this.browserStateCache = browserStateCache ?? throw new ArgumentNullException( "browserStateCache" );
      this.starConnectionManager = starConnectionManager ?? throw new ArgumentNullException( "starConnectionManager" );
    }

    /// <summary>
    /// The connection is registered and the camera saved before the group join and pairing notice.
    /// Joining the session-id group lets messages addressed to that session reach this camera.
    /// </summary>
    public override async Task OnConnected()
    {
      StarRequestDetails starDetails = GetStarDetails();
      string starConnection = Context.ConnectionId;

      Log.InfoFormat( "Connected - SessionId: '{0}' StarConnection: '{1}' Serial: '{2}'",
        starDetails.SessionId,
        starConnection, 
        starDetails.StarSerialNumber );

      starConnectionManager.StarConnected( Context.ConnectionId, starDetails );

      persistence.SaveCameraIfNotExists( starDetails.StarModelNumber, starDetails.StarRevisionNumber, starDetails.StarSerialNumber );

      await Groups.Add( starConnection, starDetails.SessionId );
      await SendCameraPaired( starDetails );

      await base.OnConnected();
    }

    /// <summary>
    /// Unlike OnConnected, this does not save the camera or re-add the group. It re-registers the
    /// connection id, replays any cached state for the session to the caller, then repeats the
    /// pairing notice.
    /// </summary>
    public override async Task OnReconnected()
    {
      string starConnection = Context.ConnectionId;

      Log.InfoFormat( "OnReconnected - StarConnection: '{0}'", starConnection );

      StarRequestDetails starDetails = GetStarDetails();

      starConnectionManager.StarConnected( Context.ConnectionId, starDetails );

      if( browserStateCache.TryGetState( starDetails.SessionId, out StarState stateInfo ) )
      {
        StarContext.SendUpdateState( Clients.Caller, stateInfo );
      }

      await SendCameraPaired( starDetails );
      await base.OnReconnected();
    }

    /// <summary>
    /// Camera details are read again from the query string, because the hub instance keeps no
    /// per-connection state between calls.
    /// </summary>
    public override async Task OnDisconnected( bool stopCalled )
    {
      string starConnection = Context.ConnectionId;
      StarRequestDetails starDetails = GetStarDetails();

      Log.InfoFormat( "OnDisconnected - StarConnection: '{0}', Stop Called: '{1}'", starConnection, stopCalled );

      await starConnectionManager.StarDisconnected( Context.ConnectionId, starDetails );
      await base.OnDisconnected( stopCalled );
    }

    /// <summary>
    /// Called by the camera. It releases the connection through the same manager call as
    /// OnDisconnected, but does not close the SignalR connection itself.
    /// </summary>
    public async Task CameraShutdown()
    {
      string starConnection = Context.ConnectionId;
      StarRequestDetails starDetails = GetStarDetails();

      Log.InfoFormat( "CameraShutdown - SessionId: '{0}' StarConnection: '{1}' Serial: '{2}'",
        starDetails.SessionId,
        starConnection,
        starDetails.StarSerialNumber );

      await starConnectionManager.StarDisconnected( Context.ConnectionId, starDetails );
    }

    /// <summary>
    /// Called by the camera to repeat the pairing notice without reconnecting.
    /// </summary>
    public Task CameraPaired()
    {
      StarRequestDetails starDetails = GetStarDetails();

      Log.InfoFormat( "CameraPaired - SessionId: '{0}' StarConnection: '{1}' Serial: '{2}'",
        starDetails.SessionId,
        Context.ConnectionId,
        starDetails.StarSerialNumber );

      return SendCameraPaired( starDetails );
    }

    /// <summary>
    /// The website's boolean result picks the branch. False sends an unpaired message carrying the
    /// serial to this caller only; true just logs.
    /// </summary>
    private async Task SendCameraPaired( StarRequestDetails details )
    {
      bool browserSessionExists = await websiteContext.CameraPaired( details.SessionId, 
        new CameraPairedDto { 
          CameraModel = details.StarModelNumber,
          CameraRevision = details.StarRevisionNumber,
          CameraSerial = details.StarSerialNumber,
          AllocatedIp = details.AllocatedIpAddress
        } 
      );

      if( !browserSessionExists )
      {
        Log.WarnFormat( "Browser session '{0}' does not exist. Returning unpaired message to camera", details.SessionId );
        await StarContext.SendCameraUnpaired( Clients.Caller, details.StarSerialNumber );
        return;
      }

      Log.InfoFormat( "CameraPaired notification sent for session '{0}'", details.SessionId );
    }

    /// <summary>
    /// Virtual so a subclass can supply details another way. It reads the five query keys as
    /// written and does not validate them.
    /// </summary>
    protected virtual StarRequestDetails GetStarDetails()
    {
      INameValueCollection qs = Context.Request.QueryString;

      return new StarRequestDetails(
        qs [ "SessionId" ],
        qs [ "SerialNo" ],
        qs [ "ModelNo" ],
        qs [ "RevisionNo" ],
        qs [ "AllocatedIp" ]
      );
    }
  }


  /// <summary>
  /// Immutable holder for the values taken from the query string; none are checked or parsed.
  /// </summary>
  public class StarRequestDetails
  {
    public string SessionId { get; }
    public string StarSerialNumber { get; }
    public string StarModelNumber { get; }
    public string StarRevisionNumber { get; }
    public string AllocatedIpAddress { get; }

    public StarRequestDetails( string sessionId, string starSerialNumber, string starModelNumber, string starRevisionNumber, string allocatedIpAddress )
    {
      SessionId = sessionId;
      StarSerialNumber = starSerialNumber;
      StarModelNumber = starModelNumber;
      StarRevisionNumber = starRevisionNumber;
      AllocatedIpAddress = allocatedIpAddress;
    }
  }
}
