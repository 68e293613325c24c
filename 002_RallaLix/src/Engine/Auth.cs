namespace RallaLix.Engine.Util.GOST
{
    /// <summary>
    /// The licence applied to a converter. This build holds no key that a licence could be
    /// verified against, so every licence text stays invalid and grants nothing: the engine runs
    /// in demo mode, as it does when no licence is applied.
    /// </summary>
    public class Auth
    {
        public readonly bool invalid = true;
        public readonly string email;

        public Auth(string license)
        {
        }

        public bool IsVersionPermitted() => !invalid;

        public bool AllowsPdf() => !invalid;

        public bool AllowsPdfA1a() => !invalid;

        public bool AllowsPdfA1b() => !invalid;

        public bool AllowsImage() => !invalid;

        public bool AllowsRtf() => !invalid;

        public bool AllowsProFeatures() => !invalid;
    }
}
