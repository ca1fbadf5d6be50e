/*
 * Lays out the active direct children of this widget in one row or column inside the widget's own
 * bounds, either packed from one edge or centred as a group. LateUpdate runs Reposition whenever
 * the needUpdate flag is raised, and MarkAsChanged raises it. Reposition picks a start offset with
 * one of the two CalcStartPosition overloads, places each child's leading edge at a running offset
 * while centring it on the other axis, and advances that offset with UpdateLocalOffset. In Fixed
 * mode ResizeItem forces every child widget to m_fixedItemSize, and the step between items uses
 * that size instead of the measured bounds. OnReposition listeners run after each pass.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Smart Grid")]
public sealed class UISmartGrid : UIWidget
{
    public enum DirectionType
    {
        Horizontal,
        Vertical,
    }
    public enum AlignementType
    {
        LeftOrTop,
        Center,
        RightOrBottom,
    }
    public enum ItemSizeType
    {
        Fixed,
        Dynamic,
    }

    /// <summary>
    /// Only the edge alignments read this: it insets the first item by one padding step, while the
    /// centred start ignores it.
    /// </summary>
    [SerializeField] bool m_padFirst;
    /// <summary>
    /// Gap between neighbouring items; x is used by horizontal layouts and y by vertical ones, and
    /// the other component is never read.
    /// </summary>
    [SerializeField] Vector2 m_padding = Vector2.zero;
    /// <summary>
    /// Item size for Fixed mode; both components must be positive or ResizeItem throws, and the
    /// main-axis component also sets the step between items.
    /// </summary>
    [SerializeField] Vector2 m_fixedItemSize = Vector2.zero;

    /// <summary>
    /// Dynamic steps by each child's measured bounds; Fixed resizes the children and steps by
    /// m_fixedItemSize.
    /// </summary>
    public ItemSizeType ItemSize = ItemSizeType.Dynamic;
    /// <summary>
    /// LeftOrTop and RightOrBottom mean left and right for horizontal layouts, and top and bottom
    /// for vertical ones.
    /// </summary>
    public AlignementType Alignement = AlignementType.Center;
    public DirectionType Direction;

    public List<EventDelegate> OnReposition;
    /// <summary>
    /// Passed only to the bounds measurement; which children get laid out is still decided by
    /// GetChildren's activeSelf test.
    /// </summary>
    public bool ConsiderInactive = false;

    /// <summary>
    /// Starts true, so the first LateUpdate lays out the children even before anything has been
    /// marked as changed.
    /// </summary>
    private bool needUpdate = true;

    /// <summary>
    /// Also callable from the inspector context menu. Results are written as localPosition, which
    /// fits because GetChildren returns only direct children of this transform.
    /// </summary>
    [ContextMenu("Execute")]
    public void Reposition()
    {
        // The grid area: its edges give the start offset for edge alignments, and its center is
        // the line children are centred on along the cross axis.
        Bounds bounds = CalculateBounds();
        float localOffset = 0;
        List<Transform> children = GetChildren(transform);

        // Fixed sizes are applied before anything is measured.
        if (ItemSize == ItemSizeType.Fixed)
            for (int i = 0; i < children.Count; i++)
                ResizeItem(children[i]);

        if (Alignement == AlignementType.Center)
        {
            // A centred layout needs the children's sizes to work out where the first one must
            // begin.
            localOffset = CalcStartPosition(bounds, children);
        }
        else
        {
            localOffset = CalcStartPosition(bounds);
        }

        for (int i = 0; i < children.Count; i++)
        {
            Transform child = children[i];

            // Subtracting an edge of these bounds below moves that edge, rather than the child's
            // pivot, onto localOffset.
            Bounds childBounds = NGUIMath.CalculateRelativeWidgetBounds(child, ConsiderInactive);
            Vector3 newPos = Vector3.zero;

            if (ItemSize == ItemSizeType.Fixed)
                ResizeItem(child);

            if (Direction == DirectionType.Horizontal)
            {
                switch (Alignement)
                {
                    case AlignementType.LeftOrTop:
                    case AlignementType.Center:
                        // Puts the left edge on localOffset, and Center flows left to right like
                        // LeftOrTop. Example: offset -100 and child bounds center 0, extents 20
                        // give x = -80, so the child spans -100 to -60.
                        newPos.x = localOffset - (childBounds.center.x - childBounds.extents.x);
                        // On the cross axis the child's center lines up with the grid's center.
                        newPos.y = bounds.center.y - childBounds.center.y;
                        break;
                    case AlignementType.RightOrBottom:
                        // Puts the right edge on localOffset, so items run leftward from the right
                        // side.
                        newPos.x = localOffset - (childBounds.center.x + childBounds.extents.x);
                        newPos.y = bounds.center.y - childBounds.center.y;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (Alignement)
                {
                    case AlignementType.LeftOrTop:
                    case AlignementType.Center:
                        newPos.x = bounds.center.x - childBounds.center.x;
                        // Puts the top edge on localOffset, and vertical Center flows downward
                        // like LeftOrTop.
                        newPos.y = localOffset - (childBounds.center.y + childBounds.extents.y);
                        break;
                    case AlignementType.RightOrBottom:
                        newPos.x = bounds.center.x - childBounds.center.x;
                        // Puts the bottom edge on localOffset, so items stack upward.
                        newPos.y = localOffset - (childBounds.center.y - childBounds.extents.y);
                        break;
                }
            }

            // The offset advances only after newPos is computed, so each child is placed with the
            // offset from before its own step.
            UpdateLocalOffset(ref localOffset, childBounds.extents);
            child.localPosition = newPos;
        }

        EventDelegate.Execute(OnReposition);
    }

    /// <summary>
    /// Besides the normal change handling, this schedules a Reposition for the next LateUpdate.
    /// </summary>
    public override void MarkAsChanged()
    {
        needUpdate = true;
        base.MarkAsChanged();
    }

    /// <summary>
    /// Returns direct children in sibling order whose own activeSelf is true; the parents' state is
    /// not consulted and ConsiderInactive has no effect here.
    /// </summary>
    static public List<Transform> GetChildren(Transform root)
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            if (child.gameObject.activeSelf)
                list.Add(child);
        }

        return list;
    }

    /// <summary>
    /// Unlike GetChildren, returns every direct child whatever its active state, skipping only
    /// entries that compare equal to null.
    /// </summary>
    public List<Transform> GetChildList()
    {
        Transform myTrans = transform;
        List<Transform> list = new List<Transform>();

        for (int i = 0; i < myTrans.childCount; ++i)
        {
            Transform child = myTrans.GetChild(i);
            if (child) list.Add(child);
        }
        return list;
    }

    /// <summary>
    /// Start offset for Center: it walks back from the grid center by half the row length, so the
    /// first child's leading edge begins there and the row ends up symmetric. Integer division
    /// picks the first Count / 2 children.
    /// </summary>
    private float CalcStartPosition(Bounds bounds, List<Transform> children)
    {
        float localOffset = 0;

        if (Direction == DirectionType.Horizontal)
        {
            localOffset = bounds.center.x;
        }
        else
        {
            localOffset = bounds.center.y;
        }

        // Odd count: the middle child straddles the center. Widths 20, 30 and 40 with padding 10
        // give -(20 + 10) - 15 = -45, so the middle child spans -15 to 15.
        bool isOdd = (children.Count % 2) == 1;
        if (isOdd)
        {
            for (int i = 0; i < children.Count / 2; i++)
            {
                Bounds childBounds = NGUIMath.CalculateRelativeWidgetBounds(children[i], ConsiderInactive);

                if (Direction == DirectionType.Horizontal)
                {
                    localOffset -= childBounds.size.x + m_padding.x;
                }
                else
                {
                    // Vertical rows run downward, so the start moves up (+y) instead of left.
                    localOffset += childBounds.size.y + m_padding.y;
                }
            }

            Bounds centerBounds = NGUIMath.CalculateRelativeWidgetBounds(children[children.Count / 2], ConsiderInactive);

            if (Direction == DirectionType.Horizontal)
            {
                localOffset -= centerBounds.extents.x;
            }
            else
            {
                localOffset += centerBounds.extents.y;
            }
        }
        else
        {
            // Even count: the center falls in the middle of the gap between the two central
            // children. Widths 20 and 30 with padding 10 give -20 - 5 = -25, which puts them at
            // -25..-5 and 5..35. With no children this branch still runs and returns the center
            // shifted by half a padding.
            for (int i = 0; i < children.Count / 2; i++)
            {
                Bounds childBounds = NGUIMath.CalculateRelativeWidgetBounds(children[i], ConsiderInactive);
                if (Direction == DirectionType.Horizontal)
                {
                    localOffset -= childBounds.size.x;
                }
                else
                {
                    localOffset += childBounds.size.y;
                }

                // Only the gaps inside the first half are added here; the gap that straddles the
                // center is the half padding below.
                if (i > 0)
                {
                    if (Direction == DirectionType.Horizontal)
                    {
                        localOffset -= m_padding.x;
                    }
                    else
                    {
                        localOffset += m_padding.y;
                    }
                }
            }

            if (Direction == DirectionType.Horizontal)
            {
                localOffset -= m_padding.x / 2;
            }
            else
            {
                localOffset += m_padding.y / 2;
            }
        }

        return localOffset;
    }

    /// <summary>
    /// The edge start is measured from bounds.center at ±extents. Center
    /// gets 0 here.
    /// </summary>
    private float CalcStartPosition(Bounds bounds)
    {
        float localOffest = 0;
        float firstPad = 0;

        // m_padFirst insets the first item by one padding step along the main axis.
        if (m_padFirst)
        {
            if (Direction == DirectionType.Horizontal)
            {
                firstPad = m_padding.x;
            }
            else
            {
                firstPad = m_padding.y;
            }
        }

        if (Direction == DirectionType.Horizontal)
        {
            switch (Alignement)
            {
                case AlignementType.LeftOrTop:
                    // Example: center.x 0, extents.x 100, padding.x 10 and m_padFirst give a start
                    // of -90.
                    localOffest = bounds.center.x - bounds.extents.x + firstPad;
                    break;
                case AlignementType.RightOrBottom:
                    localOffest = bounds.center.x + bounds.extents.x - firstPad;
                    break;
                default:
                    break;
            }
        }
        else
        {
            switch (Alignement)
            {
                case AlignementType.LeftOrTop:
                    // Vertical LeftOrTop starts at the top edge, and firstPad is subtracted
                    // because the items then stack downward. Example: center.y 0, extents.y 50,
                    // padding.y 8 give 42.
                    localOffest = bounds.center.y + bounds.extents.y - firstPad;
                    break;
                case AlignementType.RightOrBottom:
                    localOffest = bounds.center.y - bounds.extents.y + firstPad;
                    break;
            }
        }

        return localOffest;
    }

    /// <summary>
    /// Runs at most one Reposition per frame, in edit mode too. The flag is cleared only after
    /// Reposition returns, so when Reposition throws the flag stays set and the layout runs again
    /// on the next frame.
    /// </summary>
    private void LateUpdate()
    {
        if (needUpdate)
        {
            Reposition();
            needUpdate = false;
        }
    }

    /// <summary>
    /// Children without a UIWidget are left untouched. Sizes are rounded to whole units, so 40.6
    /// becomes 41. The width is applied before the height is checked, so when the height check
    /// throws the new width has already been set.
    /// </summary>
    private void ResizeItem(Transform item)
    {
        UIWidget widget = item.GetComponent<UIWidget>();

        if (widget)
        {
            if (m_fixedItemSize.x > 0)
            {
                widget.width = Mathf.RoundToInt(m_fixedItemSize.x);
            }
            else
            {
                throw new UnityException("Please set a width for fixed item size");
            }

            if (m_fixedItemSize.y > 0)
            {
                widget.height = Mathf.RoundToInt(m_fixedItemSize.y);
            }
            else
            {
                throw new UnityException("Please set a height for fixed item size");
            }
        }
    }

    /// <summary>
    /// Moves the running offset past one item plus its padding. Dynamic uses the item's measured
    /// size (extents times two), and Fixed uses m_fixedItemSize whatever the child measures.
    /// Example: horizontal LeftOrTop, width 40, padding 10 and offset -100 give -50.
    /// </summary>
    private void UpdateLocalOffset(ref float localOffset, Vector3 extents)
    {
        float padSize = 0;

        if (ItemSize == ItemSizeType.Dynamic)
        {
            if (Direction == DirectionType.Horizontal)
            {
                padSize = extents.x * 2 + m_padding.x;
            }
            else
            {
                padSize = extents.y * 2 + m_padding.y;
            }
        }
        else
        {
            if (Direction == DirectionType.Horizontal)
            {
                padSize = m_fixedItemSize.x + m_padding.x;
            }
            else
            {
                padSize = m_fixedItemSize.y + m_padding.y;
            }
        }


        // The direction of travel matches the edge placement in Reposition: rightward or downward
        // for LeftOrTop and Center, leftward or upward for RightOrBottom.
        switch (Alignement)
        {
            case AlignementType.LeftOrTop:
                if (Direction == DirectionType.Horizontal)
                {
                    localOffset += padSize;
                }
                else
                {
                    localOffset -= padSize;
                }
                break;
            case AlignementType.RightOrBottom:
                if (Direction == DirectionType.Horizontal)
                {
                    localOffset -= padSize;
                }
                else
                {
                    localOffset += padSize;
                }
                break;
            case AlignementType.Center:
                if (Direction == DirectionType.Horizontal)
                {
                    localOffset += padSize;
                }
                else
                {
                    localOffset -= padSize;
                }
                break;
            default:
                break;
        }
    }
}
