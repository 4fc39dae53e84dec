/*
 * Event carrying the camera info, sensor info and Star1 details reported through the cable. Only
 * the Star1 details are null-checked, so StarInfo is never null.
 */
using System;
using Silhouette.Common.EventAggregation;
using uEye;

namespace Silhouette.Scanner.Star1Cable
{
    public sealed class SensorInfoCableEvent : Event
    {
        public SensorInfoCableEvent(CAMINFO camInfo, Silhouette.Scanner.uEye.IDS.SENSORINFO sensorInfo, Star1Details starInfo)
        {
            StarInfo = starInfo ?? throw new ArgumentNullException(nameof(starInfo));
            CamInfo = camInfo;
            SensorInfo = sensorInfo;
        }

        public CAMINFO CamInfo { get; }

        public Silhouette.Scanner.uEye.IDS.SENSORINFO SensorInfo { get; }

        public Star1Details StarInfo { get; }
    }
}
