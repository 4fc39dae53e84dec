/*
 * Rebuilds Star1 cable messages from a serial byte stream that arrives in arbitrary chunks and
 * posts each complete message to the dispatcher. Two pieces of state carry over between calls:
 * currentData holds bytes that may begin a header, and currentFragment holds a message whose
 * header is parsed but whose body is still arriving. A lock serializes calls. Bytes left over
 * after a complete message are fed back through BytesReceived on the same thread, which the
 * reentrant lock allows.
 */
namespace Silhouette.Scanner.Star1Cable
{
    using System;
    using log4net;

    public class DataProcessor : IDataProcessor
    {
        private readonly IMessageDispatcher messageDispatcher;
        private readonly object lockObject = new object();

        /// <summary>
        /// A message whose header has been parsed but whose body is incomplete; the first bytes of
        /// the next chunk go into it.
        /// </summary>
        private Star1CableMessageFragment currentFragment;
        /// <summary>
        /// Bytes kept from an earlier chunk, prepended to the next one before the sync search.
        /// </summary>
        private byte[] currentData;

        public DataProcessor(IMessageDispatcher messageDispatcher)
        {
            this.messageDispatcher = messageDispatcher ?? throw new ArgumentNullException(nameof(messageDispatcher));
        }

        public void BytesReceived(byte[] data, uint length)
        {
            lock (lockObject)
            {
                BytesReceivedImpl(data, length);
            }
        }

        private void BytesReceivedImpl(byte[] data, uint length)
        {
            if (currentData != null)
            {
                data = ArrayUtil.Concat(currentData, data, length);
                length = (uint)data.Length;
                currentData = null;
            }

            uint startIndex = 0;

            // Continue through the current fragment
            if (currentFragment != null)
            {
                // Takes only as many bytes as the fragment still needs, and any extra bytes are
                // searched for a new message from that offset. For example, with 10 bytes
                // remaining and 25 received, 10 are appended and the search starts at index 10.
                var minLength = Math.Min(length, currentFragment.RemainingData);

                startIndex = minLength;
                currentFragment.AppendData(data, minLength);

                if (currentFragment.IsComplete)
                {
                    var finalCommand = currentFragment.ToMessage();
                    messageDispatcher.Post(finalCommand);
                    currentFragment = null;
                }

                if (minLength == length)
                {
                    return;
                }
            }

            var start = ArrayUtil.IndexOf(Star1CableMessageUtil.SyncBytes, data, (int)startIndex, (int)length);

            // Keeps at most the last three bytes for the next call. For example, 20 bytes with no
            // sync keep bytes 17 to 19.
            if (start == -1)
            {
                // Header not fully received
                var remainingLength = Math.Min(length - startIndex, 3u);
                if (remainingLength > 0)
                {
                    currentData = new byte[remainingLength];
                    Array.Copy(data, length - remainingLength, currentData, 0, remainingLength);
                }
            }
            else
            {
                // Header probably received
                if (start + Star1CableMessageFragment.HeaderSize <= length)
                {
                    var remainingLength = length - start;
                    var fragment = Star1CableMessageFragment.Parse(data, (int)start, (int)remainingLength);

                    if (fragment.IsComplete)
                    {
                        var finalCommand = fragment.ToMessage();
                        messageDispatcher.Post(finalCommand);

                        // For example, with sync at 2 and a 30-byte message, the message ends at
                        // 32; if 50 bytes arrived, the 18 after it are processed by the recursive
                        // call.
                        var remainingStart = start + fragment.LengthIncludingHeader;
                        if (remainingStart < (int)length)
                        {
                            var remainingData = new byte[(int)length - remainingStart];
                            Array.Copy(data, remainingStart, remainingData, 0, remainingData.Length);
                            BytesReceived(remainingData, (uint)remainingData.Length);
                        }
                    }
                    else
                    {
                        // The fragment keeps whatever part of the body has arrived, and later
                        // chunks complete it.
                        currentFragment = fragment;
                    }
                }
                else
                {
                    // Header not fully received
                    var remainingLength = length - start;
                    currentData = new byte[remainingLength];
                    Array.Copy(data, start, currentData, 0, currentData.Length);
                }
            }
        }
    }
}
