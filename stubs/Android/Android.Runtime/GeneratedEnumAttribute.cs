// Stands in for Android.Runtime.GeneratedEnumAttribute (Mono.Android): marks a parameter whose enum was
// generated from Java int constants.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
