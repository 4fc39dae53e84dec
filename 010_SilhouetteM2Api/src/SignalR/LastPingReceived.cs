/*
 * Static property shared across the whole process that holds one CameraInfoModel; each assignment
 * replaces the previous value.
 */
using System.Collections.Concurrent;
using Silhouette.M2.Models;

namespace Silhouette.M2.Api.SignalR
{
    public static class LastPingReceived
    {
        public static CameraInfoModel Info { get; set; }
    }
}
