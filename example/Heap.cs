// The example's and the tests' set-up: blocks on the module's heap and list handles on them.

internal static unsafe class Heap
{
    /// <summary>A zeroed block on the module's heap, where everything it is handed must live.</summary>
    internal static T* New<T>(int bytes) where T : unmanaged
    {
        byte* p = (byte*)Module1.@new((uint)bytes);
        for (int k = 0; k < bytes; k++) {
            p[k] = 0;
        }
        return (T*)p;
    }

    /// <summary>A list handle on a new empty block.</summary>
    internal static T* List<T>() where T : unmanaged
    {
        T* h = New<T>(8);
        *(QListData.Data**)h = QListData.NewBlock();
        return h;
    }

    /// <summary>A second holder of h's block, as QList's copy constructor makes it.</summary>
    internal static T* Share<T>(T* h) where T : unmanaged
    {
        T* other = New<T>(8);
        *(QListData.Data**)other = *(QListData.Data**)h;
        ++*(int*)*(int*)h;
        return other;
    }
}
