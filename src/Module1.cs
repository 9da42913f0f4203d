using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    /// <summary>
    /// Returns true when the node pointer that FindNode gives for the key differs from the pointer-sized
    /// value held in the handle's first word. Both sides are compared as 32-bit ints.
    /// </summary>
    internal static bool ContainsKey(StringMapHandle* c, QString* key)
    {
        return (int)FindNode(c, key) != *(int*)c;
    }

    /// <summary>
    /// Walks the map's level-0 forward chain from the header's first link until the chain comes
    /// back to the header itself. Each node's payload is passed to DestroyString, and the header is then
    /// handed to FreeMapData with 8, the payload size.
    /// </summary>
    internal static void ClearStringMap(StringMapHandle* c, QMapData* d)
    {
        QMapData.Node* node = d->forward[0];
        while (node != (QMapData.Node*)d) {
            // The next link is read before the current node is handed to DestroyString, so the walk never
            // reads a link out of a node that has already been processed.
            QMapData.Node* current = node;
            node = node->forward[0];
            // The payload sits 8 bytes before the node pointer and holds two 4-byte strings, the
            // key at +0 and the value at +4. For example, a node at 0x1008 gives a key at 0x1000
            // and a value at 0x1004.
            StringPairNode* pair = (StringPairNode*)((int)current - 8);
            DestroyString((QString*)pair);
            DestroyString((QString*)((int)pair + 4));
        }
        FreeMapData(d, 8u);
    }

    /// <summary>
    /// Same walk as ClearStringMap. Here the payload is a string key at node-8 followed by a plain
    /// int, so only the key goes to DestroyString and the int needs no cleanup.
    /// </summary>
    internal static void ClearKeyMap(IntMapHandle* c, QMapData* d)
    {
        QMapData.Node* node = d->forward[0];
        while (node != (QMapData.Node*)d) {
            QMapData.Node* current = node;
            node = node->forward[0];
            DestroyString((QString*)((int)current - 8));
        }
        FreeMapData(d, 8u);
    }

    /// <summary>
    /// Does nothing for a null data pointer. Otherwise it calls FreeStarList, which deletes every
    /// entry before the block itself, but only when Deref returns false for the shared data.
    /// </summary>
    internal static void ReleaseStorage(StarListHandle* c)
    {
        QListData.Data* data = *(QListData.Data**)c;
        if (data != null && !Deref((QBasicAtomicInt*)data)) {
            FreeStarList(c, *(QListData.Data**)c);
        }
    }

    internal static void AppendStarEntry(StarListHandle* c, grabber.StarsTisch* t)
    {
        // When RefNotEquals reports the data with 1, the list is first rebuilt through ClearStarList, so
        // the new slot from ListAppend lands in data this handle holds alone.
        if (RefNotEquals(*(QListData.Data**)c, 1)) {
            ClearStarList(c);
        }
        StarListHandle.Node* node = (StarListHandle.Node*)ListAppend((QListData*)c);
        // Each entry is a separate 32-byte heap object built by CopyStarsTisch from the caller's record. The
        // list stores only the pointer.
        grabber.StarsTisch* copy = (grabber.StarsTisch*)@new(32u);
        grabber.StarsTisch* entry;
        try {
            // A failed allocation stores a null pointer in the slot rather than throwing here.
            // FreeStarList skips null entries later.
            entry = copy == null ? null : CopyStarsTisch(copy, t);
        }
        catch {
            delete(copy);
            throw;
        }
        *(grabber.StarsTisch**)node = entry;
    }

    /// <summary>
    /// Releases only the list block itself with qFree, never individual elements. It acts only when
    /// the data pointer is non-null, Deref returns false and AtomicEquals with 0 returns true.
    /// </summary>
    internal static void FreeOwnerList(ListOwnerHandle* c)
    {
        QListData.Data* data = *(QListData.Data**)c;
        if (data != null && !Deref((QBasicAtomicInt*)data) && AtomicEquals((QBasicAtomicInt*)data, 0)) {
            qFree(*(void**)c);
        }
    }

    /// <summary>
    /// Same release rule as FreeOwnerList: a non-null block is freed only when Deref is false and AtomicEquals
    /// with 0 is true.
    /// </summary>
    internal static void FreeHandleList(IntHandle* c)
    {
        QListData.Data* data = *(QListData.Data**)c;
        if (data != null && !Deref((QBasicAtomicInt*)data) && AtomicEquals((QBasicAtomicInt*)data, 0)) {
            qFree(*(void**)c);
        }
    }

    /// <summary>
    /// Any index that is negative or not below ListSize's result is ignored silently. For a list of size
    /// 3, index 3 or -1 leaves it untouched.
    /// </summary>
    internal static void RemoveListItemAt(IntHandle* c, int i)
    {
        // DetachIfShared runs before ListAt and ListRemove, so the removal acts on the list only after that preparatory
        // call.
        if (i >= 0 && i < ListSize((QListData*)c)) {
            DetachIfShared(c);
            ListAt((QListData*)c, i);
            ListRemove((QListData*)c, i);
        }
    }

    /// <summary>
    /// Stores ListErase's result for the given position in the first word of d. It returns d itself, so
    /// the caller can use the same buffer it passed in.
    /// </summary>
    internal static IntHandle.iterator* GetIteratorAt(IntHandle* c, IntHandle.iterator* d, IntHandle.iterator* pos)
    {
        *(int*)d = ListErase((QListData*)c, *(int*)pos);
        return d;
    }

    /// <summary>
    /// The old data pointer is taken from ListDetach between the calls on the list. It is freed with qFree
    /// only if Deref is false and AtomicEquals with 0 is true; otherwise it stays alive.
    /// </summary>
    internal static void DetachListHandle(IntHandle* c)
    {
        ListBegin((QListData*)c);
        QListData.Data* oldData = ListDetach((QListData*)c);
        ListEnd((QListData*)c);
        ListBegin((QListData*)c);
        if (!Deref((QBasicAtomicInt*)oldData) && AtomicEquals((QBasicAtomicInt*)oldData, 0)) {
            qFree(oldData);
        }
    }

    /// <summary>
    /// Same guarded release as the other handle freers: null is ignored, and qFree runs only when
    /// Deref is false and AtomicEquals with 0 succeeds.
    /// </summary>
    internal static void FreeBufferHandle(BufferHandle* c)
    {
        QListData.Data* data = *(QListData.Data**)c;
        if (data != null && !Deref((QBasicAtomicInt*)data) && AtomicEquals((QBasicAtomicInt*)data, 0)) {
            qFree(*(void**)c);
        }
    }

    /// <summary>
    /// Same guarded release for table handles. Elements are not visited, only the block is freed.
    /// </summary>
    internal static void FreeTableHandle(TableHandle* c)
    {
        QListData.Data* data = *(QListData.Data**)c;
        if (data != null && !Deref((QBasicAtomicInt*)data) && AtomicEquals((QBasicAtomicInt*)data, 0)) {
            qFree(*(void**)c);
        }
    }

    /// <summary>
    /// Copies ints from [_First, _Last) to _Ptr and returns the address just past the copied block.
    /// For _First=0x100 and _Last=0x10C, count is 3 and cb is 12, so the result is _Ptr+12.
    /// </summary>
    internal static int* CopyRangeForward(std.RangeCopyAllocator* c, int* _First, int* _Last, int* _Ptr)
    {
        int count = (int)(_Last - _First);
        int cb = count * 4;

        // An empty range skips memmove_s entirely. memmove_s also copes with source and
        // destination overlapping.
        if (count > 0) {
            memmove_s(_Ptr, (uint)cb, _First, (uint)cb);
        }
        return (int*)((int)_Ptr + cb);
    }

    /// <summary>
    /// Copies [_First, _Last) so that the copied block ends exactly at _Dest, and returns its new
    /// start. With 3 ints and _Dest=0x200, the block starts at 0x1F4.
    /// </summary>
    internal static int* CopyRangeBackward(int* _First, int* _Last, int* _Dest)
    {
        int count = (int)(_Last - _First);
        int cb = count * 4;
        int* _NewLast = (int*)((int)_Dest - cb);

        if (count > 0) {
            memmove_s(_NewLast, (uint)cb, _First, (uint)cb);
        }
        return _NewLast;
    }

    /// <summary>
    /// Unlike DetachListHandle, this does any work only when RefNotEquals reports the current data with 1.
    /// Otherwise the handle is left as it is.
    /// </summary>
    internal static void DetachBufferHandle(BufferHandle* c)
    {
        if (RefNotEquals(*(QListData.Data**)c, 1)) {
            ListBegin((QListData*)c);
            QListData.Data* oldData = ListDetach((QListData*)c);
            ListEnd((QListData*)c);
            ListBegin((QListData*)c);
            if (!Deref((QBasicAtomicInt*)oldData) && AtomicEquals((QBasicAtomicInt*)oldData, 0)) {
                qFree(oldData);
            }
        }
    }

    /// <summary>
    /// oldBegin is captured before ListDetach is called, because the elements are then copied out of the
    /// old array into the range between ListBegin and ListEnd via NodeCopy.
    /// </summary>
    internal static void ClearNodeList(NodeListHandle* c)
    {
        NodeListHandle.Node* oldBegin = (NodeListHandle.Node*)ListBegin((QListData*)c);
        QListData.Data* oldData = ListDetach((QListData*)c);
        NodeCopy(c, (NodeListHandle.Node*)ListBegin((QListData*)c), (NodeListHandle.Node*)ListEnd((QListData*)c), oldBegin);
        // The old block is released through FreeNodeList only when Deref returns false for it. If
        // Deref returns true, nothing is deleted and the block stays as it is.
        if (!Deref((QBasicAtomicInt*)oldData)) {
            FreeNodeList(c, oldData);
        }
    }

    /// <summary>
    /// The ints at offsets 12 and 8 of the block select the end and begin slots of a 4-byte pointer
    /// array that starts at offset 20. Slot k lies at d+20+k*4.
    /// </summary>
    internal static void FreeNodeList(NodeListHandle* c, QListData.Data* d)
    {
        NodeListHandle.Node* n = (NodeListHandle.Node*)((int)d + 20 + (*(int*)((int)d + 12) << 2));
        NodeListHandle.Node* b = (NodeListHandle.Node*)((int)d + 20 + (*(int*)((int)d + 8) << 2));
        // Deletes the stored pointers from the last slot back to the first. For begin 2 and end 5,
        // it deletes the pointers at d+36, d+32 and d+28, in that order.
        while (n != b) {
            n = (NodeListHandle.Node*)((int)n - 4);
            delete((void*)*(int*)n);
        }
        // The block itself is freed only when AtomicEquals with 0 returns true. The per-element deletes
        // above always run first.
        if (AtomicEquals((QBasicAtomicInt*)d, 0)) {
            qFree(d);
        }
    }

    internal static void DetachContainerHandle(ContainerHandle* c)
    {
        ListBegin((QListData*)c);
        QListData.Data* oldData = ListDetach((QListData*)c);
        ListEnd((QListData*)c);
        ListBegin((QListData*)c);
        if (!Deref((QBasicAtomicInt*)oldData) && AtomicEquals((QBasicAtomicInt*)oldData, 0)) {
            qFree(oldData);
        }
    }

    /// <summary>
    /// NodeCreate allocates a node with an 8-byte payload in front of it. The key string is built at
    /// payload+0 and the value at payload+4, and the node pointer, not the payload, is returned.
    /// </summary>
    internal static QMapData.Node* InsertStringPair(StringMapHandle* c, QMapData* d, QMapData.Node** update, QString* key, QString* value)
    {
        QMapData.Node* node = NodeCreate(d, update, 8u);

        StringPairNode* new_elem = (StringPairNode*)((int)node - 8);
        try {
            if (new_elem != null) {
                // CopyString copy-builds the key into raw memory. If that throws, the placement delete
                // runs on the same address and the exception propagates.
                CopyString((QString*)new_elem, key);
            }
        }
        catch {
            delete(new_elem, new_elem);
            throw;
        }

        // The value is built only after the key succeeded. A throw here releases just the value's
        // address before rethrowing.
        QString* valueSlot = (QString*)((int)new_elem + 4);
        try {
            if (valueSlot != null) {
                CopyString(valueSlot, value);
            }
        }
        catch {
            delete(valueSlot, valueSlot);
            throw;
        }

        return node;
    }

    /// <summary>
    /// Same node layout as InsertStringPair, except the second 4 bytes hold an int. That int is
    /// copied by plain assignment, so only the key step can throw.
    /// </summary>
    internal static QMapData.Node* InsertKeyIntPair(IntMapHandle* c, QMapData* d, QMapData.Node** update, QString* key, int* value)
    {
        QMapData.Node* node = NodeCreate(d, update, 8u);

        KeyIntNode* new_elem = (KeyIntNode*)((int)node - 8);
        try {
            if (new_elem != null) {
                CopyString((QString*)new_elem, key);
            }
        }
        catch {
            delete(new_elem, new_elem);
            throw;
        }

        int* valueSlot = (int*)((int)new_elem + 4);
        if (valueSlot != null) {
            *valueSlot = *value;
        }

        return node;
    }

    /// <summary>
    /// Mirrors ClearNodeList, but CopyStarEntries makes a fresh 32-byte copy of each entry, so the
    /// old and new arrays never share entry objects.
    /// </summary>
    internal static void ClearStarList(StarListHandle* c)
    {
        StarListHandle.Node* oldBegin = (StarListHandle.Node*)ListBegin((QListData*)c);
        QListData.Data* oldData = ListDetach((QListData*)c);
        CopyStarEntries(c, (StarListHandle.Node*)ListBegin((QListData*)c), (StarListHandle.Node*)ListEnd((QListData*)c), oldBegin);
        if (!Deref((QBasicAtomicInt*)oldData)) {
            FreeStarList(c, oldData);
        }
    }

    /// <summary>
    /// Walks the same begin and end slots as FreeNodeList, from the end backward. Each non-null
    /// entry goes through DestroyStarsTisch before its memory is deleted, and null slots are skipped.
    /// </summary>
    internal static void FreeStarList(StarListHandle* c, QListData.Data* d)
    {
        StarListHandle.Node* n = (StarListHandle.Node*)((int)d + 20 + (*(int*)((int)d + 12) << 2));
        StarListHandle.Node* b = (StarListHandle.Node*)((int)d + 20 + (*(int*)((int)d + 8) << 2));
        while (n != b) {
            n = (StarListHandle.Node*)((int)n - 4);
            grabber.StarsTisch* entry = *(grabber.StarsTisch**)n;
            if (entry != null) {
                DestroyStarsTisch(entry);
                delete(entry);
            }
        }
        // The list block is freed with qFree only after all entries are handled, and only when AtomicEquals
        // with 0 returns true.
        if (AtomicEquals((QBasicAtomicInt*)d, 0)) {
            qFree(d);
        }
    }

    /// <summary>
    /// Each slot in [_First, _Last) keeps its own GC handle. Only that handle's Target is pointed
    /// at the object _Val's handle refers to, so the slots end up referencing one object without
    /// sharing a handle.
    /// </summary>
    internal static void FillHandleTargets(HandleSlot* _First, HandleSlot* _Last, HandleSlot* _Val)
    {
        while (_First != _Last) {
            GCHandle source = (GCHandle)new IntPtr(*(int*)_Val);
            GCHandle target = (GCHandle)new IntPtr(*(int*)_First);
            target.Target = source.Target;
            _First = (HandleSlot*)((int)_First + 4);
        }
    }

    /// <summary>
    /// Creates a new GCHandle for the object referenced by _Val's handle and writes it into _Ptr.
    /// The two slots then hold separate handles that must each be freed on their own.
    /// </summary>
    internal static void AllocateHandle(std.HandleSlotAllocator* c, HandleSlot* _Ptr, HandleSlot* _Val)
    {
        try {
            if (_Ptr != null) {
                GCHandle source = (GCHandle)new IntPtr(*(int*)_Val);
                *(int*)_Ptr = (int)(IntPtr)GCHandle.Alloc(source.Target);
            }
        }
        catch {
            delete(_Ptr, _Ptr);
            throw;
        }
    }

    /// <summary>
    /// Frees the slot's GC handle and then zeroes the slot, so the freed handle value does not
    /// remain in it.
    /// </summary>
    internal static void FreeHandle(std.HandleSlotAllocator* c, HandleSlot* _Ptr)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)_Ptr);
        handle.Free();
        *(int*)_Ptr = 0;
    }

    internal static void CopyStarEntries(StarListHandle* c, StarListHandle.Node* from, StarListHandle.Node* to, StarListHandle.Node* src)
    {
        // Destination slots run from 'from' to 'to' in 4-byte steps. src advances only after a
        // successful allocation and copy, so a null allocation stores null without consuming a
        // source entry.
        while (from != to) {
            grabber.StarsTisch* t = (grabber.StarsTisch*)@new(32u);
            grabber.StarsTisch* entry;
            try {
                if (t != null) {
                    entry = CopyStarsTisch(t, *(grabber.StarsTisch**)src);
                    src = (StarListHandle.Node*)((int)src + 4);
                }
                else {
                    entry = null;
                }
            }
            catch {
                delete(t);
                throw;
            }

            *(grabber.StarsTisch**)from = entry;
            from = (StarListHandle.Node*)((int)from + 4);
        }
    }

    /// <summary>
    /// Same sequence as DetachListHandle: ListBegin, ListDetach, ListEnd and ListBegin again, then a guarded qFree of the
    /// old block when Deref is false and AtomicEquals with 0 is true.
    /// </summary>
    internal static void DetachOwnerList(ListOwnerHandle* c)
    {
        ListBegin((QListData*)c);
        QListData.Data* oldData = ListDetach((QListData*)c);
        ListEnd((QListData*)c);
        ListBegin((QListData*)c);
        if (!Deref((QBasicAtomicInt*)oldData) && AtomicEquals((QBasicAtomicInt*)oldData, 0)) {
            qFree(oldData);
        }
    }

    /// <summary>
    /// Walks source and destination forward in 4-byte steps and retargets each existing destination
    /// handle to the source handle's object. No handle is allocated or freed. The three tag
    /// parameters are never read.
    /// </summary>
    internal static HandleSlot* CopyHandlesForward(HandleSlot* _First, HandleSlot* _Last, HandleSlot* _Dest, std.forward_iterator_tag iteratorTag, std._Nonscalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag)
    {
        while (_First != _Last) {
            GCHandle source = (GCHandle)new IntPtr(*(int*)_First);
            GCHandle target = (GCHandle)new IntPtr(*(int*)_Dest);
            target.Target = source.Target;
            _Dest = (HandleSlot*)((int)_Dest + 4);
            _First = (HandleSlot*)((int)_First + 4);
        }
        return _Dest;
    }

    /// <summary>
    /// Walks both ranges from their ends toward the start, so a destination that overlaps the
    /// source from above is written before its source slots are read. It returns the first
    /// destination slot written.
    /// </summary>
    internal static HandleSlot* CopyHandlesBackward(HandleSlot* _First, HandleSlot* _Last, HandleSlot* _Dest, std.forward_iterator_tag iteratorTag, std._Nonscalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag)
    {
        while (_Last != _First) {
            _Last = (HandleSlot*)((int)_Last - 4);
            _Dest = (HandleSlot*)((int)_Dest - 4);
            GCHandle source = (GCHandle)new IntPtr(*(int*)_Last);
            GCHandle target = (GCHandle)new IntPtr(*(int*)_Dest);
            target.Target = source.Target;
        }
        return _Dest;
    }

    /// <summary>
    /// Stores the pointer in the field at offset 28 of c and always reports true.
    /// </summary>
    internal static bool SetControlStatus(Layout* c, CStat* s)
    {
        *(CStat**)((int)c + 28) = s;
        return true;
    }

    /// <summary>
    /// Clears the same offset-28 pointer that SetControlStatus sets, and only then passes the event
    /// on to IgnoreEvent.
    /// </summary>
    internal static void ResetAndForwardMouseEvent(Layout* c, QMouseEvent* @event)
    {
        *(CStat**)((int)c + 28) = null;
        IgnoreEvent((QEvent*)@event);
    }

    /// <summary>
    /// Leaves the event entirely unhandled by design of the empty body; nothing is stored or
    /// forwarded.
    /// </summary>
    internal static void NoOpMouseEvent(Layout* c, QMouseEvent* @event)
    {
    }

    /// <summary>
    /// Same guarded release as the other handle freers: null is skipped, and qFree runs only when
    /// Deref is false and AtomicEquals with 0 is true.
    /// </summary>
    internal static void FreeSequenceHandle(SequenceHandle* c)
    {
        QListData.Data* data = *(QListData.Data**)c;
        if (data != null && !Deref((QBasicAtomicInt*)data) && AtomicEquals((QBasicAtomicInt*)data, 0)) {
            qFree(*(void**)c);
        }
    }

    /// <summary>
    /// Stores the slot i at offset 68, where ApplyFlag and LoadOptionBoxes read it as 0, 1 or 2, and shows its
    /// panel.
    /// </summary>
    internal static void SetActiveSlot(SlotManager* c, int i)
    {
        *(int*)((int)c + 68) = i;
        // For i from 0 to 2, all six pointers at offsets 92 to 112 are first passed to SetHidden with
        // true, then one is passed with false. For i=0 that one lies at 92+4*offset72, for i=1 at
        // 100+4*offset72, and for i=2 at 108+4*offset72; with offset72=1 and i=0 it is the pointer
        // at 96.
        if (i == 0) {
            SetHidden(*(CStat**)((int)c + 92), true);
            SetHidden(*(CStat**)((int)c + 108), true);
            SetHidden(*(CStat**)((int)c + 100), true);
            SetHidden(*(CStat**)((int)c + 96), true);
            SetHidden(*(CStat**)((int)c + 112), true);
            SetHidden(*(CStat**)((int)c + 104), true);
            SetHidden(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), false);
        }
        else if (i == 1) {
            SetHidden(*(CStat**)((int)c + 92), true);
            SetHidden(*(CStat**)((int)c + 108), true);
            SetHidden(*(CStat**)((int)c + 100), true);
            SetHidden(*(CStat**)((int)c + 96), true);
            SetHidden(*(CStat**)((int)c + 112), true);
            SetHidden(*(CStat**)((int)c + 104), true);
            SetHidden(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), false);
        }
        else if (i == 2) {
            SetHidden(*(CStat**)((int)c + 92), true);
            SetHidden(*(CStat**)((int)c + 108), true);
            SetHidden(*(CStat**)((int)c + 100), true);
            SetHidden(*(CStat**)((int)c + 96), true);
            SetHidden(*(CStat**)((int)c + 112), true);
            SetHidden(*(CStat**)((int)c + 104), true);
            SetHidden(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), false);
        }
        // LoadOptionBoxes runs for every i, including values outside 0 to 2 that only update offset 68.
        LoadOptionBoxes(c);
    }

    /// <summary>
    /// The value at offset 68 modulo 3 keeps the slot while the new offset72 is applied. For an old
    /// value of 1 and i=1, SetActiveSlot is called with 1, stores 1 and shows the pointer at 104.
    /// </summary>
    internal static void SetSlotOffset(SlotManager* c, int i)
    {
        *(int*)((int)c + 72) = i;
        SetActiveSlot(c, *(int*)((int)c + 68) % 3);
    }

    /// <summary>
    /// Applies option 0, read from the widget at offset 28, to the selected pointer, exactly as
    /// ApplyFlag with 0 does.
    /// </summary>
    internal static void ApplyFlagZero(SlotManager* c)
    {
        ApplyFlag(c, 0);
    }

    /// <summary>
    /// Reads IsChecked from the widget at offset 32 and passes it to SetOption1 on one pointer: 92+4*offset72
    /// when offset 68 holds 0, 100+4*offset72 when it holds 1, or 108+4*offset72 when it holds 2.
    /// RefreshPanel then runs on that pointer; any other value does nothing.
    /// </summary>
    internal static void ApplyFlagOne(SlotManager* c)
    {
        bool flag = IsChecked(*(QWidget**)((int)c + 32));
        if (*(int*)((int)c + 68) == 0) {
            SetOption1(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92));
        }
        if (*(int*)((int)c + 68) == 1) {
            SetOption1(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100));
        }
        if (*(int*)((int)c + 68) == 2) {
            SetOption1(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108));
        }
    }

    /// <summary>
    /// Same selection as ApplyFlagOne, but reads the widget at offset 40 and uses SetOption2. This matches
    /// ApplyFlag with 2.
    /// </summary>
    internal static void ApplyFlagTwo(SlotManager* c)
    {
        bool flag = IsChecked(*(QWidget**)((int)c + 40));
        if (*(int*)((int)c + 68) == 0) {
            SetOption2(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92));
        }
        if (*(int*)((int)c + 68) == 1) {
            SetOption2(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100));
        }
        if (*(int*)((int)c + 68) == 2) {
            SetOption2(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108));
        }
    }

    /// <summary>
    /// Reads the widget at offset 36, not 40, and applies it with SetOption3 to the selected pointer. This
    /// matches ApplyFlag with 3.
    /// </summary>
    internal static void ApplyFlagThree(SlotManager* c)
    {
        bool flag = IsChecked(*(QWidget**)((int)c + 36));
        if (*(int*)((int)c + 68) == 0) {
            SetOption3(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92));
        }
        if (*(int*)((int)c + 68) == 1) {
            SetOption3(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100));
        }
        if (*(int*)((int)c + 68) == 2) {
            SetOption3(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108));
        }
    }

    /// <summary>
    /// Reads the widget at offset 44 and applies it with SetOption4, then calls RefreshPanel on the same pointer.
    /// </summary>
    internal static void ApplyFlagFour(SlotManager* c)
    {
        bool flag = IsChecked(*(QWidget**)((int)c + 44));
        if (*(int*)((int)c + 68) == 0) {
            SetOption4(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92));
        }
        if (*(int*)((int)c + 68) == 1) {
            SetOption4(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100));
        }
        if (*(int*)((int)c + 68) == 2) {
            SetOption4(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108));
        }
    }

    /// <summary>
    /// Reads the widget at offset 48 and applies it with SetOption5 to the pointer chosen by offsets 68
    /// and 72.
    /// </summary>
    internal static void ApplyFlagFive(SlotManager* c)
    {
        bool flag = IsChecked(*(QWidget**)((int)c + 48));
        if (*(int*)((int)c + 68) == 0) {
            SetOption5(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92));
        }
        if (*(int*)((int)c + 68) == 1) {
            SetOption5(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100));
        }
        if (*(int*)((int)c + 68) == 2) {
            SetOption5(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108));
        }
    }

    /// <summary>
    /// Reads the widget at offset 52 and applies it with SetOption6. Nothing changes unless offset 68
    /// holds 0, 1 or 2.
    /// </summary>
    internal static void ApplyFlagSix(SlotManager* c)
    {
        bool flag = IsChecked(*(QWidget**)((int)c + 52));
        if (*(int*)((int)c + 68) == 0) {
            SetOption6(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92));
        }
        if (*(int*)((int)c + 68) == 1) {
            SetOption6(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100));
        }
        if (*(int*)((int)c + 68) == 2) {
            SetOption6(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108));
        }
    }

    /// <summary>
    /// Reads the widget at offset 56 and applies it with SetOption7, followed by RefreshPanel on the same pointer.
    /// </summary>
    internal static void ApplyFlagSeven(SlotManager* c)
    {
        bool flag = IsChecked(*(QWidget**)((int)c + 56));
        if (*(int*)((int)c + 68) == 0) {
            SetOption7(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92));
        }
        if (*(int*)((int)c + 68) == 1) {
            SetOption7(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100));
        }
        if (*(int*)((int)c + 68) == 2) {
            SetOption7(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108));
        }
    }

    /// <summary>
    /// Reads the widget at offset 60 and applies it with SetOption8 to the selected pointer.
    /// </summary>
    internal static void ApplyFlagEight(SlotManager* c)
    {
        bool flag = IsChecked(*(QWidget**)((int)c + 60));
        if (*(int*)((int)c + 68) == 0) {
            SetOption8(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92));
        }
        if (*(int*)((int)c + 68) == 1) {
            SetOption8(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100));
        }
        if (*(int*)((int)c + 68) == 2) {
            SetOption8(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108));
        }
    }

    /// <summary>
    /// Reads the widget at offset 64 and applies it with SetOption9. This is the same as ApplyFlag with 9.
    /// </summary>
    internal static void ApplyFlagNine(SlotManager* c)
    {
        bool flag = IsChecked(*(QWidget**)((int)c + 64));
        if (*(int*)((int)c + 68) == 0) {
            SetOption9(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92));
        }
        if (*(int*)((int)c + 68) == 1) {
            SetOption9(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100));
        }
        if (*(int*)((int)c + 68) == 2) {
            SetOption9(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108));
        }
    }

    internal static void ApplyFlag(SlotManager* c, int v)
    {
        // For v from 0 to 9, IsChecked reads the flag from widget offsets 28, 32, 40, 36, 44, 48, 52,
        // 56, 60 and 64 in that order. Any other v keeps the flag false.
        bool flag = false;
        if (v == 0) {
            flag = IsChecked(*(QWidget**)((int)c + 28));
        }
        else if (v == 1) {
            flag = IsChecked(*(QWidget**)((int)c + 32));
        }
        else if (v == 2) {
            flag = IsChecked(*(QWidget**)((int)c + 40));
        }
        else if (v == 3) {
            flag = IsChecked(*(QWidget**)((int)c + 36));
        }
        else if (v == 4) {
            flag = IsChecked(*(QWidget**)((int)c + 44));
        }
        else if (v == 5) {
            flag = IsChecked(*(QWidget**)((int)c + 48));
        }
        else if (v == 6) {
            flag = IsChecked(*(QWidget**)((int)c + 52));
        }
        else if (v == 7) {
            flag = IsChecked(*(QWidget**)((int)c + 56));
        }
        else if (v == 8) {
            flag = IsChecked(*(QWidget**)((int)c + 60));
        }
        else if (v == 9) {
            flag = IsChecked(*(QWidget**)((int)c + 64));
        }
        // The value at offset 68 picks the base, 92, 100 or 108, and offset72 adds 4 bytes per
        // step. For offset72=1 and a stored 0, the pointer at 96 is used; when the stored value is
        // outside 0 to 2, nothing happens at all.
        if (*(int*)((int)c + 68) == 0) {
            if (v == 0) {
                SetOption0(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            }
            else if (v == 1) {
                SetOption1(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            }
            else if (v == 2) {
                SetOption2(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            }
            else if (v == 3) {
                SetOption3(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            }
            else if (v == 4) {
                SetOption4(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            }
            else if (v == 5) {
                SetOption5(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            }
            else if (v == 6) {
                SetOption6(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            }
            else if (v == 7) {
                SetOption7(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            }
            else if (v == 8) {
                SetOption8(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            }
            else if (v == 9) {
                SetOption9(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92), flag);
            }
            // RefreshPanel runs after the setter even when v is outside 0 to 9 and no setter was called, so
            // an unknown option still triggers this call on the selected pointer.
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 92));
        }
        if (*(int*)((int)c + 68) == 1) {
            if (v == 0) {
                SetOption0(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            }
            else if (v == 1) {
                SetOption1(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            }
            else if (v == 2) {
                SetOption2(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            }
            else if (v == 3) {
                SetOption3(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            }
            else if (v == 4) {
                SetOption4(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            }
            else if (v == 5) {
                SetOption5(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            }
            else if (v == 6) {
                SetOption6(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            }
            else if (v == 7) {
                SetOption7(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            }
            else if (v == 8) {
                SetOption8(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            }
            else if (v == 9) {
                SetOption9(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100), flag);
            }
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 100));
        }
        // For a stored 2 the base is 108. With offset72=1, options are applied to the pointer at
        // 112, the last of the six at offsets 92 to 112.
        if (*(int*)((int)c + 68) == 2) {
            if (v == 0) {
                SetOption0(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            }
            else if (v == 1) {
                SetOption1(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            }
            else if (v == 2) {
                SetOption2(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            }
            else if (v == 3) {
                SetOption3(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            }
            else if (v == 4) {
                SetOption4(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            }
            else if (v == 5) {
                SetOption5(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            }
            else if (v == 6) {
                SetOption6(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            }
            else if (v == 7) {
                SetOption7(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            }
            else if (v == 8) {
                SetOption8(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            }
            else if (v == 9) {
                SetOption9(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108), flag);
            }
            RefreshPanel(*(CStat**)(4 * *(int*)((int)c + 72) + (int)c + 108));
        }
    }
}
