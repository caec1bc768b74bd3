/*
 * Carries a parse error from the serializer, with the line number already formatted into its
 * message.
 */
namespace SourceUtils.Serializer;

public class VdfSerializerException : Exception
{
    public VdfSerializerException(string message) : base(message)
    {
    }
}
