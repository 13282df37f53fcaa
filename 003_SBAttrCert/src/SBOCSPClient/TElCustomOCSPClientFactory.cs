namespace SBOCSPClient
{
    /// <summary>
    /// An abstract class for OCSP client factories.
    /// </summary>
    public abstract class TElCustomOCSPClientFactory
    {
        /// <summary>
        /// Returns True if the OCSP client created by this factory supports the specified location.
        /// </summary>
        /// <param name="URI">The location to query for support.</param>
        /// <returns>True if the OCSP client created by this factory supports the specified location, otherwise False.</returns>
        public abstract bool SupportsLocation(string URI);

        /// <summary>
        /// Returns an instance of the client that is connected to the specified URI. Returns null if the factory does not support the URI.
        /// </summary>
        /// <param name="Validator">The validator for which to create an instance of the client.</param>
        /// <returns>An instance of the client that is connected to the specified URI. Returns null if the factory does not support the URI.</returns>
        public abstract TElOCSPClient GetClientInstance(object Validator);
    }
}
