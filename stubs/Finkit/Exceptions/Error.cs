// Stand-in for the outside shared library's error helper (Finkit.ManicTime.Shared.Exceptions).
using System;

namespace Finkit.ManicTime.Shared.Exceptions
{
    public static class Error
    {
        public static Exception From(string message) => new InvalidOperationException(message);
    }
}
