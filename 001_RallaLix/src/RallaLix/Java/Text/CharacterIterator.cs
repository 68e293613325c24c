namespace RallaLix.Java.Text;

/// <summary>
/// Marker for <c>java.text.CharacterIterator</c>; callers only pass iterators through.
/// </summary>
public interface CharacterIterator
{
}
