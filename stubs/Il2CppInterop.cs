// Stand-in for the interop layer (Il2CppInterop, Il2CppSystem): every game object has a native
// pointer and can be cast; the game's collections hand on to .NET's.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        static long last;
        public IntPtr Pointer { get; } = new(Interlocked.Increment(ref last));
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Type Of<T>() => typeof(T);
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> { }

    public struct KeyValuePair<TKey, TValue>
    {
        public TKey Key;
        public TValue Value;
        public static implicit operator KeyValuePair<TKey, TValue>(System.Collections.Generic.KeyValuePair<TKey, TValue> p)
            => new() { Key = p.Key, Value = p.Value };
    }
}
