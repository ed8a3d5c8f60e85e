// Stands in for Java.Util.UUID (Mono.Android): parsed from and written as the lower-case 8-4-4-4-12 text.
using System;

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid value;

        private UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string name)
        {
            // Java throws IllegalArgumentException on malformed text; Guid.Parse throws FormatException.
            return new UUID(Guid.ParseExact(name, "D"));
        }

        public override string ToString() => value.ToString("D");

        public override bool Equals(object obj) => obj is UUID other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();
    }
}
