/*
 * Marks properties only; it holds no data, so its presence alone carries meaning.
 */
using System;

namespace Shared
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CacheablePropertyAttribute : Attribute
    {
    }
}
