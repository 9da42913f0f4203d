// Stand-in for the C runtime and C++/CLI support that the host program links: operator new and
// delete, qFree's heap, memmove_s, _msize, the gcroot slot HandleSlot and the empty std tag types.
// The heap is one region mapped below 2 GiB with libc mmap, so every block fits a 4-byte slot.

internal unsafe partial class Module1
{
    /// <summary>
    /// Number of heap blocks handed out by @new and not yet given back through delete or qFree.
    /// </summary>
    internal static int LiveBlocks;

    private const int HeapBase = 0x10000000;
    private const int HeapSize = 64 << 20;
    private static int heapTop = (int)MapHeap();
    private static int freeBlocks;

    [System.Runtime.InteropServices.DllImport("libc")]
    private static extern System.IntPtr memmove(System.IntPtr dest, System.IntPtr src, System.UIntPtr count);

    [System.Runtime.InteropServices.DllImport("libc")]
    private static extern System.IntPtr mmap(System.IntPtr addr, System.UIntPtr length, int prot, int flags, int fd, System.IntPtr offset);

    /// <summary>
    /// Maps the heap region read-write at HeapBase (PROT_READ | PROT_WRITE; MAP_PRIVATE |
    /// MAP_ANONYMOUS | MAP_FIXED_NOREPLACE) and returns its start.
    /// </summary>
    private static System.IntPtr MapHeap()
    {
        System.IntPtr start = mmap(new System.IntPtr(HeapBase), new System.UIntPtr((uint)HeapSize), 3, 0x02 | 0x20 | 0x100000, -1, System.IntPtr.Zero);
        if (start != new System.IntPtr(HeapBase)) {
            throw new System.OutOfMemoryException("cannot map the heap at 0x" + HeapBase.ToString("x"));
        }
        return start;
    }

    /// <summary>
    /// operator new: a block of size bytes, 8-aligned, behind an 8-byte header that holds its
    /// capacity at -8 and its size at -4. A freed block of enough capacity is taken first.
    /// </summary>
    internal static void* @new(uint size)
    {
        int need = ((int)size + 7) & ~7;
        int prev = 0;
        int block = freeBlocks;
        while (block != 0 && *(int*)(block - 8) < need) {
            prev = block;
            block = *(int*)block;
        }
        if (block == 0) {
            if (heapTop + need + 8 > HeapBase + HeapSize) {
                throw new System.OutOfMemoryException();
            }
            block = heapTop + 8;
            heapTop = block + need;
            *(int*)(block - 8) = need;
        }
        else if (prev == 0) {
            freeBlocks = *(int*)block;
        }
        else {
            *(int*)prev = *(int*)block;
        }
        *(int*)(block - 4) = (int)size;
        LiveBlocks++;
        return (void*)block;
    }

    /// <summary>
    /// operator delete: gives the block back to the heap; null is ignored.
    /// </summary>
    internal static void delete(void* p)
    {
        qFree(p);
    }

    /// <summary>
    /// Placement delete: the memory belongs to the caller, so nothing is freed.
    /// </summary>
    internal static void delete(void* p, void* place)
    {
    }

    /// <summary>
    /// Puts the block at the head of the free list, linked through its first 4 bytes.
    /// </summary>
    internal static void qFree(void* p)
    {
        if ((int)p != 0) {
            *(int*)((int)p) = freeBlocks;
            freeBlocks = (int)p;
            LiveBlocks--;
        }
    }

    /// <summary>
    /// The size that @new was asked for when it returned the block p.
    /// </summary>
    internal static uint _msize(void* p)
    {
        return (uint)*(int*)((int)p - 4);
    }

    /// <summary>
    /// Copies count bytes from src to dest as if through a temporary buffer, so the two may
    /// overlap. Returns 0, or ERANGE (34) without copying when count exceeds destSize.
    /// </summary>
    internal static int memmove_s(void* dest, uint destSize, void* src, uint count)
    {
        if (count > destSize) {
            return 34;
        }
        memmove(new System.IntPtr((int)dest), new System.IntPtr((int)src), new System.UIntPtr(count));
        return 0;
    }
}

/// <summary>
/// A gcroot: one 4-byte slot that holds a GCHandle's value.
/// </summary>
internal struct HandleSlot
{
    internal int handle;
}

namespace std
{
    internal struct RangeCopyAllocator { }

    internal struct HandleSlotAllocator { }

    internal struct forward_iterator_tag { }

    internal struct _Nonscalar_ptr_iterator_tag { }

    internal struct _Range_checked_iterator_tag { }
}
