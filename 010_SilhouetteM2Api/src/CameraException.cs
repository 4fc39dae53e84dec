/*
 * Exception subclass that adds nothing beyond passing a required message string to Exception.
 */
using System;

namespace Silhouette.M2.Api
{
    public class CameraException : Exception
    {
        public CameraException(string message) : base(message) { }
    }
}
