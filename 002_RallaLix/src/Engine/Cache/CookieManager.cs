using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Text;
using RallaLix.Java.Util;

using JavaString = RallaLix.Java.Lang.JString;
using RallaLix.Engine;
using RallaLix.Engine.Cache;

namespace RallaLix.Engine.Cache;

/// <summary>
/// Handles cookies for URLConnection objects.
///
/// When a client connects to a URL, the web server may in the response send state data stored in
/// "cookies".  A cookie simply contains a key and a value.  The client in subsequent connections
/// to the same web server should use the same "cookies".
///
/// Cookies are stored per domain.  A stored cookie is only sent if its "path" attribute matches
/// the path of the requested URL and its "expires" attribute has not passed.
/// </summary>
public class CookieManager
{
    /// <summary>
    /// Outer key comes from GetDomainKey; each inner map goes from cookie name to that cookie's own
    /// map, which holds name to value plus its attributes.
    /// </summary>
    private Map<string, Map<object, object>> cookies ;
    private Map<string,string> addCookies;
    private const string setCookie = "Set-Cookie"; // NOI18N
    private const string ENDPOINT = ";"; // NOI18N
    private const string pathAttribute = "path"; // NOI18N
    private const string expiresAttribute = "expires"; // NOI18N
    private const string dateFormatPattern = "EEE, dd-MMM-yyyy hh:mm:ss z"; // NOI18N
    private const string separator = "; "; // NOI18N
    private const string cookieHeader = "Cookie"; // NOI18N
    private const char chareq = '=';
    private const char dot = '.';
    private DateFormat dateFormat;

    /// <summary>
    /// Creates a new CookieManager.
    /// </summary>
    public CookieManager() {
        cookies = new Java.Util.HashMap<string, Map<object, object>>();
        addCookies = new Java.Util.HashMap<string, string>();
        dateFormat = new SimpleDateFormat (dateFormatPattern);
    }

    /// <summary>
    /// Manual cookies are sent on every request, whatever the domain, path or expiry; adding the
    /// same name again replaces its value.
    /// </summary>
    public virtual void AddCookie(string name, string value)
    {
        // for adding cookies which do not come from the foundation
        addCookies.Put(name, value);
    }

    public virtual void StoreCookies(URLConnection conn) {
        // let's determine the domain and path to retrieve the appropriate cookies
        URL url = conn.GetURL();
        string domain = url.GetHost();
        if (domain == null) { return; }
        // Both storing and sending use this key, so hosts that share it also share cookies.
        string domainKey = GetDomainKey(domain);
        Map<object, object> domainCookies;
        if (cookies.ContainsKey(domainKey))
        {
            domainCookies = cookies.Get(domainKey);
        }
        else
        {
            domainCookies = new Java.Util.HashMap<object, object>();
            cookies.Put(domainKey, domainCookies);
        }
        string headerName = null;
        // Index 0 is skipped, and the loop stops at the first index whose key is null.
        int i = 1;
        while ((headerName = conn.GetHeaderFieldKey(i)) != null) {
            if (JString.EqualsIgnoreCase(headerName, setCookie))
            {
                Map<object, object> cookie = new Java.Util.HashMap<object, object>();
                // Uses ';' as delimiter
                // 1st part is the key=value pair.
                // Following parts are Map represewnted in key=value pairs
                string cookieStr = conn.GetHeaderField(i);
                if (cookieStr != null) {
                    StringTokenizer t = new StringTokenizer(cookieStr, ENDPOINT);
                    if (t.HasMoreTokens()) {
                        string tok = t.NextToken();
                        // The first token holds the key and the value of the cookie.
                        if (tok.IndexOf(chareq) > 0) {
                            string cookieKey = JString.Substring(tok, 0, tok.IndexOf(chareq));
                            string cookieValue = JString.Substring(tok, tok.IndexOf(chareq) + 1, JString.Length(tok));
                            // A later Set-Cookie with the same name replaces the whole earlier
                            // cookie, attributes included; the map is filled after it is stored,
                            // through the same reference.
                            domainCookies.Put(cookieKey, cookie);
                            cookie.Put(cookieKey, cookieValue);
                        } else {
                            // if no key=value pair (i.e. just key like "secure"; not really used)
                            domainCookies.Put(tok, cookie);
                            cookie.Put(tok, Constants.EMPTY);
                        }
                        // Take the others. Key=value set only
                        while (t.HasMoreTokens()) {
                            tok = t.NextToken().Trim();
                            if (tok.IndexOf(chareq) > 0) {
                                // Attribute names are lower-cased and values kept as given; a
                                // value-less attribute below keeps its original case.
                                cookie.Put(JString.ToLowerCase(JString.Substring(tok, 0, tok.IndexOf(chareq)), Locale.ROOT), JString.Substring(tok, tok.IndexOf(chareq) + 1, JString.Length(tok)));
                            } else {
                                cookie.Put(tok, Constants.EMPTY);
                            }
                        }
                    }
                }
            }
            i++; // while
        }
    }

    public virtual void SetCookies(URLConnection conn) {
        // let's determine the domain from where to retrieve the cookies
        URL url = conn.GetURL();
        string domain = url.GetHost();
        if (domain == null) { return; }
        string domainKey = GetDomainKey(domain);
        // path
        string path = url.GetFile();
        // Take away '&' and '?' ... for cgi-bin queries
        for (int i = 0; path != null && i < JString.Length(path); i++) {
            if (JString.CharAt(path, i) == '&' || JString.CharAt(path, i) == '?') {
                path = JString.Substring(path, 0, i);
                break;
            }
        }
        // Retrieve all the cookies and set into HTTP header property
        // for the connection
        StringBuilder cookieString = new StringBuilder();
        Map<object, object> domainCookies = cookies.Get(domainKey);
        if (domainCookies != null)
        {
            Iterator<Java.Util.Map.Entry<object, object>> iterator = domainCookies.EntrySet().Iterator();
            while (iterator.HasNext()) {
                Java.Util.Map.Entry<object, object> entry = iterator.Next();
                string name = (string) entry.GetKey();
                Map<object, object> cookie = (Map<object, object>) entry.GetValue();
                // Ignore the cookies if the cookie's path does not match with URL's path;
                // Ignore the cookie if it has been expired
                if (MatchPath((string) cookie.Get(pathAttribute), path) && MatchDate((string) cookie.Get(expiresAttribute)))
                {
                    cookieString.Append(name);
                    string value = (string) cookie.Get(name);
                    // An empty value sends the bare name, as with "secure".
                    if (!Constants.EMPTY.Equals(value))
                    {
                        cookieString.Append(chareq);
                        cookieString.Append(value);
                    }
                    // sep if not last element
                    if (iterator.HasNext())
                    {
                        cookieString.Append(separator);
                    }
                }
            }
        }
        // Add the cookies added manually
        Iterator<Java.Util.Map.Entry<string, string>> it = addCookies.EntrySet().Iterator();
        // One separator joins stored and manual cookies, and only when both are present.
        if (it.HasNext() && cookieString.Length() > 0) {
            cookieString.Append(separator);
        }
        while (it.HasNext())
        {
            Java.Util.Map.Entry<string, string> entry = it.Next();
            string key = entry.GetKey();
            cookieString.Append(key);
            string value = entry.GetValue();
            if (!Constants.EMPTY.Equals(value))
            {
                cookieString.Append(chareq);
                cookieString.Append(value);
            }

            // sep if not last element
            if (it.HasNext())
            {
                cookieString.Append(separator);
            }
        }
        // if there were no cookies, don't set the REQUEST_PROPERTY field
        // at all
        if (cookieString.Length() == 0) { return; }
        try {
            conn.SetRequestProperty(cookieHeader, cookieString.ToString());
        }
        catch (IllegalStateException e) {
            // The header can only be set before the connection starts communicating.
            throw new System.IO.IOException("Already communicating, can't get from cache");
        }
    }

    private string GetDomainKey(string domain)
    {
        // If the domain has at least three dots and is no numeric address, the
        // part before the first dot is stripped and the rest is used as the key.
        // Otherwise, the whole domain will be used as a key, so a two-label rest
        // (which may be a public suffix such as co.uk) never joins unrelated sites.
        string key;
        if (domain.Split(dot).Length > 3 && !System.Net.IPAddress.TryParse(domain, out _)) {
            //has at least three dot signs "."
            key = JString.Substring(domain, JString.IndexOf(domain, dot) + 1);
        }
        else {
            key = domain;
        }
        // finish guessing
        return key;
    }

    /// <summary>
    /// A null or unparsable expires value counts as unexpired. A cookie expiring exactly now is
    /// still sent.
    /// </summary>
    private bool MatchDate(string o) {
        if (o == null) { return true; }
        bool match = true; // In the absence of an expiry date, assume indefinite
        Date currentDate = new Date();
        try {
            Date expireDate = dateFormat.Parse(o);
            match = currentDate.CompareTo(expireDate) <= 0;
        }
        catch (ParseException e) {
            // ignore if the format of 'expires' is incorrect
        }
        return match;
    }

    /// <summary>
    /// Prefix comparison with no segment boundary, so "/docs" also matches "/docs2/x".
    /// Constants.PATH matches every path.
    /// </summary>
    private bool MatchPath(string o, string p) {
        if (o == null) { return true; }
        if (JString.Equals(o, Constants.PATH)) {
            return true; //root path should match everythingh
        }
        if (JString.RegionMatches(p, 0, o, 0, JString.Length(o))) {
            //match beginning
            return true;
        }
        return false;
    }

    public override string ToString() // DEBUG
    {
        return cookies.ToString() + addCookies.ToString();
    }

    public static void Main(string[] args) // DEBUG
    {
        Cache.CookieManager c = new Cache.CookieManager();
        try {
            URL url = new URL (ResourceProvider.C("BN{˜yx"));
            URLConnection conn = url.OpenConnection();
            conn.Connect();
            c.StoreCookies(conn);
            // A fresh, unconnected connection is needed here, or SetCookies throws.
            c.SetCookies(url.OpenConnection());
        }
        catch (System.IO.IOException e) {
            JThrowable.PrintStackTrace(e);
        }
    }
}
