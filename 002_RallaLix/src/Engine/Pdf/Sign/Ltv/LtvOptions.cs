/*
 * Holds mutable settings with fluent setters that each return the same instance, so calls chain,
 * as in new LtvOptions().SetFetchCrl(false).SetReadTimeoutMillis(5000). The getters only read
 * fields back. Nothing here checks values, so zero or negative timeouts are stored as given.
 */
namespace RallaLix.Engine.Pdf.Sign.Ltv
{
    public sealed class LtvOptions
    {
        private bool fetchOcsp;
        private bool fetchCrl;
        private bool crlOnlyAsFallback;
        private int connectTimeoutMillis;
        private int readTimeoutMillis;
        private bool includeRootCertificate;

        public bool IsFetchOcsp()
        {
            return fetchOcsp;
        }

        public LtvOptions SetFetchOcsp(bool fetchOcsp)
        {
            this.fetchOcsp = fetchOcsp;
            return this;
        }

        public bool IsFetchCrl()
        {
            return fetchCrl;
        }

        public LtvOptions SetFetchCrl(bool fetchCrl)
        {
            this.fetchCrl = fetchCrl;
            return this;
        }

        public bool IsCrlOnlyAsFallback()
        {
            return crlOnlyAsFallback;
        }

        public LtvOptions SetCrlOnlyAsFallback(bool crlOnlyAsFallback)
        {
            this.crlOnlyAsFallback = crlOnlyAsFallback;
            return this;
        }

        public int GetConnectTimeoutMillis()
        {
            return connectTimeoutMillis;
        }

        public LtvOptions SetConnectTimeoutMillis(int connectTimeoutMillis)
        {
            this.connectTimeoutMillis = connectTimeoutMillis;
            return this;
        }

        public int GetReadTimeoutMillis()
        {
            return readTimeoutMillis;
        }

        public LtvOptions SetReadTimeoutMillis(int readTimeoutMillis)
        {
            this.readTimeoutMillis = readTimeoutMillis;
            return this;
        }

        public bool IsIncludeRootCertificate()
        {
            return includeRootCertificate;
        }

        public LtvOptions SetIncludeRootCertificate(bool includeRootCertificate)
        {
            this.includeRootCertificate = includeRootCertificate;
            return this;
        }

        /// <summary>
        /// Defaults turn on both OCSP and CRL fetching, do not limit CRL to a fallback, set each
        /// timeout to 10000 ms (ten seconds), and leave the root certificate out. Later setter
        /// calls overwrite these one at a time.
        /// </summary>
        public LtvOptions()
        {
            this.fetchOcsp = true;
            this.fetchCrl = true;
            this.crlOnlyAsFallback = false;
            this.connectTimeoutMillis = 10000;
            this.readTimeoutMillis = 10000;
            this.includeRootCertificate = false;
        }
    }
}
