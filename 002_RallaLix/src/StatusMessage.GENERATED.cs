namespace RallaLix
{
    public partial class StatusMessage
    {
        /// Indicates, this status message represents an error.
        public bool IsError() => Internal.Wrap<bool>(() =>
        {
            return this.AsRaw().IsError();
        });

        /// Indicates, this status message represents a warning.
        public bool IsWarning() => Internal.Wrap<bool>(() =>
        {
            return this.AsRaw().IsWarning();
        });

        /// Converts a given integer ID into the requested `StatusMessage` with the given details.
        public static StatusMessage GetMessage(int id, string? details) => Internal.Wrap<StatusMessage>(() =>
        {
            // The id is passed unchecked; unknown ids are handled by the engine.
            return (StatusMessage)Internal.Wrap(RallaLix.Engine.StatusMessage.GetMessage(id, details));
        });

        /// Gets the details of this detailed status message.
        public string? GetDetails() => Internal.Wrap<string?>(() =>
        {
            return this.AsRaw().GetDetails();
        });

        /// Renders the message.
        public string GetMessage() => Internal.Wrap<string>(() =>
        {
            // Output includes any details set earlier through SetDetails.
            return this.AsRaw().GetMessage();
        });

        /// Adds detailed information to the status message object. The details
        /// passed, will be appended to the general message, for each `GetMessage()`
        /// call after this.
        public void SetDetails(string? details) => Internal.Wrap(() =>
        {
            // Changes this shared object, so every later GetMessage call shows the new details.
            this.AsRaw().SetDetails(details);
        });
    }
}
