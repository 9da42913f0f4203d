// Stand-in for the Qt 4 parts that the module calls: QBasicAtomicInt, QListData and the QList
// handles, QMapData and the QMap handles, QString, and the QWidget / QEvent calls of the dialog.
// Blocks keep Qt 4's 32-bit layouts and live on the low heap of CRuntime.cs; pointers handed in
// are read through their low 32 bits, as the module reads them.

/// <summary>
/// Qt's atomic int: the 4-byte count at +0 of a shared block.
/// </summary>
internal struct QBasicAtomicInt
{
    internal int _q_value;
}

/// <summary>
/// The untyped part of QList: one pointer to its shared block.
/// </summary>
internal unsafe struct QListData
{
    internal Data* d;

    /// <summary>
    /// A list block: ref +0, alloc +4, begin +8, end +12, sharable +16, then 4-byte slots from +20,
    /// with one spare slot past alloc.
    /// </summary>
    internal struct Data { }

    /// <summary>
    /// A new empty, unshared list block.
    /// </summary>
    internal static Data* NewBlock()
    {
        Data* d = (Data*)Module1.@new(24u);
        *(int*)((int)d) = 1;
        *(int*)((int)d + 4) = 0;
        *(int*)((int)d + 8) = 0;
        *(int*)((int)d + 12) = 0;
        *(int*)((int)d + 16) = 1;
        return d;
    }
}

internal unsafe struct StarListHandle
{
    internal QListData.Data* d;

    /// <summary>A 4-byte list slot that holds a grabber.StarsTisch pointer.</summary>
    internal struct Node { }
}

internal unsafe struct IntHandle
{
    internal QListData.Data* d;

    /// <summary>A 4-byte iterator: the address of its list slot.</summary>
    internal struct iterator
    {
        internal int i;
    }
}

internal unsafe struct ListOwnerHandle
{
    internal QListData.Data* d;
}

internal unsafe struct BufferHandle
{
    internal QListData.Data* d;
}

internal unsafe struct TableHandle
{
    internal QListData.Data* d;
}

internal unsafe struct NodeListHandle
{
    internal QListData.Data* d;

    /// <summary>A 4-byte list slot that holds a pointer to a heap-held element.</summary>
    internal struct Node { }
}

internal unsafe struct ContainerHandle
{
    internal QListData.Data* d;
}

internal unsafe struct SequenceHandle
{
    internal QListData.Data* d;
}

/// <summary>
/// A QMap header. It begins as a Node does, so the header ends the level-0 chain: forward points
/// at the link held at +8.
/// </summary>
internal unsafe struct QMapData
{
    internal Node** forward;

    /// <summary>
    /// A map node: its payload (key, value) lies in front of it, forward points at its link at +8.
    /// </summary>
    internal struct Node
    {
        internal Node** forward;
    }

    /// <summary>
    /// A new empty map header, linked to itself.
    /// </summary>
    internal static QMapData* NewHeader()
    {
        QMapData* d = (QMapData*)Module1.@new(16u);
        *(Node***)((int)d) = (Node**)((int)d + 8);
        *(Node**)((int)d + 8) = (Node*)d;
        return d;
    }
}

internal unsafe struct StringMapHandle
{
    internal QMapData* d;
}

internal unsafe struct IntMapHandle
{
    internal QMapData* d;
}

/// <summary>
/// A 4-byte QString: the address of its shared data, ref +0, length +4, UTF-16 characters from +8.
/// </summary>
internal unsafe struct QString
{
    internal int d;

    /// <summary>
    /// A QString that holds text alone, with ref 1.
    /// </summary>
    internal static QString FromText(string text)
    {
        QString s;
        s.d = (int)Module1.@new((uint)(8 + 2 * text.Length));
        *(int*)s.d = 1;
        *(int*)(s.d + 4) = text.Length;
        for (int k = 0; k < text.Length; k++) {
            *(char*)(s.d + 8 + 2 * k) = text[k];
        }
        return s;
    }

    public override string ToString()
    {
        return new string((char*)(d + 8), 0, *(int*)(d + 4));
    }
}

/// <summary>A map payload of two QStrings: key +0, value +4.</summary>
internal struct StringPairNode { }

/// <summary>A map payload of a QString key at +0 and an int at +4.</summary>
internal struct KeyIntNode { }

/// <summary>
/// A check box: the int at +0 is 1 while it is checked.
/// </summary>
internal struct QWidget { }

/// <summary>
/// An event: the int at +0 is 1 while it is accepted.
/// </summary>
internal struct QEvent { }

internal struct QMouseEvent { }

internal unsafe partial class Module1
{
    /// <summary>
    /// QBasicAtomicInt::deref: decrements the count and reports whether it is still not 0.
    /// </summary>
    internal static bool Deref(QBasicAtomicInt* a)
    {
        return --*(int*)((int)a) != 0;
    }

    /// <summary>
    /// QBasicAtomicInt::operator==: whether the count equals v.
    /// </summary>
    internal static bool AtomicEquals(QBasicAtomicInt* a, int v)
    {
        return *(int*)((int)a) == v;
    }

    /// <summary>
    /// Whether the block's ref differs from v; with 1, whether another holder shares it.
    /// </summary>
    internal static bool RefNotEquals(QListData.Data* d, int v)
    {
        return *(int*)((int)d) != v;
    }

    /// <summary>
    /// QListData::begin: the address of the first used slot.
    /// </summary>
    internal static void** ListBegin(QListData* c)
    {
        int d = *(int*)((int)c);
        return (void**)(d + 20 + 4 * *(int*)(d + 8));
    }

    /// <summary>
    /// QListData::end: the address just past the last used slot.
    /// </summary>
    internal static void** ListEnd(QListData* c)
    {
        int d = *(int*)((int)c);
        return (void**)(d + 20 + 4 * *(int*)(d + 12));
    }

    /// <summary>
    /// QListData::detach2: the handle gets a fresh copy of its block (header and slots) with ref 1,
    /// and the old block, its ref untouched, is returned.
    /// </summary>
    internal static QListData.Data* ListDetach(QListData* c)
    {
        int old = *(int*)((int)c);
        int alloc = *(int*)(old + 4);
        int copy = (int)@new((uint)(24 + 4 * alloc));
        memmove_s((void*)copy, (uint)(24 + 4 * alloc), (void*)old, (uint)(20 + 4 * *(int*)(old + 12)));
        *(int*)copy = 1;
        *(QListData.Data**)((int)c) = (QListData.Data*)copy;
        return (QListData.Data*)old;
    }

    /// <summary>
    /// QListData::append: grows a full block (which the handle must hold alone) and returns the
    /// address of the new last slot.
    /// </summary>
    internal static void** ListAppend(QListData* c)
    {
        int d = *(int*)((int)c);
        int alloc = *(int*)(d + 4);
        if (*(int*)(d + 12) == alloc) {
            alloc = alloc * 2 + 4;
            int grown = (int)@new((uint)(24 + 4 * alloc));
            memmove_s((void*)grown, (uint)(24 + 4 * alloc), (void*)d, (uint)(20 + 4 * *(int*)(d + 12)));
            *(int*)(grown + 4) = alloc;
            qFree((void*)d);
            *(QListData.Data**)((int)c) = (QListData.Data*)grown;
            d = grown;
        }
        return (void**)(d + 20 + 4 * (*(int*)(d + 12))++);
    }

    /// <summary>
    /// QListData::size.
    /// </summary>
    internal static int ListSize(QListData* c)
    {
        int d = *(int*)((int)c);
        return *(int*)(d + 12) - *(int*)(d + 8);
    }

    /// <summary>
    /// QListData::at: the address of slot i.
    /// </summary>
    internal static void** ListAt(QListData* c, int i)
    {
        int d = *(int*)((int)c);
        return (void**)(d + 20 + 4 * (*(int*)(d + 8) + i));
    }

    /// <summary>
    /// QListData::remove: drops slot i and moves the later slots down by one.
    /// </summary>
    internal static void ListRemove(QListData* c, int i)
    {
        int d = *(int*)((int)c);
        int slot = (int)ListAt(c, i);
        int end = (int)ListEnd(c);
        memmove_s((void*)slot, (uint)(end - slot), (void*)(slot + 4), (uint)(end - slot - 4));
        *(int*)(d + 12) -= 1;
    }

    /// <summary>
    /// QListData::erase: removes the element whose slot lies at pos and returns the address of the
    /// slot now at that place.
    /// </summary>
    internal static int ListErase(QListData* c, int pos)
    {
        ListRemove(c, (pos - (int)ListBegin(c)) / 4);
        return pos;
    }

    /// <summary>
    /// QList::detach: gives the handle its own block when another holder shares it.
    /// </summary>
    internal static void DetachIfShared(IntHandle* c)
    {
        if (RefNotEquals(*(QListData.Data**)((int)c), 1)) {
            DetachListHandle(c);
        }
    }

    /// <summary>
    /// QList::node_copy: each slot in [from, to) gets a new heap copy of the element that the slot
    /// at the same place from src points to.
    /// </summary>
    internal static void NodeCopy(NodeListHandle* c, NodeListHandle.Node* from, NodeListHandle.Node* to, NodeListHandle.Node* src)
    {
        for (int slot = (int)from, source = (int)src; slot != (int)to; slot += 4, source += 4) {
            void* element = (void*)*(int*)source;
            uint size = _msize(element);
            void* copy = @new(size);
            memmove_s(copy, size, element, size);
            *(int*)slot = (int)copy;
        }
    }

    /// <summary>
    /// QMap::findNode: the node whose key equals key, else the map's header.
    /// </summary>
    internal static QMapData.Node* FindNode(StringMapHandle* map, QString* key)
    {
        int d = *(int*)((int)map);
        string text = ((QString*)(int)key)->ToString();
        for (int node = *(int*)(d + 8); node != d; node = *(int*)(node + 8)) {
            if (((QString*)(node - 8))->ToString() == text) {
                return (QMapData.Node*)node;
            }
        }
        return (QMapData.Node*)d;
    }

    /// <summary>
    /// QMapData::node_create: a node behind payload bytes, linked after update[0] on level 0.
    /// </summary>
    internal static QMapData.Node* NodeCreate(QMapData* d, QMapData.Node** update, uint payload)
    {
        int node = (int)@new(payload + 16u) + (int)payload;
        int before = *(int*)((int)update);
        *(QMapData.Node***)node = (QMapData.Node**)(node + 8);
        *(QMapData.Node**)(node + 8) = (QMapData.Node*)*(int*)(before + 8);
        *(QMapData.Node**)(before + 8) = (QMapData.Node*)node;
        return (QMapData.Node*)node;
    }

    /// <summary>
    /// QMapData::continueFreeData: frees every node's block (payload bytes in front of the node)
    /// and then the header.
    /// </summary>
    internal static void FreeMapData(QMapData* d, uint payload)
    {
        int node = *(int*)((int)d + 8);
        while (node != (int)d) {
            int next = *(int*)(node + 8);
            qFree((void*)(node - (int)payload));
            node = next;
        }
        qFree((void*)(int)d);
    }

    /// <summary>
    /// QString's copy constructor: s shares other's data, whose ref goes up by one.
    /// </summary>
    internal static void CopyString(QString* s, QString* other)
    {
        int data = *(int*)((int)other);
        *(int*)((int)s) = data;
        ++*(int*)data;
    }

    /// <summary>
    /// QString's destructor: drops one ref and frees the data with the last.
    /// </summary>
    internal static void DestroyString(QString* s)
    {
        int data = *(int*)((int)s);
        if (--*(int*)data == 0) {
            qFree((void*)data);
        }
    }

    /// <summary>
    /// QAbstractButton::isChecked.
    /// </summary>
    internal static bool IsChecked(QWidget* box)
    {
        return *(int*)((int)box) != 0;
    }

    /// <summary>
    /// QEvent::ignore: clears the accepted flag, so the event goes on to the parent widget.
    /// </summary>
    internal static void IgnoreEvent(QEvent* e)
    {
        *(int*)((int)e) = 0;
    }
}
