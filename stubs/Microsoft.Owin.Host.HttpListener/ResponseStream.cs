// Stand-in for Microsoft.Owin.Host.HttpListener (package not served): owin.ResponseBody; the first
// write or flush sends the status and headers, then bytes go straight to the connection.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Owin.Host.HttpListener
{
    internal sealed class ResponseStream : Stream
    {
        private readonly Stream output;
        private readonly Action sendHeaders;

        public ResponseStream(Stream output, Action sendHeaders)
        {
            this.output = output;
            this.sendHeaders = sendHeaders;
        }

        public bool HasWritten { get; private set; }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
            sendHeaders();
            output.Flush();
        }

        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            Flush();
            return Task.FromResult(0);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (count == 0) return;
            HasWritten = true;
            sendHeaders();
            output.Write(buffer, offset, count);
        }

        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            if (count == 0) return;
            HasWritten = true;
            sendHeaders();
            await output.WriteAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
