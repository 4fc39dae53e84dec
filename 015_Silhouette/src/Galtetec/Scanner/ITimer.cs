namespace Galtetec.Scanner
{
    /// <summary>
    /// A timer that can be started and stopped and raises Elapsed when its time is up.
    /// </summary>
    public interface ITimer
    {
        void Start();

        void Stop();

        event TimerHandler Elapsed;
    }
}
