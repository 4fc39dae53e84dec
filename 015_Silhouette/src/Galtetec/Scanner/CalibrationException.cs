/*
 * Exception type that carries only a message and no other data.
 */
using System;

namespace Galtetec.Scanner
{
    public class CalibrationException : Exception
    {
        public CalibrationException(string message) : base(message)
        {
        }
    }
}
