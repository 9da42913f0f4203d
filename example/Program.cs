// Example: does the host program's part for each job of src/Module1.cs and prints what came back.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using static Heap;

/// <summary>
/// Runs each section in turn and prints what came back. Later sections reuse update, s and live
/// from earlier ones.
/// </summary>
internal static unsafe class Program
{
    /// <summary>The list's 4-byte slots.</summary>
    static int[] Slots(void* h)
    {
        // Counts from the block's begin index, so slot 0 is the first used slot. Each slot is read
        // as a 4-byte int: a value in the int list, an address in the others.
        return Enumerable.Range(0, Module1.ListSize((QListData*)h)).Select(i => *(int*)Module1.ListAt((QListData*)h, i)).ToArray();
    }

    static void Main()
    {
        Console.WriteLine("-- string map");
        StringMapHandle* map = New<StringMapHandle>(8);
        // A one-entry node pointer array. Pointing it at the header makes update[0] the node that
        // NodeCreate links each new node after.
        QMapData.Node** update = (QMapData.Node**)New<long>(8);
        // Three 4-byte QStrings: s[0] and s[1] become the pair, and s[2] is a key that is looked
        // up but never inserted.
        QString* s = New<QString>(4 * 3);
        map->d = QMapData.NewHeader();
        *update = (QMapData.Node*)map->d;
        s[0] = QString.FromText("Orion");
        s[1] = QString.FromText("winter");
        Module1.InsertStringPair(map, map->d, update, s, s + 1);
        s[2] = QString.FromText("Lyra");
        Console.WriteLine("Orion found: {0}, Lyra found: {1}", Module1.ContainsKey(map, s), Module1.ContainsKey(map, s + 2));
        Module1.ClearStringMap(map, map->d);

        Console.WriteLine("-- string-to-int map");
        IntMapHandle* counts = New<IntMapHandle>(8);
        int* value = New<int>(4);
        counts->d = QMapData.NewHeader();
        *update = (QMapData.Node*)counts->d;
        // value is both the loop counter and the inserted int. The keys are s + value - 1, so 1, 2
        // and 3 use "Orion", "winter" and "Lyra".
        for (*value = 1; *value <= 3; (*value)++) {
            QMapData.Node* node = Module1.InsertKeyIntPair(counts, counts->d, update, s + *value - 1, value);
            // The 8-byte payload lies in front of the node, key at node - 8 and int at node - 4.
            Console.WriteLine("inserted {0} -> {1}", ((QString*)((int)node - 8))->ToString(), *(int*)((int)node - 4));
        }
        int live = Module1.LiveBlocks;
        Module1.ClearKeyMap(counts, counts->d);
        Console.WriteLine("blocks freed by ClearKeyMap: {0}", live - Module1.LiveBlocks);

        Console.WriteLine("-- table list");
        // One 32-byte record is reused for every name. Only the QString at +0 changes, and the
        // seven ints stay 0.
        grabber.StarsTisch* record = New<grabber.StarsTisch>(32);
        StarListHandle* a = List<StarListHandle>();
        foreach (string name in new[] { "Sirius", "Vega" }) {
            *(QString*)record = QString.FromText(name);
            Module1.AppendStarEntry(a, record);
            // Drops the record's own reference to the name before the record is reused for the
            // next one.
            Module1.DestroyStarsTisch(record);
        }
        // Share raises the block's ref to 2, so a and b hold the same two entries.
        StarListHandle* b = Share(a);
        *(QString*)record = QString.FromText("Deneb");
        // The table-list test expects b to get a block of its own before the append, which leaves
        // a with two entries.
        Module1.AppendStarEntry(b, record);
        // A slot holds a record address, and the name is the record's first field, so the slot
        // read as a QString* gives the name. The hex address shows which record copy each list
        // points at.
        string Names(StarListHandle* h) => string.Join(", ", Slots(h).Select(t => ((QString*)t)->ToString() + "@" + t.ToString("x")));
        Console.WriteLine("a: {0}\nb: {1}", Names(a), Names(b));
        live = Module1.LiveBlocks;
        Module1.ReleaseStorage(a);
        Module1.ReleaseStorage(b);
        Console.WriteLine("blocks freed by releasing both: {0}", live - Module1.LiveBlocks);

        Console.WriteLine("-- int list");
        IntHandle* ints = List<IntHandle>();
        // The empty block has alloc 0, so the first append grows it to 0*2+4 = 4 slots and the
        // fifth to 4*2+4 = 12.
        for (int v = 10; v <= 50; v += 10) {
            *(int*)Module1.ListAppend((QListData*)ints) = v;
        }
        // -1 and 5 lie outside 0..4 and are expected to remove nothing. Index 1 then drops 20,
        // leaving [10, 30, 40, 50].
        Module1.RemoveListItemAt(ints, -1);
        Module1.RemoveListItemAt(ints, 5);
        Module1.RemoveListItemAt(ints, 1);
        Console.WriteLine("after removing -1, 5 and 1: [{0}]", string.Join(", ", Slots(ints)));
        // Two 4-byte iterators: it[0] names the slot to erase, and it[1] receives the iterator
        // that comes back.
        IntHandle.iterator* it = New<IntHandle.iterator>(8);
        it->i = (int)Module1.ListAt((QListData*)ints, 0);
        // Erasing the slot of 10 moves the later slots down, so the returned iterator's address
        // now holds 30.
        Module1.GetIteratorAt(ints, it + 1, it);
        Console.WriteLine("erased at 0, next holds {0}: [{1}]", *(int*)it[1].i, string.Join(", ", Slots(ints)));
        IntHandle* copy = Share(ints);
        // The copy gets a new block with the same items, so the two printed block addresses
        // differ.
        Module1.DetachListHandle(copy);
        Console.WriteLine("detached: block {0:x} [{1}], block {2:x} [{3}]", *(int*)ints, string.Join(", ", Slots(ints)), *(int*)copy, string.Join(", ", Slots(copy)));
        Module1.FreeHandleList(ints);
        Module1.FreeHandleList(copy);

        Console.WriteLine("-- other list handles: heap blocks gained when each of two holders of one block runs it");
        var frees = new (string, Action<IntPtr>)[] {
            ("FreeOwnerList", h => Module1.FreeOwnerList((ListOwnerHandle*)h)),
            ("FreeBufferHandle", h => Module1.FreeBufferHandle((BufferHandle*)h)),
            ("FreeTableHandle", h => Module1.FreeTableHandle((TableHandle*)h)),
            ("FreeSequenceHandle", h => Module1.FreeSequenceHandle((SequenceHandle*)h)),
            ("DetachOwnerList", h => Module1.DetachOwnerList((ListOwnerHandle*)h)),
            ("DetachBufferHandle", h => Module1.DetachBufferHandle((BufferHandle*)h)),
            ("DetachContainerHandle", h => Module1.DetachContainerHandle((ContainerHandle*)h)),
        };
        foreach ((string name, Action<IntPtr> run) in frees) {
            // Every function here takes a one-pointer handle, so a ListOwnerHandle pair serves all
            // of them through a cast.
            ListOwnerHandle* first = List<ListOwnerHandle>();
            ListOwnerHandle* second = Share(first);
            // Taken once both holders exist. The first figure covers running on one of the two
            // holders, the second running on the other; freed blocks show as negative numbers.
            live = Module1.LiveBlocks;
            run((IntPtr)first);
            int afterFirst = Module1.LiveBlocks;
            run((IntPtr)second);
            Console.WriteLine("{0}: {1}, then {2}", name, afterFirst - live, Module1.LiveBlocks - afterFirst);
        }

        Console.WriteLine("-- list of heap-held elements");
        NodeListHandle* nodes = List<NodeListHandle>();
        for (int v = 1; v <= 3; v++) {
            int* element = New<int>(4);
            *element = v * 11;
            *(int*)Module1.ListAppend((QListData*)nodes) = (int)element;
        }
        NodeListHandle* shared = Share(nodes);
        // With the block shared, nodes is expected to end up pointing at fresh copies, so the two
        // lines show the same values at different addresses.
        Module1.ClearNodeList(nodes);
        string Elements(NodeListHandle* h) => string.Join(", ", Slots(h).Select(x => *(int*)x + "@" + x.ToString("x")));
        Console.WriteLine("copied: {0}\noriginal: {1}", Elements(nodes), Elements(shared));
        foreach (NodeListHandle* holder in new[] { (IntPtr)nodes, (IntPtr)shared }) {
            QListData.Data* d = *(QListData.Data**)holder;
            // Deref returns false only when the count reaches 0, so FreeNodeList runs just for a
            // block's last holder.
            if (!Module1.Deref((QBasicAtomicInt*)d)) {
                Module1.FreeNodeList(holder, d);
            }
        }

        Console.WriteLine("-- int ranges");
        int* r = New<int>(4 * 6);
        for (int k = 0; k < 6; k++) {
            r[k] = k + 1;
        }
        // Copying [1, 2, 3] onto r[1..3] gives [1, 1, 2, 3, 5, 6], as through a temporary.
        Module1.CopyRangeForward(null, r, r + 3, r + 1);
        Console.WriteLine("[1..3] forward onto [2..4]: {0}", string.Join(", ", Enumerable.Range(0, 6).Select(k => r[k])));
        // r[1..3] now holds 1, 2, 3. Copied to end at r+5 they fill r[2..4], giving [1, 1, 1, 2,
        // 3, 6].
        Module1.CopyRangeBackward(r + 1, r + 4, r + 5);
        Console.WriteLine("[2..4] backward to end at 5: {0}", string.Join(", ", Enumerable.Range(0, 6).Select(k => r[k])));

        Console.WriteLine("-- managed handle slots");
        HandleSlot* slots = New<HandleSlot>(4 * 4);
        slots[0].handle = (int)(IntPtr)GCHandle.Alloc("Altair");
        void Targets(string when) => Console.WriteLine("{0}: {1}", when, string.Join(", ", Enumerable.Range(0, 4).Select(k => GCHandle.FromIntPtr((IntPtr)slots[k].handle).Target)));
        for (int k = 1; k < 4; k++) {
            // Each call gives slot k a handle of its own, distinct from slot 0's.
            Module1.AllocateHandle(null, slots + k, slots);
        }
        GCHandle altair = GCHandle.FromIntPtr((IntPtr)slots[0].handle);
        // Setting Target changes the handle itself, so slot 0 now leads to "Rigel" while slots
        // 1..3 keep their own handles.
        altair.Target = "Rigel";
        Targets("three handles allocated from slot 0, slot 0 retargeted");
        // Slot 1's handle takes slot 0's target.
        Module1.FillHandleTargets(slots + 1, slots + 2, slots);
        Targets("slot 1 filled from slot 0");
        // A one-slot range: slot 1's target goes into slot 3, the range ending at slot 4.
        Module1.CopyHandlesBackward(slots + 1, slots + 2, slots + 4, default, default, default);
        Targets("slot 1 copied backward to end at 4");
        Module1.CopyHandlesForward(slots, slots + 1, slots + 2, default, default, default);
        Targets("slot 0 copied forward to 2");
        for (int k = 0; k < 4; k++) {
            Module1.FreeHandle(null, slots + k);
        }

        Console.WriteLine("-- layout");
        Layout* layout = New<Layout>(36);
        CStat* held = New<CStat>(48);
        QMouseEvent* e = New<QMouseEvent>(4);
        *(int*)e = 1;
        // The panel's address is stored at layout +28.
        Module1.SetControlStatus(layout, held);
        Module1.NoOpMouseEvent(layout, e);
        Console.WriteLine("held {0:x} (panel {1:x}), event accepted {2}", *(int*)((int)layout + 28), (int)held, *(int*)e);
        // Clears +28 and the event's accepted flag, so the next line prints 0 for both.
        Module1.ResetAndForwardMouseEvent(layout, e);
        Console.WriteLine("held {0:x}, event accepted {1}", *(int*)((int)layout + 28), *(int*)e);

        Console.WriteLine("-- options dialog");
        SlotManager* m = New<SlotManager>(120);
        // Each box and panel is its own zeroed block, so every box starts unchecked and every
        // panel starts with hidden 0.
        for (int offset = 28; offset <= 64; offset += 4) {
            *(int*)((int)m + offset) = (int)New<QWidget>(4);
        }
        for (int offset = 92; offset <= 112; offset += 4) {
            *(int*)((int)m + offset) = (int)New<CStat>(48);
        }
        // Panel +104 is the second panel of pair (100, 104). Options 0 and 9 are turned on there.
        Module1.SetOption0(*(CStat**)((int)m + 104), true);
        Module1.SetOption9(*(CStat**)((int)m + 104), true);
        Action<string> show = when => {
            int[] panels = Enumerable.Range(0, 6).Select(k => *(int*)((int)m + 92 + 4 * k)).ToArray();
            // A panel shows while its hidden int at +0 is 0. The boxes print in ApplyFlag's order,
            // where option 2 uses box +40 and option 3 box +36.
            int shown = Array.FindIndex(panels, p => *(int*)p == 0);
            Console.WriteLine("{0}: slot {1}, pair {2}, panel at +{3} shown, options {4}, boxes {5}", when, *(int*)((int)m + 68), *(int*)((int)m + 72), 92 + 4 * shown,
                string.Concat(Enumerable.Range(0, 10).Select(v => *(int*)(panels[shown] + 4 + 4 * v))),
                string.Concat(new[] { 28, 32, 40, 36, 44, 48, 52, 56, 60, 64 }.Select(o => *(int*)*(int*)((int)m + o))));
        };
        // With pair index 1, slot 1 selects the panel at 92 + 8*1 + 4*1 = 104.
        Module1.SetActiveSlot(m, 1);
        show("SetActiveSlot(1)");
        Module1.SetSlotOffset(m, 1);
        show("SetSlotOffset(1)");
        *(int*)*(int*)((int)m + 40) = 1;
        Module1.ApplyFlagTwo(m);
        show("box +40 checked, ApplyFlagTwo");
        *(int*)*(int*)((int)m + 28) = 0;
        *(int*)*(int*)((int)m + 64) = 0;
        // Boxes +28 and +64 belong to options 0 and 9, the two options turned on at the start.
        Module1.ApplyFlagZero(m);
        Module1.ApplyFlag(m, 9);
        show("boxes +28 and +64 unchecked, ApplyFlagZero, ApplyFlag(9)");
    }
}
