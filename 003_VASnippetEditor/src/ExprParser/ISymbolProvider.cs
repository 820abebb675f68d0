/*
 * Resolves variable names to values, and function names plus arguments to callable delegates.
 */
using System;
using System.Collections.Generic;

namespace ExprParser
{
    public interface ISymbolProvider
    {
        bool GetVariable(string name, out object obj);

        bool GetFunction(string name, List<object> args,
            out Func<List<object>, object> fnc);
    }
}
