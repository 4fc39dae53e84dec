/*
 * Owns a SerialPort to a Star1 cable, sending commands, configuration and packet responses and
 * reading incoming bytes on a background task that the constructor starts at once. Reads go
 * through one 16 KB buffer and are handed to the IDataProcessor. When the port is found closed or
 * a read fails, a SerialPortClosed event goes out through the event aggregator and the listener
 * stops. Writes from any thread are serialized by a single lock. Each send method reports failure
 * as false instead of throwing.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using log4net;
using log4net.Appender;
using Silhouette.Common.EventAggregation;

using Timer = System.Timers.Timer;


namespace Silhouette.Scanner.Star1Cable
{
	public sealed class CableSerialPort : ICableSerialPort, IDisposable
	{
		public CableSerialPort(
			IEventAggregator eventAggregator,
			IDataProcessor dataProcessor,
			SerialPort port)
		{
			this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
			this.dataProcessor = dataProcessor ?? throw new ArgumentNullException(nameof(dataProcessor));
			this.port = port ?? throw new ArgumentNullException(nameof(port));

			listenerCancellationSource = new CancellationTokenSource();

			// The listener runs from construction onward. If the port is not open yet, the first
			// loop pass publishes SerialPortClosed and the task ends.
			listenerTask = Task.Run(async () =>
			{
				await Listen(listenerCancellationSource.Token);
			}, listenerCancellationSource.Token);
		}

		public bool SendCommand(Star1CableCommand command)
		{
			if (!port.IsOpen)
			{
				Log.InfoFormat("{0}: Sending Command failed as port is not open.", port.PortName);
				return false;
			}

			if (command == Star1CableCommand.Hello)
			{
				Log.VerboseFormat("{1}: Sending Command {0}", command, port.PortName);
			}
			else
			{
				Log.DebugFormat("{1}: Sending Command {0}", command, port.PortName);
			}
			
			var cmd = Star1CableMessageUtil.GetCommandBytesToSendToCable(command);
			return WriteCommand(cmd);
		}

		public bool SendConfigurationSettings(uint powerFrequency)
		{
			if (!port.IsOpen)
			{
				Log.InfoFormat("{0}: Sending Configuration Settings failed as port is not open.", port.PortName);
				return false;
			}

			Log.InfoFormat("Sending Configuration Settings. PowerFrequency {0} Hz.", powerFrequency);
			var cmd = Star1CableMessageUtil.GetConfigurationSettingsBytesToSendToCable(powerFrequency);
			return WriteCommand(cmd);
		}

		public bool SendPacketReceived(uint packetNumber, bool valid)
		{
			if (!port.IsOpen)
			{
				Log.InfoFormat("{0}: Sending Command failed as port is not open.", port.PortName);
				return false;
			}

			if (valid)
			{
				Log.VerboseFormat("Sending Packet Response. Packet {0}, Valid {1}", packetNumber, valid);
			}
			else
			{
				Log.InfoFormat("Sending Packet Response. Packet {0}, Valid {1}", packetNumber, valid);
			}

			var cmd = Star1CableMessageUtil.GetPacketResponseBytesToSendToCable(packetNumber, valid);
			return WriteCommand(cmd);
		}

		/// <summary>
		/// The lock keeps the bytes of concurrent commands from interleaving on the port. Any write
		/// exception is logged and turned into false.
		/// </summary>
		private bool WriteCommand(byte[] cmd)
		{
			lock (writerLock)
			{
				try
				{
					port.Write(cmd, 0, cmd.Length);
					return true;
				}
				catch (Exception ex)
				{
					Log.WarnFormat("WriteCommand error: {0} - {1}", ex.GetType(), ex.Message);
					return false;
				}
			}
		}

		private async Task Listen(CancellationToken cancellationToken)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				// Reset on each pass so the catch below can tell a failed read (still -1) from a
				// failure after the read returned.
				var len = -1;
				try
				{
					if (!port.IsOpen)
					{
						Log.InfoFormat("Serialport not open closing listener.");
						eventAggregator.Publish(new SerialPortClosed(port.PortName));
						break;
					}

					len = await port.BaseStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
					// The same buffer is passed on every call and refilled by the next read once
					// BytesReceived returns, so only its first len bytes are meaningful.
					dataProcessor.BytesReceived(buffer, (uint)len);
				}
				catch (OperationCanceledException ex)
				{
					// After cancellation the while condition ends the loop.
					Log.DebugFormat("SerialPort listen cancelled: '{0}", ex.Message);
				}
				catch (Exception ex)
				{
					Log.Warn("SerialPort Exception: ", ex);
					// A failed read ends the listener and reports the port closed, unless the port is
					// being disposed. Data that fails to process is dropped and reading goes on.
					if (len < 0)
					{
						if (!cancellationToken.IsCancellationRequested)
						{
							eventAggregator.Publish(new SerialPortClosed(port.PortName));
						}
						break;
					}
				}
			}

			Log.Debug("SerialPort listen finished");
		}

		/// <summary>
		/// Cancels the listener and waits up to 5 seconds for it to finish. On timeout it logs a
		/// warning and disposes anyway.
		/// </summary>
		public async Task DisposeAsync()
		{
			listenerCancellationSource.Cancel();

			var finishedTask = await Task.WhenAny(listenerTask, Task.Delay(5000));
			if (finishedTask != listenerTask)
			{
				Log.Warn("Timed out waiting for listener task to finish");
			}

			Dispose();
		}

		/// <summary>
		/// Cancellation is requested before the port is disposed, so a read failing during disposal
		/// ends the listener without publishing SerialPortClosed. This method does not wait for the
		/// listener.
		/// </summary>
		public void Dispose()
		{
			if (!listenerCancellationSource.IsCancellationRequested)
			{
				listenerCancellationSource.Cancel();
			}

			listenerCancellationSource.Dispose();
			port.Dispose();
		}

		#region Data Members

		private static readonly ILog Log = LogManager.GetLogger(typeof(CableSerialPort));

		private readonly IEventAggregator eventAggregator;
		private readonly IDataProcessor dataProcessor;
		private readonly SerialPort port;

		private readonly object writerLock = new object();
		/// <summary>
		/// Used by every read in Listen, and only the single listener task touches it.
		/// </summary>
		private readonly byte[] buffer = new byte[16384];
		private readonly CancellationTokenSource listenerCancellationSource;
		private Task listenerTask;

		#endregion
	}
}
