/*
 * Named-function evaluation contract whose return value signals success, with the result or error
 * message passed out.
 */
using System.Collections.Generic;

namespace ExprParser
{
    public interface IEvaluator
    {
        bool Evaluate(string name, List<object> args, out object result,
                      out string error);
    }
}
