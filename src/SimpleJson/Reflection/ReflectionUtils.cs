/*
 * Delegate types for reading a value from an object and writing one to it.
 */
using System.Reflection.Emit;

namespace SimpleJson.Reflection
{
    public delegate object GetHandler(object source);
    public delegate void SetHandler(object source, object value);
}
