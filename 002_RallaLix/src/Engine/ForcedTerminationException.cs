/*
 * This type carries no message or state; only its type distinguishes it from other IOExceptions.
 */
using System.IO;

namespace RallaLix.Engine;

public class ForcedTerminationException : IOException
{
}
