/*
 * Exposes the severity codes ERROR and WARNING as read-only static properties.
 */
namespace RallaLix
{
    public partial class StatusMessage
    {
        public static int ERROR => 2;

        public static int WARNING => 1;
    }
}
