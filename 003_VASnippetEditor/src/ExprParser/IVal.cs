/*
 * Contract for any object that exposes a single read-only Value.
 */
namespace ExprParser
{
    public interface IVal
    {
        object Value { get; }
    }
}
