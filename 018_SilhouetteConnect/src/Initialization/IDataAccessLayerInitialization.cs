namespace Silhouette.Connect.Initialization
{
    /// <summary>
    /// Connects the data access layer to the client database.
    /// </summary>
    public interface IDataAccessLayerInitialization
    {
        bool Initialised { get; }

        void InitialiseIfRequired();

        void Deinitialise();
    }
}
