/*
 * Application exception that carries only a message; GetItemType throws it.
 */
using System;

namespace Dorleno
{
    public class DorlenoException : Exception
    {
        public DorlenoException(string message) : base(message)
        {
        }
    }
}
