/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace VoiceNotes
{
    public class LocalizedStrings
    {
        public LocalizedStrings()
        {
        }
    }
}
