/*
 * Pairs a cable command with its payload bytes; a null payload becomes an empty array, so Data is
 * never null.
 */
using System;

namespace Silhouette.Scanner.Star1Cable
{
    public sealed class Star1CableMessage
    {
        private readonly Star1CableCommand command;
        private readonly byte[] data;

        public Star1CableMessage(Star1CableCommand command, byte[] data = null)
        {
            this.command = command;
            this.data = data ?? Array.Empty<byte>();
        }

        public Star1CableCommand Command => this.command;

        public byte[] Data => this.data;
    }
}
