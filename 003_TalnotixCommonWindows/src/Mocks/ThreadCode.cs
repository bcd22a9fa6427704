/*
 * Internal delegate for a callback that takes one string and returns nothing.
 */
using System;

namespace Talnotix.Common.Windows.Mocks
{
    internal delegate void ThreadCode(String data);
}
