/*
 * Holds a fixed table of warning and error messages keyed by id. GetMessage hands out a copy of a
 * table entry with caller-supplied details, and AddUniqueMessage keeps a list free of repeated
 * ids.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
namespace RallaLix.Engine
{
    public class StatusMessage
    {
        public const int WARNING = 1;
        public const int ERROR = 2;
        /// <summary>
        /// Each entry's id equals its index, which GetMessage relies on when it indexes by id; ids
        /// 0, 1 and 7 are warnings, the rest errors.
        /// </summary>
        public static readonly StatusMessage[] messages = new StatusMessage[] { new StatusMessage(StatusMessage.WARNING, 0, Res.bie), new StatusMessage(StatusMessage.WARNING, 1, Res.big), new StatusMessage(StatusMessage.ERROR, 2, Res.bif), new StatusMessage(StatusMessage.ERROR, 3, Res.bih), new StatusMessage(StatusMessage.ERROR, 4, Res.bii), new StatusMessage(StatusMessage.ERROR, 5, Res.bij), new StatusMessage(StatusMessage.ERROR, 6, Res.bik), new StatusMessage(StatusMessage.WARNING, 7, Res.bil), new StatusMessage(StatusMessage.ERROR, 8, Res.bim), new StatusMessage(StatusMessage.ERROR, 9, Res.bin) };
        private int type;
        private int id;
        private string message;
        private string details;

        /// <summary>Obtains a message of specified ID</summary>
        /// <param name="id">int</param>
        /// <param name="details">String</param>
        /// <returns>StatusMessage</returns>
        public static StatusMessage GetMessage(int id, string details)
        {
            // Ids of 10 or more, past the last entry, yield null instead of a message.
            if (id >= messages.Length)
            {
                return null;
            }

            // Copies the template so that setting details never alters the shared entry in
            // messages.
            StatusMessage message = (StatusMessage)messages[id].Clone();
            message.SetDetails(details);
            return message;
        }

        public static bool AddUniqueMessage(Vector<StatusMessage> statusMessages,
                                            StatusMessage message)
        {
            Iterator<StatusMessage> iter = statusMessages.Iterator();
            while (iter.HasNext())
            {
                // Only ids are compared, so a second message with the same id but different
                // details is rejected and the earlier one stays.
                if (iter.Next().id == message.id)
                {
                    return false;
                }
            }
            statusMessages.Add(message);
            return true;
        }

        public StatusMessage(int type, int id, string message)
        {
            this.type = type;
            this.id = id;
            this.message = message;
        }

        /// <summary>
        /// The copy carries type, id and message text but not details.
        /// </summary>
        public virtual object Clone()
        {
            return new StatusMessage(this.type, this.id, this.message);
        }

        public virtual string GetDetails()
        {
            return details;
        }

        public virtual void SetDetails(string details)
        {
            this.details = details;
        }

        public virtual bool IsError()
        {
            return this.type == ERROR;
        }

        public virtual bool IsWarning()
        {
            return this.type == WARNING;
        }

        public virtual string GetMessage()
        {
            return message;
        }
    }
}
