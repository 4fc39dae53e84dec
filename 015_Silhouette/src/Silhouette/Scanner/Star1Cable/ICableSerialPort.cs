using System.Threading.Tasks;

namespace Silhouette.Scanner.Star1Cable
{
    public interface ICableSerialPort
    {
        bool SendCommand(Star1CableCommand command);

        bool SendConfigurationSettings(uint powerFrequency);

        /// <summary>
        /// Acknowledges a packet by its number, flagged valid or not.
        /// </summary>
        bool SendPacketReceived(uint packetNumber, bool valid);

        Task DisposeAsync();
    }
}
