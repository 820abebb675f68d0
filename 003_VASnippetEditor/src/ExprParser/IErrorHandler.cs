/*
 * Callback contract for reporting a parse error along with its offending Token.
 */
using static ExprParser.Expression;

namespace ExprParser
{
    public interface IErrorHandler
    {
        void OnError(string message, Token token);
    }
}
