using System;
using System.Runtime.InteropServices;
using Xunit;
using static Heap;

// The stand-in heap is one shared static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class Module1Tests
{
    /// <summary>
    /// Reads the 4-byte int at a byte offset, with the pointer read through its low 32 bits as the
    /// module does.
    /// </summary>
    static int Int(void* p, int offset)
    {
        return *(int*)((int)p + offset);
    }

    /// <summary>
    /// The name goes in the QString at +0 with ref 1, and the star count in the first of the seven
    /// ints, at +4.
    /// </summary>
    static grabber.StarsTisch* Table(string name, int stars)
    {
        grabber.StarsTisch* t = New<grabber.StarsTisch>(32);
        *(QString*)t = QString.FromText(name);
        *(int*)((int)t + 4) = stars;
        return t;
    }

    [Fact]
    public void StringMapFindsWhatWasInsertedAndClearReleasesIt()
    {
        StringMapHandle* map = New<StringMapHandle>(8);
        QMapData.Node** update = (QMapData.Node**)New<long>(8);
        QString* s = New<QString>(4 * 8);
        // Taken before the header is made, so the final check covers the header, the node blocks
        // and the string data that the map still refers to.
        int before = Module1.LiveBlocks;
        QMapData* d = QMapData.NewHeader();
        map->d = d;
        *update = (QMapData.Node*)d;
        string[] texts = { "alpha", "1", "beta", "2", "gamma", "3" };
        for (int k = 0; k < 6; k += 2) {
            s[k] = QString.FromText(texts[k]);
            s[k + 1] = QString.FromText(texts[k + 1]);
            QMapData.Node* node = Module1.InsertStringPair(map, d, update, s + k, s + k + 1);
            // The test drops its own references right after each insert, so from here on only the
            // map keeps the strings alive.
            Module1.DestroyString(s + k);
            Module1.DestroyString(s + k + 1);
            // The two-QString payload lies in front of the node, key at node - 8 and value at node
            // - 4, so this reads the value.
            Assert.Equal(texts[k + 1], ((QString*)((int)node - 4))->ToString());
        }
        s[6] = QString.FromText("beta");
        s[7] = QString.FromText("delta");
        // s[6] is a separate QString with the text "beta", so the lookup has to match by text
        // rather than by address.
        Assert.True(Module1.ContainsKey(map, s + 6));
        Assert.False(Module1.ContainsKey(map, s + 7));
        Module1.DestroyString(s + 6);
        Module1.DestroyString(s + 7);

        // For the count to come back to before, the clear must free the header, every node block
        // and each string whose last reference the map held.
        Module1.ClearStringMap(map, d);
        Assert.Equal(before, Module1.LiveBlocks);
    }

    [Fact]
    public void KeyMapStoresIntsAndClearReleasesKeys()
    {
        IntMapHandle* map = New<IntMapHandle>(8);
        QMapData.Node** update = (QMapData.Node**)New<long>(8);
        // One QString slot and one int are reused for all three inserts, so the map must not keep
        // their addresses.
        QString* key = New<QString>(4);
        int* value = New<int>(4);
        int before = Module1.LiveBlocks;
        QMapData* d = QMapData.NewHeader();
        map->d = d;
        *update = (QMapData.Node*)d;
        for (int k = 0; k < 3; k++) {
            *key = QString.FromText("key" + k);
            *value = 100 + k;
            QMapData.Node* node = Module1.InsertKeyIntPair(map, d, update, key, value);
            Module1.DestroyString(key);
            Assert.Equal("key" + k, ((QString*)((int)node - 8))->ToString());
            // The int value sits at node - 4, just after the 4-byte key at node - 8.
            Assert.Equal(100 + k, Int(node, -4));
        }

        Module1.ClearKeyMap(map, d);
        Assert.Equal(before, Module1.LiveBlocks);
    }

    [Fact]
    public void TableListDetachesBeforeAppendingAndFreesWithTheLastHolder()
    {
        int before = Module1.LiveBlocks;
        grabber.StarsTisch* sirius = Table("Sirius", 7);
        grabber.StarsTisch* vega = Table("Vega", 3);
        StarListHandle* a = List<StarListHandle>();
        Module1.AppendStarEntry(a, sirius);
        Module1.AppendStarEntry(a, vega);
        Module1.DestroyStarsTisch(sirius);
        Module1.DestroyStarsTisch(vega);
        // delete puts each record block on the free list and overwrites its first 4 bytes, the
        // name. The names read back later can therefore only come from copies the list made.
        Module1.delete(sirius);
        Module1.delete(vega);

        StarListHandle* b = Share(a);
        int shared = Module1.LiveBlocks;
        // While a still holds the block, this release frees nothing. The balance at the end also
        // needs it to bring the block back to one holder, since Share(a) below raises the ref
        // again.
        Module1.ReleaseStorage(b);
        Assert.Equal(shared, Module1.LiveBlocks);
        Module1.delete(b);

        b = Share(a);
        grabber.StarsTisch* deneb = Table("Deneb", 1);
        // Appending to the shared block has to leave a untouched, so b gets a block of its own
        // with copied entries before Deneb is added.
        Module1.AppendStarEntry(b, deneb);
        Module1.DestroyStarsTisch(deneb);
        Module1.delete(deneb);
        Assert.Equal(2, Module1.ListSize((QListData*)a));
        Assert.Equal(3, Module1.ListSize((QListData*)b));
        for (int i = 0; i < 2; i++) {
            int mine = *(int*)Module1.ListAt((QListData*)a, i);
            int theirs = *(int*)Module1.ListAt((QListData*)b, i);
            // The two lists point at different record copies that hold the same name text and the
            // same stars at +4.
            Assert.NotEqual(mine, theirs);
            Assert.Equal(((QString*)mine)->ToString(), ((QString*)theirs)->ToString());
            Assert.Equal(Int((void*)mine, 4), Int((void*)theirs, 4));
        }
        Assert.Equal("Deneb", ((QString*)*(int*)Module1.ListAt((QListData*)b, 2))->ToString());

        Module1.ReleaseStorage(a);
        Module1.ReleaseStorage(b);
        Module1.delete(a);
        Module1.delete(b);
        // Both releases and both handle deletes bring the count back to before, so every record
        // copy and name is freed as well.
        Assert.Equal(before, Module1.LiveBlocks);
    }

    [Fact]
    public void IntListRemovesErasesAndDetaches()
    {
        int before = Module1.LiveBlocks;
        IntHandle* h = List<IntHandle>();
        for (int v = 10; v <= 50; v += 10) {
            *(int*)Module1.ListAppend((QListData*)h) = v;
        }
        // -1 and 5 both lie outside 0..4 for five items, and the size check below expects both
        // calls to remove nothing.
        Module1.RemoveListItemAt(h, -1);
        Module1.RemoveListItemAt(h, 5);
        Assert.Equal(5, Module1.ListSize((QListData*)h));

        IntHandle* other = Share(h);
        // h shares its block with other, so the removal is expected to give h its own block first,
        // while other keeps all five items.
        Module1.RemoveListItemAt(h, 1);
        Assert.Equal(new[] { 10, 30, 40, 50 }, Items(h));
        Assert.Equal(new[] { 10, 20, 30, 40, 50 }, Items(other));

        IntHandle.iterator* pos = New<IntHandle.iterator>(4);
        IntHandle.iterator* next = New<IntHandle.iterator>(4);
        // An iterator is a slot address. Index 1 of [10, 30, 40, 50] holds 30.
        pos->i = (int)Module1.ListAt((QListData*)h, 1);
        // The result is written to next and its address is returned. After 30 is erased, the later
        // slots move down, so the same address now holds 40.
        Assert.True(Module1.GetIteratorAt(h, next, pos) == next);
        Assert.Equal(new[] { 10, 40, 50 }, Items(h));
        Assert.Equal(40, *(int*)next->i);

        IntHandle* third = Share(h);
        Module1.DetachListHandle(h);
        // Only h moves to a new block, with the same items. third keeps the old block.
        Assert.NotEqual(*(int*)h, *(int*)third);
        Assert.Equal(Items(third), Items(h));

        Module1.FreeHandleList(h);
        Module1.FreeHandleList(other);
        Module1.FreeHandleList(third);
        // Only the three handles and two iterators stay.
        Assert.Equal(before + 5, Module1.LiveBlocks);
    }

    static int[] Items(IntHandle* h)
    {
        int[] items = new int[Module1.ListSize((QListData*)h)];
        for (int i = 0; i < items.Length; i++) {
            items[i] = *(int*)Module1.ListAt((QListData*)h, i);
        }
        return items;
    }

    [Fact]
    public void OtherHandlesFreeTheirBlockWithTheLastHolder()
    {
        Action<IntPtr>[] frees = {
            h => Module1.FreeOwnerList((ListOwnerHandle*)h),
            h => Module1.FreeBufferHandle((BufferHandle*)h),
            h => Module1.FreeTableHandle((TableHandle*)h),
            h => Module1.FreeSequenceHandle((SequenceHandle*)h),
        };
        foreach (Action<IntPtr> free in frees) {
            // All of these handle types hold one block pointer, so a ListOwnerHandle pair stands
            // in for each of them through a cast.
            ListOwnerHandle* h = List<ListOwnerHandle>();
            ListOwnerHandle* other = Share(h);
            // Taken once both holders exist, so the first free must leave the count unchanged and
            // the second must free exactly the one shared block.
            int shared = Module1.LiveBlocks;
            free((IntPtr)h);
            Assert.Equal(shared, Module1.LiveBlocks);
            free((IntPtr)other);
            Assert.Equal(shared - 1, Module1.LiveBlocks);
        }

        Action<IntPtr>[] detaches = {
            h => Module1.DetachOwnerList((ListOwnerHandle*)h),
            h => Module1.DetachBufferHandle((BufferHandle*)h),
            h => Module1.DetachContainerHandle((ContainerHandle*)h),
        };
        foreach (Action<IntPtr> detach in detaches) {
            ListOwnerHandle* h = List<ListOwnerHandle>();
            *(int*)Module1.ListAppend((QListData*)h) = 7;
            ListOwnerHandle* other = Share(h);
            int shared = Module1.LiveBlocks;
            detach((IntPtr)h);
            // Detaching a shared block adds one block, the copy, and h moves to it with the
            // element 7.
            Assert.Equal(shared + 1, Module1.LiveBlocks);
            Assert.NotEqual(*(int*)h, *(int*)other);
            Assert.Equal(7, *(int*)Module1.ListAt((QListData*)h, 0));
            // The old block's ref at +0 is back to 1, so the detach dropped h's reference.
            // ListDetach alone leaves that ref as it was.
            Assert.Equal(1, **(int**)other);
        }

        // A block that the handle holds alone: DetachBufferHandle leaves it as it is.
        BufferHandle* alone = List<BufferHandle>();
        int block = *(int*)alone;
        Module1.DetachBufferHandle(alone);
        Assert.Equal(block, *(int*)alone);
    }

    [Fact]
    public void NodeListCopiesEveryElementAndFreesThem()
    {
        int before = Module1.LiveBlocks;
        NodeListHandle* h = List<NodeListHandle>();
        for (int v = 1; v <= 3; v++) {
            // Each element is an 8-byte block. NodeCopy sizes its copies with _msize, so both
            // ints, v and -v, must reach the copy.
            int* element = New<int>(8);
            element[0] = v;
            element[1] = -v;
            *(int**)Module1.ListAppend((QListData*)h) = element;
        }
        NodeListHandle* other = Share(h);

        // With the block shared, h is expected to end up with its own slots, each pointing at a
        // new copy of the element.
        Module1.ClearNodeList(h);
        for (int i = 0; i < 3; i++) {
            int* mine = (int*)*(int*)Module1.ListAt((QListData*)h, i);
            int* theirs = (int*)*(int*)Module1.ListAt((QListData*)other, i);
            Assert.True(mine != theirs);
            Assert.Equal(i + 1, mine[0]);
            Assert.Equal(-(i + 1), mine[1]);
        }

        foreach (NodeListHandle* holder in new[] { (IntPtr)h, (IntPtr)other }) {
            QListData.Data* d = *(QListData.Data**)holder;
            // Deref returns false only when the count reaches 0, so FreeNodeList runs only for a
            // block's last holder. That frees the block and the elements its slots point to.
            if (!Module1.Deref((QBasicAtomicInt*)d)) {
                Module1.FreeNodeList(holder, d);
            }
        }
        // Only the two handles stay.
        Assert.Equal(before + 2, Module1.LiveBlocks);
    }

    [Fact]
    public void IntRangesCopyForwardAndBackwardThroughOverlap()
    {
        int* a = New<int>(4 * 6);
        for (int k = 0; k < 6; k++) {
            a[k] = k + 1;
        }
        // Copying [1, 2, 3] forward onto a[1..3] gives 1, 2, 3 there, as through a temporary, not
        // 1, 1, 1. The return value is the end of the destination, a + 1 + 3 = a + 4.
        Assert.True(Module1.CopyRangeForward(null, a, a + 3, a + 1) == a + 4);
        Assert.Equal(new[] { 1, 1, 2, 3, 5, 6 }, new[] { a[0], a[1], a[2], a[3], a[4], a[5] });
        // a[1..3] now holds 1, 2, 3. Copied to end at a + 5, they fill a[2..4], and the returned
        // start is a + 5 - 3 = a + 2.
        Assert.True(Module1.CopyRangeBackward(a + 1, a + 4, a + 5) == a + 2);
        Assert.Equal(new[] { 1, 1, 1, 2, 3, 6 }, new[] { a[0], a[1], a[2], a[3], a[4], a[5] });
        // An empty range copies nothing and returns the destination as given.
        Assert.True(Module1.CopyRangeForward(null, a, a, a + 5) == a + 5);
        Assert.Equal(6, a[5]);
    }

    [Fact]
    public void HandleSlotsAllocateRetargetCopyAndFree()
    {
        object x = "x", y = "y";
        HandleSlot* s = New<HandleSlot>(4 * 6);
        s[0].handle = (int)(IntPtr)GCHandle.Alloc(x);
        // Slot 1 gets a new handle of its own, not a copy of slot 0's handle value.
        Module1.AllocateHandle(null, s + 1, s);
        Assert.NotEqual(s[0].handle, s[1].handle);
        for (int k = 2; k < 6; k++) {
            s[k].handle = (int)(IntPtr)GCHandle.Alloc(y);
        }

        // Sets the targets of s[2] and s[3] to s[0]'s target, x. s[4] is past the range and keeps
        // y.
        Module1.FillHandleTargets(s + 2, s + 4, s);
        Assert.Same(x, Target(s[3]));
        Assert.Same(y, Target(s[4]));

        // GCHandle is a struct, but setting Target changes the handle itself, so s[2]'s slot now
        // leads to "z".
        GCHandle z = GCHandle.FromIntPtr((IntPtr)s[2].handle);
        z.Target = "z";
        // The ranges overlap and targets go over one at a time from the front. s[3] takes z from
        // s[2], then s[4] takes z from the updated s[3], so all three read z. The return value is
        // s + 3 + 2 = s + 5.
        Assert.True(Module1.CopyHandlesForward(s + 2, s + 4, s + 3, default, default, default) == s + 5);
        Assert.Equal(new object[] { "z", "z", "z" }, new[] { Target(s[2]), Target(s[3]), Target(s[4]) });

        GCHandle copy = GCHandle.FromIntPtr((IntPtr)s[1].handle);
        copy.Target = y;
        // Going from the back, s[2] first takes s[1]'s y and then s[1] takes s[0]'s x, so no
        // target is overwritten before it is copied. The returned start is s + 3 - 2 = s + 1.
        Assert.True(Module1.CopyHandlesBackward(s, s + 2, s + 3, default, default, default) == s + 1);
        Assert.Same(x, Target(s[1]));
        Assert.Same(y, Target(s[2]));

        for (int k = 0; k < 6; k++) {
            Module1.FreeHandle(null, s + k);
            // Freeing a slot also sets it to 0.
            Assert.Equal(0, s[k].handle);
        }
    }

    static object Target(HandleSlot slot)
    {
        return GCHandle.FromIntPtr((IntPtr)slot.handle).Target;
    }

    [Fact]
    public void LayoutHoldsThePanelUntilTheMouseEventLetsItGo()
    {
        Layout* layout = New<Layout>(36);
        CStat* panel = New<CStat>(48);
        QMouseEvent* e = New<QMouseEvent>(4);
        *(int*)e = 1;

        // The panel's address lands at +28, the slot that ResetAndForwardMouseEvent later clears.
        Assert.True(Module1.SetControlStatus(layout, panel));
        Module1.NoOpMouseEvent(layout, e);
        Assert.Equal((int)panel, Int(layout, 28));
        Assert.Equal(1, *(int*)e);

        Module1.ResetAndForwardMouseEvent(layout, e);
        Assert.Equal(0, Int(layout, 28));
        // The event's accepted flag is cleared, so the event goes on to the parent widget.
        Assert.Equal(0, *(int*)e);
    }

    /// <summary>A dialog with ten unchecked boxes and six panels, slot 0 of pair 0 selected.</summary>
    static SlotManager* Dialog()
    {
        // The block comes back zeroed, so the slot at +68 and the pair at +72 start at 0. Every
        // box starts unchecked and every panel starts with hidden 0.
        SlotManager* m = New<SlotManager>(120);
        for (int offset = 28; offset <= 64; offset += 4) {
            *(int*)((int)m + offset) = (int)New<QWidget>(4);
        }
        for (int offset = 92; offset <= 112; offset += 4) {
            *(int*)((int)m + offset) = (int)New<CStat>(48);
        }
        return m;
    }

    static int Box(SlotManager* m, int offset)
    {
        // Two reads: the box pointer stored at the offset, then the checked int at +0 of that box.
        return Int((void*)Int(m, offset), 0);
    }

    [Fact]
    public void ActiveSlotShowsItsPanelAndTheBoxesApplyToIt()
    {
        SlotManager* m = Dialog();
        Module1.SetOption3((CStat*)Int(m, 104), true);

        // Slot 1 with pair index 1 selects 92 + 8*1 + 4*1 = 104, the panel where option 3 was
        // turned on. Loading it checks box +36, option 3's box.
        Module1.SetActiveSlot(m, 1);
        Module1.SetSlotOffset(m, 1);
        Assert.Equal(1, Int(m, 68));
        for (int offset = 92; offset <= 112; offset += 4) {
            Assert.Equal(offset == 104 ? 0 : 1, Int((void*)Int(m, offset), 0));
        }
        Assert.Equal(1, Box(m, 36));
        Assert.Equal(0, Box(m, 40));

        *(int*)Int(m, 40) = 1;
        // Box +40 is option 2's box, so option 2 at +12 of panel 104 turns on and its refresh
        // count at +44 becomes 1. Panel 100 is left alone.
        Module1.ApplyFlagTwo(m);
        Assert.Equal(1, Int((void*)Int(m, 104), 12));
        Assert.Equal(1, Int((void*)Int(m, 104), 44));
        Assert.Equal(0, Int((void*)Int(m, 100), 12));

        // The pair index stays 1, so slot 0 shows the panel at 92 + 0 + 4 = 96.
        Module1.SetActiveSlot(m, 0);
        for (int offset = 92; offset <= 112; offset += 4) {
            Assert.Equal(offset == 96 ? 0 : 1, Int((void*)Int(m, offset), 0));
        }
    }

    [Fact]
    public void EveryBoxHandlerSetsItsOptionOnTheShownPanel()
    {
        SlotManager* m = Dialog();
        // Slot 2 with pair index 0 selects the panel at 92 + 16 = 108.
        Module1.SetActiveSlot(m, 2);
        Action<IntPtr>[] handlers = {
            c => Module1.ApplyFlagZero((SlotManager*)c),
            c => Module1.ApplyFlagOne((SlotManager*)c),
            c => Module1.ApplyFlagTwo((SlotManager*)c),
            c => Module1.ApplyFlagThree((SlotManager*)c),
            c => Module1.ApplyFlagFour((SlotManager*)c),
            c => Module1.ApplyFlagFive((SlotManager*)c),
            c => Module1.ApplyFlagSix((SlotManager*)c),
            c => Module1.ApplyFlagSeven((SlotManager*)c),
            c => Module1.ApplyFlagEight((SlotManager*)c),
            c => Module1.ApplyFlagNine((SlotManager*)c),
        };
        int[] boxes = { 28, 32, 40, 36, 44, 48, 52, 56, 60, 64 };
        // Only box v is checked when option v is applied: the handlers to panel 108 of slot 2, then
        // ApplyFlag to panel 92 of slot 0, whose options (none on) LoadOptionBoxes loads into the
        // boxes.
        for (int pass = 0; pass < 2; pass++) {
            // Pass 0 works on 108 - 0 = 108 and pass 1 on 108 - 16 = 92, the panel that
            // SetActiveSlot(m, 0) selects at the end of pass 0.
            int panel = Int(m, 108 - 16 * pass);
            for (int v = 0; v < 10; v++) {
                *(int*)Int(m, boxes[v]) = 1;
                if (pass == 0) {
                    handlers[v]((IntPtr)m);
                }
                else {
                    Module1.ApplyFlag(m, v);
                }
                *(int*)Int(m, boxes[v]) = 0;
                for (int k = 0; k < 10; k++) {
                    Assert.Equal(k <= v ? 1 : 0, Int((void*)panel, 4 + 4 * k));
                }
                // Each applied option adds one refresh, so after option v the count is v + 1.
                Assert.Equal(v + 1, Int((void*)panel, 44));
            }
            Module1.SetActiveSlot(m, 0);
        }

        // An unknown option sets nothing but still refreshes; an unknown slot reaches no panel.
        int shown = Int(m, 92);
        Module1.ApplyFlag(m, 10);
        // Panel 92 had 10 refreshes from pass 1, and option 10 adds the 11th.
        Assert.Equal(11, Int((void*)shown, 44));
        Module1.SetActiveSlot(m, 3);
        Module1.ApplyFlag(m, 0);
        // With slot 3 the count stays at 11.
        Assert.Equal(11, Int((void*)shown, 44));
    }
}
