namespace RallaLix
{
    public partial class StatusMessage
    {
        /// Indicates, this status message represents an error.
        public bool IsError() => global::A.A.bhb<bool>(() =>
        {
            return this.AsRaw().IsError();
        });

        /// Indicates, this status message represents a warning.
        public bool IsWarning() => global::A.A.bhb<bool>(() =>
        {
            return this.AsRaw().IsWarning();
        });

        /// Converts a given integer ID into the requested `StatusMessage` with the given details.
        public static StatusMessage GetMessage(int id, string? details) => global::A.A.bhb<StatusMessage>(() =>
        {
            // The id is passed unchecked; unknown ids are handled by the engine.
            return (StatusMessage)global::A.A.bhb(RallaLix.Engine.StatusMessage.GetMessage(id, details));
        });

        /// Gets the details of this detailed status message.
        public string? GetDetails() => global::A.A.bhb<string?>(() =>
        {
            return this.AsRaw().GetDetails();
        });

        /// Renders the message.
        public string GetMessage() => global::A.A.bhb<string>(() =>
        {
            // Output includes any details set earlier through SetDetails.
            return this.AsRaw().GetMessage();
        });

        /// Adds detailed information to the status message object. The details
        /// passed, will be appended to the general message, for each `GetMessage()`
        /// call after this.
        public void SetDetails(string? details) => global::A.A.bhb(() =>
        {
            // Changes this shared object, so every later GetMessage call shows the new details.
            this.AsRaw().SetDetails(details);
        });
    }
}
