using System;
using System.Collections;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Pdf.Cos;

namespace RallaLix.Engine.Pdf.Cos {
    /// <summary>
    /// Identifies a single indirect object in a COS document by its object number and generation
    /// number.
    /// </summary>
    public sealed class COSObjectKey : Comparable<COSObjectKey>
    {
        private readonly long number;
        private readonly int generation;

        /// <summary>Constructs a new instance with the given object number and generation number.</summary>
        public COSObjectKey(long number, int generation)
        {
            this.number = number;
            this.generation = generation;
        }

        /// <returns>The object number of this key.</returns>
        public long GetNumber()
        {
            return number;
        }

        /// <returns>The generation number of this key.</returns>
        public int GetGeneration()
        {
            return generation;
        }

        public override bool Equals(object other)
        {
            if (!(other is COSObjectKey))
            {
                return false;
            }
            COSObjectKey key = (COSObjectKey)other;
            return key.number == number && key.generation == generation;
        }

        public override int GetHashCode()
        {
            // Truncation to int may wrap for large object numbers; equal keys still hash equally.
            return (int)(number * 31 + generation);
        }

        public int CompareTo(COSObjectKey other)
        {
            if (number != other.number)
            {
                return JLong.Compare(number, other.number);
            }
            return JInteger.Compare(generation, other.generation);
        }

        public override string ToString()
        {
            // Produces the reference syntax, e.g. object 12 generation 0 gives "12 0 R".
            return JLong.ToString(number) + " " + JInteger.ToString(generation) + " R";
        }
    }

    /// <summary>
    /// A COS stream: a dictionary plus an byte payload that may be Flate-encoded, ASCII-85, etc.
    /// </summary>
    public class COSStream : COSDictionary
    {
        /// <summary>Raw (still filter-encoded) bytes of this stream.</summary>
        private sbyte[] data;

        /// <summary>Cached output of <see cref="GetDecodedBytes"/>. Reset by <see cref="SetRawData"/>.</summary>
        private volatile sbyte[] decodeResult;

        /// <summary>Creates a new stream with no dictionary entries and an empty payload.</summary>
        public COSStream()
        {
            data = new sbyte[0];
        }

        /// <summary>Copy constructor. Shares the dictionary entries from <paramref name="dictionary"/>.</summary>
        public COSStream(COSDictionary dictionary) : base(dictionary)
        {
            data = new sbyte[0];
        }

        /// <summary>
        /// Sets the raw, still-encoded bytes. The previously cached decoded payload (if any) is
        /// discarded and the dictionary's <c>Length</c> entry is updated.
        /// </summary>
        public virtual void SetRawData(sbyte[] rawData)
        {
            // The input is cloned, so later changes by the caller do not alter the stream; null
            // becomes an empty payload.
            this.data = rawData != null ? (sbyte[])rawData.Clone() : new sbyte[0];
            // Clearing the cache here keeps the decoded result from going stale after new raw data
            // is set.
            this.decodeResult = null;
            // Length always tracks the stored encoded size, not the decoded size.
            SetInt("Length", this.data.Length);
        }

        /// <summary>
        /// Returns a copy of the raw, still-encoded bytes of the stream.
        /// </summary>
        public virtual sbyte[] GetRawData()
        {
            return (sbyte[])data.Clone();
        }

        public override bool Equals(object other)
        {
            return other is COSStream && base.Equals(other)
                && RallaLix.Java.Util.Arrays.Equals(data, ((COSStream)other).data);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() * 31 + RallaLix.Java.Util.Arrays.GetHashCode(data);
        }

        /// <summary>
        /// Returns the filter-decoded payload of the stream, cached for the lifetime of this object
        /// (or until <see cref="SetRawData"/> invalidates it).
        /// </summary>
        public virtual sbyte[] GetDecodedBytes()
        {
            if (decodeResult != null)
            {
                // The cached array is returned directly, not copied, so a caller that mutates it
                // changes what later callers see.
                return decodeResult;
            }
            List<COSName> filterList = GetFilterNames();
            // Parameters are padded to the filter count so that Get(i) below never runs past the
            // end.
            List<COSDictionary> decodeParams = GetFilterParameters(filterList.Size());

            // Decoding starts from the field itself; a filter must not write into its input array.
            sbyte[] current = data;
            for (int i = 0; i < filterList.Size(); i++)
            {
                Filter.Filter filter = Filter.FilterFactory.Get(filterList.Get(i));
                // A missing filter leaves the partly decoded bytes cached as the result, so
                // callers that need full decoding should check IsFullyDecodable first.
                if (filter == null)
                {
                    // Unsupported filter — stop with whatever has been decoded so far.
                    break;
                }
                // Filters are applied in list order, so the first named filter is undone first.
                current = filter.Decode(current, decodeParams.Get(i), this);
            }
            this.decodeResult = current;
            return decodeResult;
        }

        /// <summary>
        /// Hook for the renderer/conversion code to refuse streams that contain unsupported filters.
        /// Returns <c>true</c> when every filter in the chain has a working
        /// {@link Filter} implementation registered.
        /// </summary>
        public virtual bool IsFullyDecodable()
        {
            foreach (COSName name in GetFilterNames())
            {
                if (!Filter.FilterFactory.IsSupported(name))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the ordered list of filter names attached to this stream. Resolves a single name
        /// against the {@code /Filter} entry as well as arrays of names.
        /// </summary>
        public virtual List<COSName> GetFilterNames()
        {
            List<COSName> names = new ArrayList<COSName>();
            COSBase filter = GetDictionaryObject(COSName.FILTER);
            if (filter is COSName)
            {
                names.Add((COSName)filter);
            }
            else if (filter is COSArray)
            {
                foreach (COSBase item in (COSArray)filter)
                {
                    COSBase resolved = item.Resolve();
                    // Array entries that do not resolve to names are skipped silently, which can
                    // shift later filters out of line with their DecodeParms entries.
                    if (resolved is COSName)
                    {
                        names.Add((COSName)resolved);
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// Returns the {@code /DecodeParms} entries normalized to one {@link COSDictionary} per
        /// filter, padded with empty dictionaries when the source array is shorter than the filter
        /// list.
        /// </summary>
        private List<COSDictionary> GetFilterParameters(int size)
        {
            List<COSDictionary> parameters = new ArrayList<COSDictionary>();
            COSBase decodeParms = GetDictionaryObject(COSName.DECODE_PARMS);
            if (decodeParms is COSDictionary)
            {
                // A single dictionary applies only to the first filter; the remaining filters get
                // empty dictionaries.
                parameters.Add((COSDictionary)decodeParms);
            }
            else if (decodeParms is COSArray)
            {
                foreach (COSBase item in (COSArray)decodeParms)
                {
                    COSBase resolved = item.Resolve();
                    // Non-dictionary entries such as null become empty dictionaries so positions
                    // stay aligned with the filters.
                    parameters.Add(resolved is COSDictionary ? (COSDictionary)resolved : new COSDictionary());
                }
            }
            while (parameters.Size() < size)
            {
                parameters.Add(new COSDictionary());
            }
            return parameters;
        }

        /// <summary>
        /// Convenience wrapper around <see cref="GetDecodedBytes"/> that materialises the decoded
        /// bytes into a fresh <see cref="ByteArrayOutputStream"/>, useful to bridges that expect a
        /// byte sink rather than a resolved array.
        /// </summary>
        public virtual sbyte[] ToByteArray()
        {
            ByteArrayOutputStream bout = new ByteArrayOutputStream();
            bout.Write(GetDecodedBytes());
            return bout.ToByteArray();
        }

        public override T Accept<T>(ICOSVisitor<T> visitor)
        {
            return visitor.VisitFromStream(this);
        }

        public override string ToString()
        {
            return "COSStream{" + base.ToString() + ", " + data.Length + " bytes}";
        }
    }
}
