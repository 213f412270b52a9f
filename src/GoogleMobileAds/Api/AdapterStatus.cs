namespace GoogleMobileAds.Api
{
    /// <summary>
    /// The status of an adapter.
    /// </summary>
    public class AdapterStatus
    {
        /// <summary>
        /// Indicates the adapter's initialization state.
        /// </summary>
        public AdapterState InitializationState { get; private set; }

        /// <summary>
        /// A human-readable description of the adapter's status.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// The adapter's initialization latency in milliseconds.
        /// </summary>
        public int Latency { get; private set; }

        /// <summary>
        /// Constructor used by plugin only.
        /// </summary>
        internal AdapterStatus(AdapterState state, string description, int latency)
        {
            // Values are fixed here. The setters are private, so code outside this class can only
            // read them.
            this.InitializationState = state;
            this.Description = description;
            this.Latency = latency;
        }
    }
}
