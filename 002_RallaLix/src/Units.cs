/*
 * Mirrors the engine's Units enum as a class with one instance per enum value, built once in the
 * static constructor and kept in a dictionary keyed by that value. Map, ValueOf, Values and the
 * MM, PT and PX properties all read that dictionary, so callers get the shared instance and
 * reference comparison works. Names and text come from the wrapped enum value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using RallaLix;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Security.Cert;
using RallaLix.Java.Util;

namespace RallaLix
{
    public partial class Units
    {
        internal readonly RallaLix.Engine.Dimensions.Units _wrapped;

        private static readonly Dictionary<RallaLix.Engine.Dimensions.Units, Units> UNITS;

        private Units(RallaLix.Engine.Dimensions.Units wrapped)
        {
            _wrapped = wrapped;
        }

        static Units()
        {
            UNITS = new Dictionary<RallaLix.Engine.Dimensions.Units, Units>();

            foreach (RallaLix.Engine.Dimensions.Units currentUnit in Enum.GetValues<RallaLix.Engine.Dimensions.Units>())
            {
                // Indexer assignment rather than Add, so enum members sharing a numeric value
                // overwrite instead of throwing.
                UNITS[currentUnit] = new Units(currentUnit);
            }
        }

        internal static Units Map(RallaLix.Engine.Dimensions.Units enumValue)
        {
            return UNITS[enumValue];
        }

        internal static Units? Map(RallaLix.Engine.Dimensions.Units? enumValue)
        {
            return enumValue.HasValue ? UNITS[enumValue.Value] : null;
        }

        public static Units ValueOf(string name)
        {
            // TryParse also accepts numeric strings such as "7" that name no member; IsDefined
            // rejects those, so only declared names or the numbers of declared members pass.
            if (!Enum.TryParse(name, out RallaLix.Engine.Dimensions.Units result) || !Enum.IsDefined(result))
            {
                throw new ArgumentException("The given enum constant does not exist: " + name);
            }

            return UNITS[result];
        }

        public static Units[] Values()
        {
            return Enum.GetValues<RallaLix.Engine.Dimensions.Units>().Select(x => UNITS[x]).ToArray();
        }

        public static Units MM { get { return UNITS[RallaLix.Engine.Dimensions.Units.MM]; } }

        public static Units PT { get { return UNITS[RallaLix.Engine.Dimensions.Units.PT]; } }

        public static Units PX { get { return UNITS[RallaLix.Engine.Dimensions.Units.PX]; } }

        public string EnumName => _wrapped.ToString();

        public override string ToString() => _wrapped.ToString();
    }
}
