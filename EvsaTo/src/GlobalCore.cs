/*
 * Shared constants: a separator character and a byte-count limit.
 */
namespace EvsaTo
{
    public static class GlobalCore
    {
        public const char TagSplitCharacter = '|';
        public const long MaxSubmissionBytes = 32768000;
    }
}
