/*
 * Resolves resource URIs against a base location, enforces an optional allowed-location list, and
 * serves the results as CachedItem objects. Those items live in one static, size-bounded map of
 * soft references that every instance shares. The constructor reads settings first from system
 * properties and then from the runtime properties, builds the ResourceProvider array and
 * optionally creates a thread pool. GetItem checks the location, then LoadItem builds a cache key
 * and either reuses a live entry or creates a new item, storing it unless flushing and queueing
 * cacheable items on the pool. Decoded images, CSS page formats and margins are kept per instance.
 */
using System;
using RallaLix.Awt;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Lang.Ref;
using RallaLix.Java.Net;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Concurrent;
using RallaLix.Java.Util.Regex;
using static RallaLix.Engine.Constants;
using JCollections = RallaLix.Java.Util.Collections;
using JFile = RallaLix.Java.Io.File;
using JStringBuilder = RallaLix.Java.Lang.StringBuilder;

namespace RallaLix.Engine.Cache
{
    /// <summary>
    /// A cache of local files, also able to download files from internet.
    /// </summary>
    public sealed partial class FileCache : Base
    {
        /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
        private static string[] slots;

        public const string PD4ML_SOCKET_TIMEOUT = "pd4ml.socket.timeout";

        public const string PD4ML_FAKE_BROWSER = "pd4ml.fake.browser";

        public const string PD4ML_CACHE_ENABLE = "pd4ml.cache.enable";

        public const string PD4ML_SESSIONID_APPEND = "pd4ml.sessionid.append";

        public const string PD4ML_HTTP_PROXY = "pd4ml.http.proxy";

        public const string PD4ML_EXTRA_RESOURCE_LOADERS = "pd4ml.extra.resource.loaders";

        public const string PD4ML_BASIC_AUTHENTICATION = "pd4ml.basic.authentication";

        public const string PD4ML_SESSIONID_VARNAME = "pd4ml.sessionid.varname";

        public const string PD4ML_ALLOWED_RESOURCE_LOCATION = "pd4ml.allowed.resource.location";

        public const string PD4ML_CACHE_IMAGES_IN_TMP_DIR = "pd4ml.cache.images.in.tmp.dir";

        public const string PD4ML_ENABLE_HTTP_ERRORS = "pd4ml.enable.http.errors";

        public const string ISO8859_1 = "ISO8859_1";

        /// <summary>Runtime property that switches CSS quirks mode on (QUIRKS_MODE_ON) or off.</summary>
        public static string PROP_QUIRKS_MODE => slots[0];

        public const string QUIRKS_MODE_ON = "on";

        public const string QUIRKS_MODE_OFF = "off";

        /// <summary>
        /// Shared by all instances and created lazily by the first LoadItem call, so sizing and
        /// eviction settings come from that first instance's cacheSize and cacheTimeout. Values are
        /// soft references, so a key can remain while its CachedItem has already been reclaimed.
        /// </summary>
        public static volatile Map<string, SoftReference<object>> cache;

        /// <summary>
        /// The same object as the map behind cache, held unwrapped so LoadItem and SetCacheSize can
        /// call its volume and size methods directly; they do so while holding the cache lock.
        /// </summary>
        private static LRUMapExt lruMap;

        protected internal readonly PD4ML pd4ml;

        public Constants.ErrorPolicy? errorPolicy;

        /// <summary>
        /// Per-instance map from the requested URI string to its decoded image. It is created on
        /// the first GetImage call and emptied by CleanInlineResources.
        /// </summary>
        private Map<string, CachedImage> imageCache;

        public Map<string, CustomTag> customTags;

        private HashMap<string, PageSize> formatList;

        private HashMap<string, PageMargins> marginList;

        /// <summary>
        /// Maximum size handed to the eviction map; the default of 1024 can be overridden by a
        /// system property and then by a runtime property.
        /// </summary>
        private int cacheSize = 1024;

        /// <summary>
        /// A negative value (the default -1) makes LoadItem skip recomputing the total allocated
        /// size of live cached items before each lookup.
        /// </summary>
        private int cacheTimeout = -1;

        public Properties runtimeProperties;

        public CookieManager cm;

        public string base_;

        public object httpRequest;

        public object httpResponse;

        public string sessionID;

        public string sessionIDVariable = Constants.PD4ML_SESSION_ID;

        public bool appendSessionID;

        public bool suppressSessionID;

        private string allowedLocation;

        private string defaultLocations;

        public bool enabled404;

        public string basicAuthentication;

        public string proxy;

        public bool fakeBrowser;

        public bool freeRam;

        public string charset = NONE;

        public int connectionTimeout = -1;

        /// <summary>
        /// Wrapped as a synchronized set, so adds and lookups from different threads are serialized
        /// by the wrapper.
        /// </summary>
        public readonly Set<string> unreachableHosts =
            JCollections.SynchronizedSet<string>(new HashSet<string>());

        /// <summary>
        /// When true, LoadItem neither returns existing entries nor stores new ones, so every
        /// lookup builds a fresh item.
        /// </summary>
        private bool flush;

        /// <summary>
        /// Simple class names of the built-in providers; the constructor prefixes each one with
        /// this class's package name before loading it.
        /// </summary>
        private string[] providerClassNames = new string[] {
            ResourceProvider.Base64_CLASS_NAME,
            ResourceProvider.INTERNET_CLASS_NAME,
            ResourceProvider.MAILTO_CLASS_NAME,
            ResourceProvider.RMISTREAM_CLASS_NAME,
            ResourceProvider.CID_CLASS_NAME,
            ResourceProvider.FTP_CLASS_NAME,
            ResourceProvider.LOCAL_CLASS_NAME,
            ResourceProvider.DATA_CLASS_NAME,
            ResourceProvider.FILE_CLASS_NAME
        };

        /// <summary>
        /// Built in the constructor with caller-supplied providers first, then the built-in ones in
        /// providerClassNames order. A built-in class that fails to load leaves a null slot at the
        /// end of the array.
        /// </summary>
        public ResourceProvider[] providers;

        /// <summary>
        /// Substrings from the comma-separated CSS-ignore runtime property; stays null when that
        /// property is absent, which makes IgnoreCSS ignore only empty paths.
        /// </summary>
        private ArrayList<Object> ignoreList;

        public ExecutorService threadPool;

        public LengthFactory lengthFactory = new LengthFactory();

        public FileCache(PD4ML pd4ml, string base_, List<string> addedProviderClassNames,
            Properties runtimeProperties, short debug, Constants.ErrorPolicy? policy)
            : this(pd4ml, base_, addedProviderClassNames, runtimeProperties, 0, debug, policy)
        {
        }

        /// <summary>
        /// A threadPoolSize above 1 gives a fixed pool of that size, a negative size gives a
        /// growing cached pool, and 0 or 1 leaves threadPool null so items load synchronously. Each
        /// setting is read from system properties first and then from runtimeProperties, so a
        /// runtime property value replaces the system one.
        /// </summary>
        public FileCache(PD4ML pd4ml, string base_, List<string> addedProviderClassNames,
            Properties runtimeProperties, int threadPoolSize, short debug, Constants.ErrorPolicy? policy)
            : base(debug, BASE_LOGGER)
        {
            this.base_ = base_;
            this.runtimeProperties = runtimeProperties;
            this.pd4ml = pd4ml;
            errorPolicy = policy;
            if (threadPoolSize > 1)
            {
                threadPool = Executors.NewFixedThreadPool(threadPoolSize);
            }
            else if (threadPoolSize < 0)
            {
                threadPool = Executors.NewCachedThreadPool();
            }
            ArrayList<Type> arrayList = new ArrayList<Type>();
            try
            {
                // This whole system-property block sits in a broad try, so any exception skips the
                // remaining system settings while keeping the defaults or the values already read.
                sessionIDVariable = JSystem.GetProperty(Constants.PD4ML_SESSIONID_VARNAME, sessionIDVariable);
                string b = JSystem.GetProperty(Constants.PD4ML_SESSIONID_APPEND, "true");
                if (JString.EqualsIgnoreCase("false", b))
                {
                    appendSessionID = false;
                }
                b = JSystem.GetProperty(Constants.PD4ML_CACHE_IMAGES_IN_TMP_DIR, "false");
                if (JString.EqualsIgnoreCase("true", b))
                {
                    freeRam = true;
                    Log(NOTE, null, "pd4ml.cache.images.in.tmp.dir : " + JString.ValueOf(freeRam));
                }
                try
                {
                    string value = JSystem.GetProperty(Constants.PD4ML_CACHE_SIZE, cacheSize.ToString() ?? "");
                    // An unparsable value throws NumberFormatException, which the catch below
                    // swallows, so cacheSize keeps its previous value.
                    cacheSize = JInteger.ParseInt(value);
                    Log(NOTE, null, "pd4ml.cache.size : " + cacheSize.ToString());
                }
                catch (NumberFormatException exc)
                {
                }
                try
                {
                    string value = JSystem.GetProperty(Constants.PD4ML_CACHE_TIMEOUT, cacheTimeout.ToString() ?? "");
                    cacheTimeout = JInteger.ParseInt(value);
                    Log(NOTE, null, "pd4ml.cache.timeout : " + cacheTimeout.ToString());
                }
                catch (NumberFormatException exc)
                {
                }
            }
            catch (Exception exc)
            {
            }
            if (runtimeProperties != null)
            {
                allowedLocation = runtimeProperties.GetProperty(PD4ML_ALLOWED_RESOURCE_LOCATION);
                // A blank allowed location is treated the same as none, which lets
                // GetAllowedLocation fall back to defaultLocations.
                if (allowedLocation != null && JString.IsEmpty(JString.Trim(allowedLocation)))
                {
                    allowedLocation = null;
                }
                try
                {
                    string value = runtimeProperties.GetProperty(Constants.PD4ML_CACHE_SIZE, cacheSize.ToString() ?? "");
                    cacheSize = JInteger.ParseInt(value);
                    Log(NOTE, null, "pd4ml.cache.size : " + cacheSize.ToString());
                }
                catch (NumberFormatException exc)
                {
                }
                try
                {
                    string s = runtimeProperties.GetProperty(Constants.PD4ML_CACHE_TIMEOUT, cacheTimeout.ToString() ?? "");
                    cacheTimeout = JInteger.ParseInt(s);
                    Log(NOTE, null, "pd4ml.cache.timeout : " + cacheTimeout.ToString());
                }
                catch (NumberFormatException exc)
                {
                }
                sessionIDVariable = runtimeProperties.GetProperty(Constants.PD4ML_SESSIONID_VARNAME, sessionIDVariable);
                string c = runtimeProperties.GetProperty(Constants.PD4ML_SESSIONID_APPEND, "true");
                if (JString.EqualsIgnoreCase("false", c))
                {
                    appendSessionID = false;
                }
                c = runtimeProperties.GetProperty(Constants.PD4ML_CACHE_IMAGES_IN_TMP_DIR, "false");
                if (JString.EqualsIgnoreCase("true", c))
                {
                    freeRam = true;
                    Log(NOTE, null, "pd4ml.cache.images.in.tmp.dir : " + JString.ValueOf(freeRam));
                }
                string d = runtimeProperties.GetProperty(Constants.PD4ML_CSS_IGNORE, null);
                if (d != null)
                {
                    // For example "print.css, ads" yields the tokens "print.css" and " ads";
                    // tokens are not trimmed, so the leading space becomes part of the second
                    // substring to match.
                    StringTokenizer stringTokenizer = new StringTokenizer(d, ",");
                    while (stringTokenizer.HasMoreTokens())
                    {
                        string b3 = stringTokenizer.NextToken();
                        if (ignoreList == null)
                        {
                            ignoreList = new ArrayList<Object>();
                        }
                        ignoreList.Add(b3);
                    }
                }
                c = runtimeProperties.GetProperty(Constants.PD4ML_FAKE_BROWSER, "false");
                if (JString.EqualsIgnoreCase("true", c))
                {
                    fakeBrowser = true;
                }
                c = runtimeProperties.GetProperty(Constants.PD4ML_CACHE_FLUSH, "false");
                if (JString.EqualsIgnoreCase("true", c))
                {
                    flush = true;
                    Log(NOTE, null, "pd4ml.cache.flush : " + JString.ValueOf(flush));
                }
                // The socket timeout is read from runtime properties only when this version check
                // returns false, and this parse is outside any try block.
                if (!RallaLix.Engine.Util.Util.IsVersionOlder15())
                {
                    string s2 = runtimeProperties.GetProperty(Constants.PD4ML_SOCKET_TIMEOUT, "-1");
                    connectionTimeout = JInteger.ParseInt(s2);
                }
            }
            try
            {
                // The system property is read last with the current value as its default, so when
                // it is set it wins over the runtime property.
                string s3 = JSystem.GetProperty(Constants.PD4ML_SOCKET_TIMEOUT, connectionTimeout.ToString() ?? "");
                connectionTimeout = JInteger.ParseInt(s3);
            }
            catch (Exception exc)
            {
            }
            // Each caller-supplied name is tried with JClass.ForName, then the current thread's
            // context class loader, then the loader of FileCache. A name that none of them finds
            // is logged and skipped, which leaves it out of providers.
            for (int i = 0; addedProviderClassNames != null && i < addedProviderClassNames.Size(); i++)
            {
                string name = addedProviderClassNames.Get(i);
                Type type = null;
                try
                {
                    type = JClass.ForName(name);
                }
                catch (ClassNotFoundException exc)
                {
                    try
                    {
                        type = ThreadMethods.GetContextClassLoader(JThread.CurrentThread()).LoadClass(name);
                    }
                    catch (ClassNotFoundException exc2)
                    {
                        try
                        {
                            type = JClass.GetClassLoader(typeof(FileCache)).LoadClass(name);
                        }
                        catch (ClassNotFoundException exc3)
                        {
                        }
                    }
                }
                if (type != null)
                {
                    arrayList.Add(type);
                }
                else
                {
                    Log(WARN, Constants.ErrorPolicy.NORMAL, "ResourceProvider Class " + name + " not found");
                }
            }
            int num = 0;
            // The array is sized for every found added class plus every built-in name, so any
            // built-in class that fails below leaves a trailing null entry.
            providers = new ResourceProvider[arrayList.Size() + providerClassNames.Length];
            string name2 = JClass.GetPackage(JObject.GetType(this)).GetName();
            try
            {
                Iterator<Type> iterator = arrayList.Iterator();
                while (iterator.HasNext())
                {
                    Type type2 = iterator.Next();
                    // An instantiation failure here, or a failed cast to ResourceProvider, reaches
                    // the outer catch, which logs and stops filling the array.
                    providers[num++] = (ResourceProvider)JClass.NewInstance(type2);
                }
                for (int j = 0; j < providerClassNames.Length; j++)
                {
                    string b4 = providerClassNames[j];
                    try
                    {
                        Type type3 = JClass.ForName(name2 + "." + b4);
                        providers[num++] = (ResourceProvider)JClass.NewInstance(type3);
                    }
                    catch (NoClassDefFoundError exc)
                    {
                        if (httpResponse != null)
                        {
                            Log(WARN, Constants.ErrorPolicy.NORMAL, "HTTP support has not been compiled");
                        }
                    }
                    catch (ClassNotFoundException exc)
                    {
                        if (httpResponse != null)
                        {
                            Log(WARN, Constants.ErrorPolicy.NORMAL, "HTTP support has not been compiled");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log(ERROR, Constants.ErrorPolicy.NORMAL, "Something is wrong with ResourceProvider(s)");
                JThrowable.PrintStackTrace(exc, JSystem.err);
            }
        }

        /// <summary>
        /// True only when the constructor created a pool and ShutdownThreadPool has not cleared it
        /// since.
        /// </summary>
        public bool SupportsAsync()
        {
            return threadPool != null;
        }

        public FileCache(PD4ML pd4ml, string base_, List<string> addedProviderClassNames, string sessionID,
            Properties runtimeProperties, int threadPoolSize, short debug, Constants.ErrorPolicy? policy)
            : this(pd4ml, base_, addedProviderClassNames, runtimeProperties, threadPoolSize, debug, policy)
        {
            this.sessionID = sessionID;
        }

        public FileCache(PD4ML pd4ml, string base_, List<string> addedProviderClassNames, object httpRequest,
            object httpResponse, Properties runtimeProperties, int threadPoolSize, short debug, Constants.ErrorPolicy? policy)
            : this(pd4ml, base_, addedProviderClassNames, runtimeProperties, threadPoolSize, debug, policy)
        {
            this.httpRequest = httpRequest;
            this.httpResponse = httpResponse;
        }

        /// <summary>
        /// Cancels queued and running item downloads with ShutdownNow, then nulls the field so
        /// SupportsAsync reports false and LoadItem stops queueing work.
        /// </summary>
        public void ShutdownThreadPool()
        {
            if (threadPool != null)
            {
                threadPool.ShutdownNow();
                threadPool = null;
            }
        }

        /// <summary>
        /// Adds this instance's errorPolicy to each log call, so callers supply only the level and
        /// the policy that triggers the message.
        /// </summary>
        public new void Log(short level, Constants.ErrorPolicy? trigger, string message)
        {
            base.Log(level, errorPolicy, trigger, message);
        }

        public void TestTermination()
        {
            if (pd4ml != null)
            {
                pd4ml.TestTermination();
            }
        }

        public void SetBase(string base_)
        {
            this.base_ = base_;
        }

        /// <summary>
        /// Stores a copy of the array so later changes to the caller's array do not affect this
        /// instance; a null argument sets the list to null.
        /// </summary>
        public void AddResourceLoaders(string[] classNames)
        {
            providerClassNames = classNames == null ? null : (string[])classNames.Clone();
        }

        public void SetLogLevel(short level)
        {
            debugLevel = level;
        }

        public short GetLogLevel()
        {
            return debugLevel;
        }

        /// <summary>
        /// Created on first use; LoadItem also creates it lazily, so both paths end up with the
        /// same single manager per instance.
        /// </summary>
        public CookieManager GetCookieManager()
        {
            if (cm == null)
            {
                cm = new CookieManager();
            }
            return cm;
        }

        public void SetCookieManager(CookieManager cm)
        {
            this.cm = cm;
        }

        /// <summary>
        /// Returns null when GetItem rejects the URI or gets an empty one; otherwise the item
        /// supplies the bytes.
        /// </summary>
        public sbyte[] GetBytes(string uri, bool forceLocalFile)
        {
            CachedItem item = GetItem(uri);
            return item?.GetBytes(this, forceLocalFile);
        }

        public string GetEncoding(string uri)
        {
            CachedItem item = GetItem(uri);
            return item?.GetEncoding();
        }

        public CustomTag GetTagHandler(string tagName)
        {
            return customTags.Get(tagName);
        }

        public static bool InScope(string url, string location)
        {
            string value = JString.ToLowerCase(url, Locale.ROOT);
            string text = JString.ToLowerCase(location, Locale.ROOT);
            if (JString.IndexOf(text, '*') < 0)
            {
                return JString.StartsWith(value, text);
            }
            JStringBuilder jStringBuilder = new JStringBuilder();
            int num = 0;
            int i = JString.IndexOf(text, '*');
            while (i >= 0)
            {
                if (i > num)
                {
                    jStringBuilder.Append(Pattern.Quote(JString.Substring(text, num, i)));
                }
                jStringBuilder.Append(".*");
                num = i + 1;
                i = JString.IndexOf(text, '*', num);
            }
            if (num < JString.Length(text))
            {
                jStringBuilder.Append(Pattern.Quote(JString.Substring(text, num)));
            }
            return Pattern.Compile(jStringBuilder.ToString()).Matcher(value).LookingAt();
        }

        /// <summary>
        /// Restriction is active when either the allowed-location property or the default locations
        /// set via SetDefaultResourceLocations is non-null.
        /// </summary>
        public bool RestrictsResourceLocations()
        {
            return GetAllowedLocation() != null;
        }

        private string GetAllowedLocation()
        {
            if (allowedLocation == null)
            {
                return defaultLocations;
            }
            return allowedLocation;
        }

        public void SetDefaultResourceLocations(string locations)
        {
            defaultLocations = locations;
        }

        /// <summary>
        /// Returns null to accept a URI and a message to reject it. http and https URIs, a null
        /// uri, and the no-restriction case are always accepted. Any other URI is resolved against
        /// base_, rejected if the original uri contains ';', and then tested against each
        /// comma-separated allowed entry after percent-decoding both sides.
        /// </summary>
        public string LocationRejection(string uri)
        {
            string allowedLocation = GetAllowedLocation();
            if (allowedLocation == null || uri == null || JString.StartsWith(uri, "http://") || JString.StartsWith(uri, "https://"))
            {
                return null;
            }
            string fullURI = RallaLix.Engine.Util.Commons.ReplaceEntities(GetFullURI(base_, uri), false);
            if (JString.IndexOf(uri, ';') >= 0)
            {
                return "Resource " + uri + " forbidden (dangerous ';' character)";
            }
            string preprocessResourceLocation = PreprocessResourceLocation(fullURI);
            string[] array = JString.Split(allowedLocation, ",");
            for (int i = 0; i < array.Length; i++)
            {
                string text = array[i];
                text = JString.Trim(text);
                if (!JString.IsEmpty(text))
                {
                    // A drive-letter entry such as "C:\res" is turned into "file:/C:/res", and an
                    // absolute path "/res" into "file:/res", so they can be compared with resolved
                    // file URIs.
                    if (JString.Length(text) > 1 && JString.CharAt(text, 1) == ':')
                    {
                        text = "file:/" + JString.Replace(text, '\\', '/');
                    }
                    else if (JString.StartsWith(text, "/"))
                    {
                        text = "file:" + text;
                    }
                    if (InScope(preprocessResourceLocation, PreprocessResourceLocation(text)))
                    {
                        return null;
                    }
                }
            }
            return "Resource " + uri + ": " + fullURI + " does not match pd4ml.allowed.resource.location " + this.allowedLocation;
        }

        public CachedItem GetItem(string uri)
        {
            return GetItem(uri, false);
        }

        /// <summary>
        /// Leaves strings without '%' untouched. '+' is replaced by the entity "&amp;#43;" before
        /// decoding so URLDecoder does not turn it into a space, and malformed escapes fall back to
        /// the undecoded string.
        /// </summary>
        private static string PreprocessResourceLocation(string uri)
        {
            if (JString.IndexOf(uri, '%') < 0)
            {
                return uri;
            }
            try
            {
                return URLDecoder.Decode(JString.Replace(uri, "+", "&#43;"), "UTF-8");
            }
            catch (IllegalArgumentException exception)
            {
                return uri;
            }
            catch (UnsupportedEncodingException exception2)
            {
                return uri;
            }
        }

        /// <summary>
        /// The eviction map holds its owner through a weak reference, so the static cache does not
        /// keep the FileCache that created it alive.
        /// </summary>
        private static LRUMapExt CreateCacheEviction(int maximumSize, long timeout, RallaLix.Java.Lang.Ref.WeakReference<FileCache> owner)
        {
            return new Anon_LRUMapExt_1(owner, maximumSize, timeout);
        }

        public CachedItem GetItem(string uri, bool notCached)
        {
            if (uri == null || JString.Equals("", JString.Trim(uri)))
            {
                return null;
            }
            if (!JString.StartsWith(uri, "http://"))
            {
                string text = LocationRejection(uri);
                if (text != null)
                {
                    Log(NOTE, Constants.ErrorPolicy.PEDANTIC, text);
                    return null;
                }
            }
            return LoadItem(uri, notCached);
        }

        /// <summary>
        /// Unlike GetItem, this path skips the allowed-location check and always uses the shared
        /// cache.
        /// </summary>
        public CachedItem GetFontItem(string uri)
        {
            if (uri == null || JString.Equals("", JString.Trim(uri)))
            {
                return null;
            }
            return LoadItem(uri, false);
        }

        private CachedItem LoadItem(string uri_, bool notCached)
        {
            // Double-checked creation under a lock on the FileCache type; cache is volatile, so
            // other threads see the fully built map once it is assigned.
            if (cache == null)
            {
                lock (typeof(FileCache))
                {
                    if (cache == null)
                    {
                        lruMap = CreateCacheEviction(cacheSize, cacheTimeout, new RallaLix.Java.Lang.Ref.WeakReference<FileCache>(this));
                        cache = MapView.Of<string, SoftReference<object>>(JCollections.SynchronizedMap<object, object>((Map<object, object>)lruMap));
                    }
                }
            }

            if (cm == null)
            {
                cm = new CookieManager();
            }
            uri_ = JString.Replace(uri_, '\\', '/');
            string text2 = JString.Replace(uri_, "file:/", "");
            string text3 = base_;
            if (text3 == null)
            {
                text3 = "";
            }
            string text4 = "//";
            string text5;
            if (JString.Length(text2) <= 280)
            {
                text5 = text2;
            }
            else
            {
                // Paths longer than 280 characters are replaced by their hash code to keep keys
                // short; two long paths with equal hash codes would share one entry.
                text5 = JObject.HashCodeOf(text2).ToString() ?? "";
            }
            string text = text3 + text4 + text5;
            Map<string, SoftReference<object>> map = cache;
            // Lookup, volume update, removal and insertion all happen under the map's lock, so
            // concurrent callers cannot create two items for one key in between.
            lock (map)
            {
                if (cacheTimeout >= 0)
                {
                    long num = 0;
                    // Sums the allocated sizes of every item whose soft reference is still live
                    // and reports the total to the eviction map. The keys are copied to an array
                    // first so the map is not iterated while it might change.
                    foreach (string key2 in cache.KeySet().ToArray())
                    {
                        SoftReference<object> reference = cache.Get(key2);
                        if (reference?.Get() is CachedItem cachedItem)
                        {
                            num += cachedItem.GetAllocatedSize();
                        }
                    }
                    lruMap.UpdateCurrentVolume(num);
                }
                SoftReference<object> softReference = cache.Get(text);
                // With notCached or flush set, an existing entry is removed so a fresh item is
                // built and the stale one is no longer served.
                if (softReference != null && (notCached || flush))
                {
                    cache.Remove(text);
                    softReference = null;
                    Log(NOTE, null, "flushing from orig(3) cache : " + text + ", notCached : " + JString.ValueOf(notCached) + "/" + JString.ValueOf(flush) + ".");
                }
                if (softReference != null)
                {
                    if (softReference.Get() is CachedItem cachedItem2)
                    {
                        Log(NOTE, null, "taken from cache : " + text);
                        return cachedItem2;
                    }
                    // The key was present but the garbage collector cleared the soft reference, so
                    // the code falls through and rebuilds the item.
                    Log(NOTE, null, "expired from cache : " + text);
                }
                text3 = GetFullURI(base_, uri_);
                Log(NOTE, null, "considering to put into cache : " + text + ", real uri = " + text3);
                // The item is built with the negation of IsNonCacheable, and only cacheable items
                // are handed to the pool for background loading. Non-cacheable items are still
                // stored in the map unless notCached or flush is set.
                bool flag = IsNonCacheable(text3);
                CachedItem cachedItem3 = new CachedItem(text3, this, !flag);
                softReference = new SoftReference<object>(cachedItem3);
                if (!notCached && !flush)
                {
                    cache.Put(text, softReference);
                    Log(NOTE, null, "put into cache : " + text);
                }
                else
                {
                    Log(NOTE, null, "flush forbids caching : " + text + ", notCached : " + JString.ValueOf(notCached) + "/" + JString.ValueOf(flush) + ".");
                }
                if (threadPool != null && !flag)
                {
                    threadPool.Execute(cachedItem3);
                }
                return cachedItem3;
            }
        }

        /// <summary>
        /// Trailing "/", scripts, text, HTML pages, font files, and any URI containing ".php" count
        /// as non-cacheable. The test is case-insensitive and ignores surrounding whitespace.
        /// </summary>
        private bool IsNonCacheable(string requestUri)
        {
            requestUri = JString.ToLowerCase(JString.Trim(requestUri), Locale.ROOT);
            return JString.EndsWith(requestUri, "/") || JString.EndsWith(requestUri, ".js") || JString.EndsWith(requestUri, ".txt")
                || JString.EndsWith(requestUri, ".html") || JString.EndsWith(requestUri, ".htm") || JString.Contains(requestUri, ".php")
                || JString.EndsWith(requestUri, ".ttf") || JString.EndsWith(requestUri, ".otf") || JString.EndsWith(requestUri, ".woff");
        }

        /// <summary>
        /// URIs with file, data, http, https or cid schemes are returned unchanged, and so are
        /// absolute paths that exist as local files. Anything else has backslashes converted and is
        /// resolved against base_ through URL. If base_ is null or malformed, the failure is logged
        /// at trace level and the slash-converted uri is returned.
        /// </summary>
        private string GetFullURI(string base_, string uri)
        {
            if (JString.StartsWith(uri, "file:") || JString.StartsWith(uri, "data:") || JString.StartsWith(uri, "http://") || JString.StartsWith(uri, "https://") || JString.StartsWith(uri, "cid:"))
            {
                return uri;
            }
            if (JString.StartsWith(uri, "/") && new JFile(uri).Exists())
            {
                return uri;
            }
            uri = JString.Replace(uri, '\\', '/');
            try
            {
                return new URL(new URL(base_), uri).ToURI().ToString();
            }
            catch (Exception exception)
            {
                Log(TRACE, Constants.ErrorPolicy.NONE, "base is " + base_ + ", spec = " + uri + " : ");
            }
            return uri;
        }

        /// <summary>
        /// The empty data URI "data:," yields null at once. Hits in the per-instance image map are
        /// returned directly. Failed loads, unreadable items and images of unknown type return null
        /// and are not stored, so the next call for the same URI tries again.
        /// </summary>
        public CachedImage GetImage(string uri)
        {
            if (JString.Equals("data:,", uri))
            {
                return null;
            }
            CachedImage image;
            // The first call only creates the map; nothing can be stored yet, so the lookup is
            // skipped.
            if (imageCache == null)
            {
                imageCache = new HashMap<string, CachedImage>();
            }
            else
            {
                image = imageCache.Get(uri);
                if (image != null)
                {
                    return image;
                }
            }
            CachedItem item = GetItem(uri);
            if (item == null || item.NotFound(this))
            {
                return null;
            }
            try
            {
                image = new CachedImage(this, item);
                if (image.NotFound() || image.GetType().GetValueOrDefault() == CachedImage.ImageType.UNKNOWN)
                {
                    return null;
                }
                imageCache.Put(uri, image);
                return image;
            }
            catch (System.IO.IOException exception)
            {
                return null;
            }
        }

        public CachedImage CacheImage(Image img, string id)
        {
            return new CachedImage(img, id);
        }

        /// <summary>
        /// Clears the static map shared by every FileCache instance; per-instance image maps are
        /// left as they are.
        /// </summary>
        public static void ClearCache()
        {
            if (cache != null)
            {
                cache.Clear();
            }
        }

        public void SetFreeRam(bool b)
        {
            freeRam = b;
        }

        public int GetCacheSize()
        {
            return cacheSize;
        }

        /// <summary>
        /// Because the eviction map is shared, a new limit here also applies to every other
        /// instance; before the cache exists, only this instance's field changes.
        /// </summary>
        public void SetCacheSize(int cacheSize)
        {
            this.cacheSize = cacheSize;
            if (cache != null)
            {
                lock (cache)
                {
                    lruMap.SetMaximumSize(cacheSize);
                }
            }
        }

        /// <summary>
        /// Null or empty paths count as ignored. Otherwise a path is ignored when it contains any
        /// configured substring, for example "/css/print.css" contains "print.css".
        /// </summary>
        public bool IgnoreCSS(string path, short debug)
        {
            if (path == null || path.Length == 0)
            {
                return true;
            }
            if (ignoreList == null)
            {
                return false;
            }
            Iterator<object> iterator = ignoreList.Iterator();
            while (iterator.HasNext())
            {
                string item = (string)iterator.Next();
                if (JString.IndexOf(path, item) >= 0)
                {
                    Log(TRACE, Constants.ErrorPolicy.PEDANTIC, "PHRASE IGNORE : '" + path + "' matches '" + item + "' ignoring CSS.");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hands over the collected formats and resets the field, so a second call returns null
        /// until AddPageFormatFromCSS runs again.
        /// </summary>
        public HashMap<string, PageSize> GetPageFormatsFromCSS()
        {
            HashMap<string, PageSize> result = formatList;
            formatList = null;
            return result;
        }

        /// <summary>
        /// A later format with the same scope key replaces the earlier one.
        /// </summary>
        public void AddPageFormatFromCSS(PageSize format, string scope)
        {
            if (formatList == null)
            {
                formatList = new HashMap<string, PageSize>();
            }
            formatList.Put(scope, format);
        }

        /// <summary>
        /// Same hand-off as the page formats: the collected margins are returned once and the field
        /// is reset to null.
        /// </summary>
        public HashMap<string, PageMargins> GetPageMarginsFromCSS()
        {
            HashMap<string, PageMargins> result = marginList;
            marginList = null;
            return result;
        }

        public void AddPageMarginsFromCSS(PageMargins margins, string scope)
        {
            if (marginList == null)
            {
                marginList = new HashMap<string, PageMargins>();
            }
            marginList.Put(scope, margins);
        }

        public void CleanInlineResources()
        {
            if (imageCache != null)
            {
                imageCache.Clear();
            }
        }

        public string GetBasicAuthentication()
        {
            return basicAuthentication;
        }

        public void SetBasicAuthentication(string basicAuthentication)
        {
            this.basicAuthentication = basicAuthentication;
        }

        public string GetProxy()
        {
            return proxy;
        }

        public void SetProxy(string proxy)
        {
            this.proxy = proxy;
        }

        public void SetSessionID(string sessionID)
        {
            this.sessionID = sessionID;
        }

        /// <summary>
        /// Stops the pool's threads when the garbage collector finalizes this instance, in case
        /// ShutdownThreadPool was never called.
        /// </summary>
        ~FileCache()
        {
            ShutdownThreadPool();
        }

        public LengthFactory GetLengthFactory()
        {
            return lengthFactory;
        }
    }
}
