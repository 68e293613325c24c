using System;

namespace RallaLix.Java.Nio
{
    /*
     * Минимальный API java.nio (только фактически вызываемый pd4ml), реализованный через .NET, чтобы код pd4ml компилировался.
     */
    public sealed class ByteOrder
    {
        private readonly string _name;

        /// <summary>
        /// Only the two static instances exist, so comparison by reference is enough.
        /// </summary>
        private ByteOrder(string name) { _name = name; }

        public static readonly ByteOrder BIG_ENDIAN = new ByteOrder("BIG_ENDIAN");

        public static readonly ByteOrder LITTLE_ENDIAN = new ByteOrder("LITTLE_ENDIAN");

        /// <summary>
        /// Reports the byte order of the host process.
        /// </summary>
        public static ByteOrder NativeOrder() => BitConverter.IsLittleEndian ? LITTLE_ENDIAN : BIG_ENDIAN;

        public override string ToString() => _name;
    }
}
