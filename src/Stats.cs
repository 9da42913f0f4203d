namespace grabber
{
    /// <summary>
    /// A 32-byte table record: its name as a QString at +0, seven plain ints from +4.
    /// </summary>
    internal struct StarsTisch { }
}

/// <summary>
/// A stat panel: hidden at +0, options 0..9 at +4..+40 (1 while on), refresh count at +44.
/// 48 bytes.
/// </summary>
internal struct CStat { }

/// <summary>
/// The options dialog: ten option boxes (QWidget*) in 4-byte slots at +28..+64, the shown slot
/// 0..2 at +68, the panel within the pair at +72, and six CStat* at +92..+112, the pairs
/// (92, 96), (100, 104) and (108, 112). At least 120 bytes.
/// </summary>
internal struct SlotManager { }

/// <summary>
/// The panel layout: the CStat* that the mouse holds at +28. At least 36 bytes.
/// </summary>
internal struct Layout { }

internal unsafe partial class Module1
{
    /// <summary>
    /// StarsTisch's copy constructor: t shares other's name and copies its seven ints. Returns t.
    /// </summary>
    internal static grabber.StarsTisch* CopyStarsTisch(grabber.StarsTisch* t, grabber.StarsTisch* other)
    {
        CopyString((QString*)(int)t, (QString*)(int)other);
        memmove_s((void*)((int)t + 4), 28u, (void*)((int)other + 4), 28u);
        return t;
    }

    /// <summary>
    /// StarsTisch's destructor: releases the name.
    /// </summary>
    internal static void DestroyStarsTisch(grabber.StarsTisch* t)
    {
        DestroyString((QString*)(int)t);
    }

    /// <summary>
    /// Sets option 0 of the panel.
    /// </summary>
    internal static void SetOption0(CStat* s, bool on)
    {
        *(int*)((int)s + 4) = on ? 1 : 0;
    }

    /// <summary>
    /// Sets option 1 of the panel.
    /// </summary>
    internal static void SetOption1(CStat* s, bool on)
    {
        *(int*)((int)s + 8) = on ? 1 : 0;
    }

    /// <summary>
    /// Sets option 2 of the panel.
    /// </summary>
    internal static void SetOption2(CStat* s, bool on)
    {
        *(int*)((int)s + 12) = on ? 1 : 0;
    }

    /// <summary>
    /// Sets option 3 of the panel.
    /// </summary>
    internal static void SetOption3(CStat* s, bool on)
    {
        *(int*)((int)s + 16) = on ? 1 : 0;
    }

    /// <summary>
    /// Sets option 4 of the panel.
    /// </summary>
    internal static void SetOption4(CStat* s, bool on)
    {
        *(int*)((int)s + 20) = on ? 1 : 0;
    }

    /// <summary>
    /// Sets option 5 of the panel.
    /// </summary>
    internal static void SetOption5(CStat* s, bool on)
    {
        *(int*)((int)s + 24) = on ? 1 : 0;
    }

    /// <summary>
    /// Sets option 6 of the panel.
    /// </summary>
    internal static void SetOption6(CStat* s, bool on)
    {
        *(int*)((int)s + 28) = on ? 1 : 0;
    }

    /// <summary>
    /// Sets option 7 of the panel.
    /// </summary>
    internal static void SetOption7(CStat* s, bool on)
    {
        *(int*)((int)s + 32) = on ? 1 : 0;
    }

    /// <summary>
    /// Sets option 8 of the panel.
    /// </summary>
    internal static void SetOption8(CStat* s, bool on)
    {
        *(int*)((int)s + 36) = on ? 1 : 0;
    }

    /// <summary>
    /// Sets option 9 of the panel.
    /// </summary>
    internal static void SetOption9(CStat* s, bool on)
    {
        *(int*)((int)s + 40) = on ? 1 : 0;
    }

    /// <summary>
    /// Refreshes the panel after an option change; the repaint itself is Qt's, so it is counted.
    /// </summary>
    internal static void RefreshPanel(CStat* s)
    {
        *(int*)((int)s + 44) += 1;
    }

    /// <summary>
    /// Hides or shows the panel.
    /// </summary>
    internal static void SetHidden(CStat* s, bool hidden)
    {
        *(int*)((int)s) = hidden ? 1 : 0;
    }

    /// <summary>
    /// Loads the shown panel's ten options into the ten option boxes, in ApplyFlag's box order.
    /// A slot at +68 outside 0 to 2 selects no panel and leaves the boxes alone.
    /// </summary>
    internal static void LoadOptionBoxes(SlotManager* c)
    {
        int slot = *(int*)((int)c + 68);
        if (slot < 0 || slot > 2) {
            return;
        }
        int panel = *(int*)(4 * *(int*)((int)c + 72) + (int)c + 92 + 8 * slot);
        int[] boxes = { 28, 32, 40, 36, 44, 48, 52, 56, 60, 64 };
        for (int v = 0; v < 10; v++) {
            *(int*)*(int*)((int)c + boxes[v]) = *(int*)(panel + 4 + 4 * v);
        }
    }
}
