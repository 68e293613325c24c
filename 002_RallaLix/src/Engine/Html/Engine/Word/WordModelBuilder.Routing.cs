using RallaLix.Java.Util;
using RallaLix;
using RallaLix.Java.Lang;
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Paged;
using RallaLix.Engine.Html.Engine.Paint;

namespace RallaLix.Engine.Html.Engine.Word
{
public sealed partial class WordModelBuilder
{
    /**
   * Lays side-by-side boxes out as a one-row table, one cell per box with spacer
   * cells for the gaps between them; a table is emitted for every page the row
   * crosses.
   */
  private void EmitSideBySideRow(List<Box> boxes, Frame frame, float top, float bottom)
  {
    // The row spans every page from the one holding top through the one holding bottom; one table
    // is built per page and all share the same column list.
    int firstPage = PageIndexAt(top);
    int lastPage = PageIndexOfRange(top, bottom);
    float left = boxes.Get(0).BorderLeft();
    List<int?> columns = new ArrayList<int?>();
    List<int?> cellIndexes = new ArrayList<int?>();
    float right = left;
    foreach (Box box in boxes)
    {
      // A gap of half a unit or more gets its own spacer column so each cell keeps its horizontal
      // position; smaller gaps are absorbed. Example: boxes at 0..100 and 130..200 give columns
      // 100, 30, 70 with cell indexes 0 and 2.
      if (box.BorderLeft() - right >= 0.5f)
        columns.Add(JMath.Max(1, ToTwips(box.BorderLeft() - right)));
      // Recorded before the box's own column is added, so it is the index of that box's cell,
      // skipping any spacer before it.
      cellIndexes.Add(columns.Size());
      // Widths are floored at 1 so a zero-width box or gap still yields a valid column.
      columns.Add(JMath.Max(1, ToTwips(box.BorderWidth())));
      right = box.BorderLeft() + box.BorderWidth();
    }

    // The table indent is measured from the frame's left edge to the first box, so the first box
    // must be the leftmost.
    int indent = ToTwips(left - frame.left);
    List<WordModel.Table> tables = new ArrayList<WordModel.Table>();
    for (int pageIndex = firstPage; pageIndex <= lastPage; pageIndex++)
    {
      WordModel.Table table = new WordModel.Table();
      table.indent = indent;
      WordModel.Row row = new WordModel.Row();
      foreach (int? column in columns)
      {
        int width = column.Value;
        table.columns.Add(width);
        WordModel.Cell cell = new WordModel.Cell();
        cell.width = width;
        row.cells.Add(cell);
      }
      table.rows.Add(row);
      tables.Add(table);
    }

    // Only the first page's table is positioned at top here; later slices are placed below, after
    // their cell content is known.
    PlaceBlock(frame, top, (WordModel.Block)tables.Get(0));
    for (int index = 0; index < boxes.Size(); index++)
    {
      Box box = boxes.Get(index);
      int cellIndex = cellIndexes.Get(index).Value;
      Frame cellFrame = new Frame(box.BorderLeft(), box.BorderLeft() + box.BorderWidth(), top, false);
      // Content always starts in the first page's table; the splitter moves it into later tables
      // when it crosses a page.
      cellFrame.out_ = tables.Get(0).rows.Get(0).cells.Get(cellIndex).blocks;
      cellFrame.page = firstPage;
      cellFrame.splitter = new Anon_PageSplitter_5(this, tables, firstPage, cellFrame, cellIndex);

      if (box is ReplacedBox)
        ImportReplaced((ReplacedBox)(object)box, cellFrame);
      else
        RouteBox(box, cellFrame);
    }

    // Slice heights: the first slice starts at top, the last ends at bottom, the ones between run
    // from content top to content end of their page. Example: top 700 on a page ending at 800,
    // bottom 150 on the next page with content top 50 gives heights 100 and 100.
    for (int slice = 0; slice < tables.Size(); slice++)
    {
      int pageIndex = firstPage + slice;
      Page page = segmentPages.Get(pageIndex);
      float sliceTop = slice == 0 ? top : page.GetContentTop();
      float sliceBottom = slice == tables.Size() - 1 ? bottom : PageFillBottom(page, false);
      WordModel.Table table = tables.Get(slice);
      WordModel.Row row = table.rows.Get(0);
      row.height = JMath.Max(1, ToTwips(sliceBottom - sliceTop));

      // Every cell is finished, including spacer cells that received no content.
      foreach (WordModel.Cell cell in row.cells)
        EnsureTrailingParagraph(cell);

      if (slice > 0)
      {
        if (frame.body)
        {
          /* In the body, a thin separator paragraph is placed at the top of each
           * following page, ahead of that page's slice of the table. */
          WordModel.Paragraph separator = CreateSpacerParagraph(0.75f);
          AdvanceToPage(frame, page.GetContentTop(), (WordModel.Block)separator);
          FrameBlocks(frame).Add(separator);
        }
        else
        {
          // Outside the body, a later slice needs the frame moved to that page instead of a
          // separator paragraph.
          MoveToPage(frame, pageIndex);
        }
      }

      if (frame.body)
        AddTableAfterPending(frame, table);
      else
        FrameBlocks(frame).Add(table);
    }

    // The frame continues below the whole row, on its last page.
    frame.cursor = bottom;
  }


  /**
 * Whether the box's top lies at or below the current floor.
 */
  private bool StartsBelowFloor(Box box)
  {
    // Half a unit of tolerance so a box starting just above the floor through rounding still
    // counts as below it.
    return box.BorderTop() >= lowestBlockTop - 0.5f;
  }

  /** A subtree with zero opacity paints nothing and is dropped. */
  private static bool HasZeroOpacity(Box box)
  {
    return box.style != null && box.style.Opacity() <= 0.001f;
  }


  /**
 * Routes one body box, keeping the floor and the level it may change for the
 * duration of the walk below it.
 */
  private void RouteBox(Box box, Frame frame)
  {
    // Every 256th routed box resets the counter and runs the periodic step.
    if (++routedBoxCount >= 256) { routedBoxCount = 0; CheckTerminated(); }

    if (HasZeroOpacity(box))
      return;

    // The floor and level are changed only for this subtree and are restored in the finally block,
    // even if routing throws.
    float savedFloor = lowestBlockTop;
    int savedLevel = currentOutlineLevel;
    // A negative value from the level lookup leaves the inherited level in place.
    if (accessibleOutput && HeadingLevel(box) >= 0)
      currentOutlineLevel = HeadingLevel(box);

    if (box is BlockBox && box.style != null && !outlineSuppressed && !((BlockBox)(object)box).rootBox
        && (box.element == null || !box.element.Is_(baa.bgq.hn()) && !box.element.Is_(baa.bgq.hO()))
        && JString.Matches(box.style.Keyword(baa.bgq.aaR()), baa.bgq.agT()))
    {
      BlockBox block = (BlockBox)(object)box;
      // A matching block lowers the floor to its padding bottom at most; min keeps a tighter floor
      // set by an ancestor.
      lowestBlockTop = JMath.Min(lowestBlockTop, block.y + block.height + block.padding.bottom);
    }

    try
    {
      ConvertBox(box, frame);
    }
    finally
    {
      lowestBlockTop = savedFloor;
      currentOutlineLevel = savedLevel;
    }
  }

  private void ConvertBox(Box box, Frame frame)
  {
    // Captured boxes become pictures and are not flowed, so none of the block handling below
    // applies.
    if (IsCaptured(box))
    {
      CaptureAsPicture(box, frame);
      return;
    }

    if (box is BlockBox)
    {
      BlockBox block = (BlockBox)(object)box;
      /* An invisible block without children or lines takes no space. */
      if (block.style != null && !block.style.IsVisible() && block.GetChildren().IsEmpty() && block.lines.IsEmpty())
        return;

      // Elements with one of the listed tags are skipped, except while the outlineSuppressed flag is set.
      if (!outlineSuppressed && IsSkippedElement(block.element))
        return;

      BlockBox.Kind? kind = block.kind;
      if (kind == BlockBox.Kind.TABLE)
      {
        ConvertTable(block, frame);
        return;
      }

      // Column and column-group boxes carry no content of their own.
      if (kind == BlockBox.Kind.TABLE_COLUMN || kind == BlockBox.Kind.TABLE_COLUMN_GROUP)
        return;

      if (kind == BlockBox.Kind.LIST_ITEM && block.marker != null)
      {
        // The frame is flushed before the marker is stored so a marker from an earlier item cannot
        // attach to this one.
        FlushListMarker(frame);
        ListMarkerPending pending = new ListMarkerPending();
        pending.box = block.marker;
        frame.marker = pending;
      }

      AffineTextBox(block, frame);

      /* A list marker still pending after the item's content is flushed. */
      ListMarkerPending listMarker = block.kind == BlockBox.Kind.LIST_ITEM ? frame.marker : null;

      if (IsDecorated(block))
      {
        ConvertDecoratedBlock(block, frame);
      }
      else if (!block.lines.IsEmpty() && !HoldsOnlyFloats(block))
      {
        EmitLinesWithFloats(block, frame);
      }
      else
      {
        Visit((Box)block, frame, (ListMarkerPending)null);
      }

      // The marker is flushed only if nothing consumed it, so an item with no text still shows its
      // marker.
      if (listMarker != null && frame.marker == listMarker)
        FlushListMarker(frame);

      return;
    }

    if (box is ReplacedBox && box.IsBlockLevel())
    {
      ImportReplaced((ReplacedBox)(object)box, frame);
      return;
    }

    /* An inline box: only its captured descendants are routed here. */
    if (box is InlineBox)
    {
      List<Box> captures = new ArrayList<Box>(0);
      CollectCapturedChildren(box, captures);
      foreach (Box capture in captures)
        CaptureAsPicture(capture, frame);
    }
  }

  private static bool IsSkippedElement(RallaLix.Engine.Html.Engine.Dom.Element element)
  {
    if (element == null)
      return false;
    string tag = element.GetTagName();
    return JString.Equals(tag, baa.bgq.agt()) || JString.Equals(tag, baa.bgq.agU()) ||
           JString.Equals(tag, baa.bgq.agu()) || JString.Equals(tag, baa.bgq.agV()) ||
           JString.Equals(tag, baa.bgq.agv()) || JString.Equals(tag, baa.bgq.agW()) ||
           JString.Equals(tag, baa.bgq.agw()) || JString.Equals(tag, baa.bgq.agX()) ||
           JString.Equals(tag, baa.bgq.agx()) || JString.Equals(tag, baa.bgq.agY());
  }

  /** The box's transform, if its style has one that is not the identity. */
  private static AffineTransform NonIdentityTransform(Box box, ComputedStyle style)
  {
    AffineTransform transform = style == null ? null : Painter.TransformOf(box, style);
    return transform == null || transform.IsIdentity() ? null : transform;
  }

  /**
 * Whether the box is captured as a picture instead of being flowed: floats (under
 * the conditions below), absolutely positioned boxes and transformed boxes. Text,
 * inline boxes, the root, table cells and table rows never are.
 */
  private bool IsCaptured(Box box)
  {
    ComputedStyle style = box.style;
    // While outlineSuppressed is set nothing is captured, so all content flows.
    if (style == null || outlineSuppressed || box is TextBox || box is InlineBox)
      return false;

    if (box is BlockBox)
    {
      BlockBox block = (BlockBox)(object)box;
      if (block.rootBox || block.kind == BlockBox.Kind.TABLE_CELL || block.kind == BlockBox.Kind.TABLE_ROW)
        return false;
    }

    bool floated;
    // A float is captured unless its parent's style keyword matches the listed value, or the
    // parent holds only floats and nothing overlaps the float. Inside a table cell it is captured
    // only when something else paints across its band.
    if (style.IsFloating() &&
        (box.parent == null || box.parent.style == null ||
         !JString.Matches(box.parent.style.Keyword(baa.bgq.jb()), baa.bgq.agS())) &&
        !(HoldsOnlyFloats(box.parent) && !IsOverlappedInCell(box, false)))
    {
      floated = IsInsideTableCell(box) ? IsOverlappedInCell(box, true) : true;
    }
    else
    {
      floated = false;
    }

    return floated || style.IsAbsolutelyPositioned() || NonIdentityTransform(box, style) != null;
  }

  /**
 * Whether the nearest block with an element holds no visible text and, among its
 * in-flow children, only floats and flat non-inline boxes - at least one float.
 */
  private static bool HoldsOnlyFloats(Box box)
  {
    // Anonymous blocks are skipped upward so the check runs on the block that carries an element.
    while (box is BlockBox && box.element == null && box.parent is BlockBox)
      box = box.parent;

    if (!(box is BlockBox))
      return false;
    BlockBox block = (BlockBox)(object)box;
    foreach (LineBox line in block.lines)
      foreach (InlineFragment fragment in line.fragments)
        if (fragment.text != null && JString.Length(JString.Trim(fragment.text)) > 0)
          return false;

    bool hasFloat = false;
    foreach (Box child in block.GetChildren())
    {
      if (child is TextBox || child.IsAbsolute())
        continue;
      if (child.IsFloating())
        hasFloat = true;
      else if (child.BorderHeight() > 0.5f || child is InlineBox)
        return false;
    }

    return hasFloat;
  }

  /** Whether the box lies inside a table cell. */
  private static bool IsInsideTableCell(Box box)
  {
    for (Box ancestor = box.parent; ancestor != null; ancestor = ancestor.parent)
      if (ancestor is BlockBox && ((BlockBox)(object)ancestor).kind == BlockBox.Kind.TABLE_CELL)
        return true;
    return false;
  }


  /**
 * Whether something else paints across the box's vertical extent within its
 * enclosing table cell (or the root, when there is none): visible text of other
 * boxes, or other non-absolute element boxes. The result is cached per box.
 */
  private bool IsOverlappedInCell(Box box, bool floatCase)
  {
    // Float and non-float results use separate caches because the same box gives different answers
    // per case.
    Map<Box, bool?> cache = floatCase ? handledFragmentBoxes : handledBoxes;
    bool? result = cache.Get(box);
    if (result == null)
    {
      Box container = box.parent;
      // Climbs to the nearest table cell, or to the root when there is no cell.
      while (container != null && container.parent != null &&
             !(container is BlockBox &&
               ((BlockBox)(object)container).kind == BlockBox.Kind.TABLE_CELL))
        container = container.parent;
      float top = box.BorderTop();
      // A box without a parent is treated as overlapped.
      result = container == null || PaintsAcrossBand(container, box, top, top + box.BorderHeight(), floatCase);
      cache.Put(box, result);
    }
    return result.Value;
  }

  /**
 * Whether the subtree of the container, apart from the target, holds visible text or
 * an element box overlapping the band from top to bottom. Floats count only when
 * asked for and when they overlap the band.
 */
  private static bool PaintsAcrossBand(Box container, Box target, float top, float bottom, bool floatCase)
  {
    if (container == target)
      return false;

    if (container is BlockBox)
    {
      foreach (LineBox line in ((BlockBox)(object)container).lines)
        if (line.y < bottom - 0.5f && line.y + line.height > top + 0.5f)
          foreach (InlineFragment fragment in line.fragments)
            if (fragment.text != null && JString.Length(JString.Trim(fragment.text)) > 0 && !IsAncestorOrSelf(target, fragment.box))
              return true;
    }

    foreach (Box child in container.GetChildren())
    {
      if (child == target || (child is TextBox) || child.IsAbsolute())
        continue;

      bool overlaps = child.BorderHeight() > 0.5f && child.BorderTop() < bottom - 0.5f &&
                      child.BorderTop() + child.BorderHeight() > top + 0.5f;
      // A float outside the target counts only in the float case and only when it overlaps;
      // otherwise it and its subtree are skipped.
      if (child.IsFloating() && !IsAncestorOrSelf(child, target))
      {
        if (!(floatCase && overlaps))
          continue;
        return true;
      }
      if (child is BlockBox && child.element != null && overlaps && !IsAncestorOrSelf(child, target))
        return true;
      // Non-overlapping children are still searched, since their descendants may reach into the
      // band.
      if (PaintsAcrossBand(child, target, top, bottom, floatCase))
        return true;
    }
    return false;
  }

  /** Whether the box is the ancestor itself or lies inside it. */
  private static bool IsAncestorOrSelf(Box ancestor, Box box)
  {
    for (Box current = box; current != null; current = current.parent)
      if (current == ancestor)
        return true;
    return false;
  }

  /**
 * A block with line boxes: floats starting at or above its first line go before its
 * lines, the others after them.
 */
  private void EmitLinesWithFloats(BlockBox block, Frame frame)
  {
    List<Box> floats = new ArrayList<Box>(0);
    CollectFlowedFloats(block, floats);
    float firstLine = block.lines.Get(0).y;
    foreach (Box before in floats)
    {
      // A float whose top is within half a unit of the first line goes before the lines; the same
      // test split keeps each float placed exactly once.
      if (before.BorderTop() <= firstLine + 0.5f)
        RouteFloat(before, frame);
    }
    EmitBlockContent(block, frame);
    foreach (Box after in floats)
    {
      if (after.BorderTop() > firstLine + 0.5f)
        RouteFloat(after, frame);
    }
  }

  /** Collects the flowed floats among the children, looking through inline boxes. */
  private void CollectFlowedFloats(Box box, List<Box> floats)
  {
    foreach (Box child in box.GetChildren())
    {
      // Captured floats are left out; they are routed as pictures through the capture path.
      if (child.IsFloating() && (child is BlockBox || child is ReplacedBox) && !IsCaptured(child))
      {
        floats.Add(child);
        continue;
      }
      if (child is InlineBox)
        CollectFlowedFloats(child, floats);
    }
  }

  private void RouteFloat(Box box, Frame frame)
  {
    // Inline-level replaced boxes take the replaced-box path; everything else is routed as a body
    // box.
    if (box is ReplacedBox && !(box is BlockBox))
    {
      ImportReplaced((ReplacedBox)(object)box, frame);
      return;
    }
    RouteBox(box, frame);
  }

  /** Collects the captured children, looking through inline boxes. */
  private void CollectCapturedChildren(Box box, List<Box> captures)
  {
    foreach (Box child in box.GetChildren())
    {
      if (IsCaptured(child))
        captures.Add(child);
      else if (child is InlineBox)
        CollectCapturedChildren(child, captures);
    }
  }

  /**
 * Captures a box as an anchored picture at its painted rect. A box crossing pages is
 * sliced: every following page gets its own picture, clipped to that page's content
 * area.
 */
  private void CaptureAsPicture(Box box, Frame frame)
  {
    WordModelBuilder.BoxCapture capture = new WordModelBuilder.BoxCapture();
    capture.builder = this;
    capture.box = box;
    if (HasZeroOpacity(capture.box))
      return;

    ComputedStyle style = capture.box.style;
    capture.transform = NonIdentityTransform(capture.box, style);
    Rectangle2D rect = capture.transform == null
        ? capture.box.BorderRect()
        : capture.transform.CreateTransformedShape(capture.box.BorderRect()).GetBounds2D();
    bool clipped = style != null &&
                   (JString.Matches(style.Keyword(baa.bgq.aaQ()), baa.bgq.agT()) ||
                    JString.Matches(style.Keyword(baa.bgq.aaR()), baa.bgq.agT()));
    // A clipped box under 1.5 units either way paints nothing worth capturing.
    if (clipped && (rect.GetWidth() < 1.5 || rect.GetHeight() < 1.5))
      return;

    // Only an untransformed, unclipped box is grown to its painted extent, so overflowing content
    // is kept in the picture.
    if (capture.transform == null && !clipped)
    {
      float[] extent = renderedDocument.GetPainter().ExtentOf(capture.box);
      if (extent != null && extent[2] > extent[0] && extent[3] > extent[1])
        rect = rect.CreateUnion(new Rectangle2D.Float(extent[0], extent[1], extent[2] - extent[0], extent[3] - extent[1]));
    }

    if (rect.GetWidth() < 0.5 || rect.GetHeight() < 0.5 || style != null && !style.IsVisible())
      return;

    if (capture.box is BlockBox && ReferenceTextBox((BlockBox)(object)capture.box, capture.transform, frame))
      return;

    int firstPage = PageIndexAt((float)rect.GetY());
    int lastPage = PageIndexOfRange((float)rect.GetMinY(), (float)rect.GetMaxY());
    bool paintOwn = (!(capture.box is ReplacedBox) || !((ReplacedBox)(object)capture.box).HasImage()) &&
                    AffineUprightOnly(capture.box, capture.transform);

    // Later pages are sliced first, from last back to one after the first; the remaining rect is
    // then cut to the first page's content bottom.
    if (!outlineSuppressed && lastPage > firstPage)
    {
      for (int pageIndex = lastPage; pageIndex > firstPage; pageIndex--)
      {
        WordModelBuilder.SliceCapture slice = new WordModelBuilder.SliceCapture();
        slice.capture = capture;
        Page page = segmentPages.Get(pageIndex);
        float top = JMath.Max((float)rect.GetY(), page.GetContentTop());
        float bottom = JMath.Min((float)rect.GetMaxY(), page.GetContentBottom());
        // Slices thinner than half a unit on a page are skipped.
        if (!(bottom - top < 0.5f))
        {
          slice.sliceRect = new Rectangle2D.Float((float)rect.GetX(), top, (float)rect.GetWidth(), bottom - top);
          WordModel.Image sliceImage = paintOwn
              ? WithTextSuppressed<WordModel.Image>(new System.Func<WordModel.Image>(slice.Paint))
              : SnapshotClipped(slice.capture.box, slice.sliceRect);
          if (sliceImage != null)
            AddPageOverlay(page, (WordModel.Inline)AnchorImage(sliceImage, slice.sliceRect, page));
        }
      }

      Page first = segmentPages.Get(firstPage);
      rect = new Rectangle2D.Float((float)rect.GetX(), (float)rect.GetY(), (float)rect.GetWidth(),
                                   first.GetContentBottom() - (float)rect.GetY());
      if (rect.GetHeight() < 0.5)
        return;
    }

    WordModel.Image picture = null;
    // An untransformed image on one page is used directly, at its content rect instead of the
    // border rect.
    if (capture.transform == null && lastPage == firstPage && capture.box is ReplacedBox &&
        ((ReplacedBox)(object)capture.box).HasImage())
    {
      picture = InlineImage((ReplacedBox)(object)capture.box);
      rect = new Rectangle2D.Float(capture.box.x, capture.box.y, capture.box.width, capture.box.height);
    }

    if (picture == null)
    {
      WordModelBuilder.WholeCapture whole = new WordModelBuilder.WholeCapture();
      whole.capture = capture;
      whole.isTable = whole.capture.box is BlockBox &&
                  ((BlockBox)(object)whole.capture.box).kind == BlockBox.Kind.TABLE;
      whole.rect = rect;
      if (paintOwn)
        picture = WithTextSuppressed<WordModel.Image>(new System.Func<WordModel.Image>(whole.Paint));
      else
        picture = whole.capture.transform != null && !whole.isTable
            ? SnapshotCropped(whole.capture.box, whole.rect)
            : SnapshotClipped(whole.capture.box, whole.rect);
    }

    if (picture == null)
      return;

    int anchorIndex = PageIndexAt((float)rect.GetY());
    // The anchor page index is clamped to the last page, since the rect may start past the paged
    // range.
    Page anchorPage = segmentPages.Get(JMath.Min(anchorIndex, segmentPages.Size() - 1));
    WordModel.Anchored anchored = AnchorImage(picture, rect, anchorPage);
    anchored.props = new WordModel.RunProps();
    PlaceInline((WordModel.Inline)anchored, (float)rect.GetY(), anchorIndex, frame);
    if (paintOwn)
      AffineBlocks(capture.box, capture.transform, frame);
  }


  /**
 * Whether the block is the only block the collection walk yields for it.
 */
  private bool IsSoleGatheredBlock(BlockBox block)
  {
    List<BlockBox> blocks = new ArrayList<BlockBox>();
    GatherBlocks((Box)block, blocks, null);
    return blocks.Size() == 1 && blocks.Get(0) == block;
  }

  /**
 * The block as an inline shape: its captured picture, with the block's content laid
 * out inside, inset by its border and padding. No picture, no shape.
 */
  private WordModel.Shape InlineShapeOf(BlockBox block)
  {
    WordModelBuilder.BorderBoxCapture capture = new WordModelBuilder.BorderBoxCapture();
    capture.builder = this;
    capture.block = block;

    WordModel.Image image = WithTextSuppressed<WordModel.Image>(new System.Func<WordModel.Image>(capture.Paint));
    if (image == null)
      return null;

    List<WordModel.Block> blocks = new ArrayList<WordModel.Block>();
    Frame inner = new Frame(block.x, block.x + block.width, block.y, false);
    inner.out_ = blocks;

    // Both flags are forced on only while the block's content is laid out, and restored even if
    // that throws.
    bool savedListMarkerEmitted = listMarkerEmitted, savedInsideTable = insideTable;
    listMarkerEmitted = true;
    insideTable = true;
    try
    {
      EmitBlockContent(block, inner);
    }
    finally
    {
      listMarkerEmitted = savedListMarkerEmitted;
      insideTable = savedInsideTable;
    }

    return new WordModel.Shape()
    {
      inline = true, picture = image.id, width = image.width, height = image.height,
      insetLeft = ToTwips(block.border.left + block.padding.left), insetTop = ToTwips(block.border.top + block.padding.top),
      insetRight = 0, insetBottom = 0,
      blocks = blocks, inlineFallback = BorderBoxImage((Box)block)
    };
  }


  /**
 * Runs the action with the painter's text output suppressed, restoring the previous
 * setting afterwards.
 */
  private T WithTextSuppressed<T>(System.Func<T> action)
  {
    Painter painter = renderedDocument.GetPainter();
    bool suppressed = painter.IsTextSuppressed();
    // The previous suppression state is restored rather than cleared, so nested calls keep the
    // outer setting.
    painter.SetTextSuppressed(true);
    try
    {
      return Functional.Get<T>(action);
    }
    finally
    {
      painter.SetTextSuppressed(suppressed);
    }
  }
}

}
