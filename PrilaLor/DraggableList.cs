/*
 * Provides a ListBox base class that lets the user reorder items of a caller-owned list by
 * dragging, and animates each insertion and removal. Initialize supplies the list and a parent
 * panel. The mouse handlers then move a small state machine from idle, through press, to drag, and
 * Drag runs a WPF drag-and-drop whose DragOver and Drop handlers scroll the list, place a red
 * marker line and record the target index. A move is a copy inserted at the target, an animation,
 * and then removal of the originals, with each step waiting for the item container generator to
 * rebuild containers. Subclasses supply copying, preparing and freeing of items, and ItemChanged
 * fires after each finished change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Collections.Generic;

namespace PrilaLor
{
    /// <summary>
    /// Generic over the item type of the backing list; subclasses decide how items are copied,
    /// prepared and released.
    /// </summary>
    public abstract class DraggableList<_T> : ListBox
    {
        /// <summary>
        /// Drag phases: None is idle, StartDrag follows a left press, Dragging covers the
        /// drag-and-drop call and the insert refresh, and Animating covers the move animation until
        /// RemoveCompleted returns to None.
        /// </summary>
        private enum DragState
        {
            None,
            StartDrag,
            Dragging,
            Animating,
        }

        /// <summary>
        /// Snapshot of the dragged items, passed as the drag data object and read back in OnDrop
        /// through GetData.
        /// </summary>
        protected class DragItem
        {
            public List<DragItemContaints> Containts
            {
                get;
                set;
            }

            public DragItem()
            {
                Containts = new List<DragItemContaints>();
            }

            /// <summary>
            /// One dragged item: its index in the backing list, its container height at capture
            /// time (0 if no container was realized) and the item itself.
            /// </summary>
            public class DragItemContaints
            {
                /// <summary>
                /// Kept in step with the inserts during Drag, so it keeps pointing at the original
                /// item that is removed afterwards.
                /// </summary>
                public int Index
                {
                    get;
                    set;
                }

                /// <summary>
                /// Used as the end height of the insert animation and the start height of the
                /// remove animation.
                /// </summary>
                public Double Height
                {
                    get;
                    set;
                }

                public _T Data
                {
                    get;
                    set;
                }
            }
        }

        public delegate void ChangeItemEventHandler();

        /// <summary>
        /// Produces the new item that is inserted at the drop position; the original is freed after
        /// the animation.
        /// </summary>
        public abstract _T CopyItem(_T src);
        public abstract void InitItem(_T item);
        /// <summary>
        /// Called for every item taken out of the backing list, both by removal and by a completed
        /// move.
        /// </summary>
        public abstract void FreeItem(_T item);

        /// <summary>
        /// Raised after a removal or a move has updated the backing list and refreshed the view.
        /// </summary>
        public event ChangeItemEventHandler ItemChanged;

        /// <summary>
        /// When false, presses and clicks start no drag.
        /// </summary>
        public Boolean Draggable
        {
            get;
            set;
        }

        DragState State
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as a field so OnInsertCompleted can detach its Completed handler.
        /// </summary>
        Storyboard _insertstory;

        /// <summary>
        /// Replaced on click and on drop, and cleared at the end of each move or cancel.
        /// </summary>
        DragItem _drag_item = new DragItem();
        /// <summary>
        /// Index under the pointer when dragging began, or -1 when idle; it is compared with
        /// _drag_to to skip drops that would move nothing.
        /// </summary>
        int _drag_from = -1;
        int _drag_to = -1;

        /// <summary>
        /// Edited directly by removals and moves. Its indices are paired with
        /// ItemContainerGenerator indices, so the list's displayed items must match it index for
        /// index.
        /// </summary>
        IList<_T> _items;
        /// <summary>
        /// Coordinate space for hit tests, scroll edges and the marker; it also hosts the marker
        /// canvas.
        /// </summary>
        Panel _parent;
        Canvas _markerui;

        /// <summary>
        /// Must be called before dragging or removal; mouse handling stays idle while no list is
        /// set.
        /// </summary>
        public void Initialize(IList<_T> items, Panel parent)
        {
            Draggable = true;
            State = DragState.None;

            _items = items;
            _parent = parent;

            _markerui = new Canvas();
            // The single child used as the drop marker; ShowMarker and HideMarker reach it as
            // Children[0].
            _markerui.Children.Add(new Rectangle() { Fill = Brushes.Red, Visibility = Visibility.Collapsed });
            parent.Children.Add(_markerui);
        }

        /// <summary>
        /// Removes one item, with a 0.1 s height collapse when the item has a realized container
        /// and at once otherwise.
        /// </summary>
        public void RemoveItem(_T item)
        {
            Storyboard removestory = new Storyboard();

            FrameworkElement element = ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            // With no container there is nothing to animate, so the list is updated right away.
            if (element == null)
            {
                _items.Remove(item);
                FreeItem(item);
                Items.Refresh();

                if(ItemChanged!=null)
                {
                    ItemChanged();
                }
            }
            else
            {

                DoubleAnimation animation = new DoubleAnimation();
                animation.From = element.ActualHeight;
                animation.To = 0;
                animation.Duration = new Duration(TimeSpan.FromSeconds(0.1));
                Storyboard.SetTarget(animation, element);
                Storyboard.SetTargetProperty(animation, new PropertyPath("Height"));

                removestory.Children.Add(animation);

                // Declared before it is assigned so the lambda can pass itself to the completion
                // method, which detaches it.
                EventHandler completed = null;
                completed = (sender, args) => OnRemoveAnimeCompleted(removestory, completed, item);
                removestory.Completed += completed;
                removestory.Begin();
            }
        }

        /// <summary>
        /// Runs after the collapse, so the item stays on screen until its height reaches zero.
        /// </summary>
        private void OnRemoveAnimeCompleted(Storyboard removestory, EventHandler completed, _T removeitem)
        {
            _items.Remove(removeitem);
            FreeItem(removeitem);
            Items.Refresh();

            if (ItemChanged != null)
            {
                ItemChanged();
            }

            removestory.Completed -= completed;
        }

        /// <summary>
        /// Removes every selected item together, animating those with realized containers in one
        /// storyboard.
        /// </summary>
        public void RemoveSelectedItem()
        {
            Storyboard removeselectedstory = new Storyboard();
            // The selection is copied now, so the completion handler removes exactly the items
            // selected at call time even if the selection changes during the animation.
            List<_T> removeselecteditems = new List<_T>();

            foreach (_T item in SelectedItems)
            {
                removeselecteditems.Add(item);

                FrameworkElement element = ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                if (element != null)
                {
                    DoubleAnimation animation = new DoubleAnimation();
                    animation.From = element.ActualHeight;
                    animation.To = 0;
                    animation.Duration = new Duration(TimeSpan.FromSeconds(0.1));
                    Storyboard.SetTarget(animation, element);
                    Storyboard.SetTargetProperty(animation, new PropertyPath("Height"));

                    removeselectedstory.Children.Add(animation);
                }
            }

            EventHandler completed = null;
            completed = (sender, args) => OnRemoveSelectedAnimeCompleted(removeselectedstory, completed, removeselecteditems);
            removeselectedstory.Completed += completed;
            removeselectedstory.Begin();
        }

        /// <summary>
        /// Items without containers had no animation, but they are removed here too.
        /// </summary>
        private void OnRemoveSelectedAnimeCompleted(Storyboard removeselectedstory, EventHandler completed, List<_T> removeselecteditems)
        {
            foreach (_T item in removeselecteditems)
            {
                _items.Remove(item);
                FreeItem(item);
            }

            Items.Refresh();

            if (ItemChanged != null)
            {
                ItemChanged();
            }

            removeselectedstory.Completed -= completed;
        }

        /// <summary>
        /// Maps a point in _parent coordinates to an item index. It returns the index of the
        /// realized container whose bounds contain the point, _items.Count when the point lies
        /// below the last item, or -1 otherwise.
        /// </summary>
        public Int32 GetItemIndexFromPos(Point pt)
        {
            Int32 index = -1;
            for (Int32 ii = 0; ii < _items.Count; ii++)
            {
                FrameworkElement item_container = ItemContainerGenerator.ContainerFromIndex(ii) as FrameworkElement;
                if (item_container != null)
                {
                    Point srcpt = item_container.TransformToVisual(_parent).Transform(new Point(0, 0));

                    // Only containers whose top edge lies within the parent's height are tested,
                    // so scrolled-out items are never hit.
                    if( srcpt.Y>=0 && srcpt.Y<=_parent.ActualHeight)
                    {
                        if ((new Rect(srcpt.X,srcpt.Y,item_container.ActualWidth,item_container.ActualHeight)).Contains(pt))
                        {
                            // There is no break, so if containers overlap the last matching index
                            // wins.
                            index = ii;
                        }

                        // A point under the bottom of the last item means drop after the end: with
                        // 5 items the result is 5. This is reached only when the last container is
                        // realized and its top is visible.
                        if (ii == (_items.Count - 1))
                        {
                            if (srcpt.Y + item_container.ActualHeight < pt.Y)
                            {
                                return _items.Count;
                            }
                        }
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Marks a dragged item's container; it can be overridden and defaults to 20% opacity.
        /// </summary>
        protected virtual void HighlightItem(FrameworkElement container)
        {
            container.Opacity = 0.2;
        }

        protected virtual void UnHighlightItem(FrameworkElement container)
        {
            container.Opacity = 1.0;
        }

        /// <summary>
        /// Every container is a DraggableListItem whose OnClick is routed to this list, which is
        /// how a click captures the dragged selection.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            DraggableListItem item=new DraggableListItem();
            item.OnClick+=OnClick;
            return item;
        }

        /// <summary>
        /// Captures the selected items as drag contents when the clicked item is selected. A click
        /// on an unselected item leaves the contents empty, so OnMouseMove reads SelectedItems
        /// instead.
        /// </summary>
        void OnClick(DraggableListItem item)
        {
            if (State != DragState.None)
            {
                return;
            }
            else if (Draggable == false)
            {
                return;
            }

            // A fresh snapshot is made on each click, so contents left from an earlier click are
            // dropped.
            _drag_item = new DragItem();

            if (item.IsSelected == true)
            {
                foreach (_T itm in SelectedItems)
                {
                    FrameworkElement element = ItemContainerGenerator.ContainerFromItem(itm) as FrameworkElement;

                    DragItem.DragItemContaints containt = new DragItem.DragItemContaints();
                    containt.Index = _items.IndexOf(itm);
                    containt.Height = element == null ? 0 : element.ActualHeight;
                    containt.Data = itm;
                    _drag_item.Containts.Add(containt);
                }
            }
        }
        /// <summary>
        /// Arms a drag on left press; marking the event handled stops it from bubbling further up.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (State != DragState.None)
            {
                return;
            }

            if (_items == null)
            {
                return;
            }

            if (Draggable == false)
            {
                return;
            }

            // Released without moving, OnMouseLeftButtonUp clears this state; after a move,
            // OnMouseMove turns it into Dragging.
            State = DragState.StartDrag;

            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (State != DragState.StartDrag)
            {
                return;
            }

            State = DragState.None;

            // Releasing over empty space or below the last item clears the selection.
            Int32 ind = GetItemIndexFromPos(e.GetPosition(_parent));
            if (ind == -1 || ind == _items.Count)
            {
                UnselectAll();
            }
        }

        /// <summary>
        /// The first move after a press starts the drag; later moves see Dragging and return.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (State != DragState.StartDrag)
            {
                return;
            }

            State = DragState.Dragging;

            if (_drag_item.Containts.Count == 0)
            {
                foreach (_T itm in SelectedItems)
                {
                    FrameworkElement element = ItemContainerGenerator.ContainerFromItem(itm) as FrameworkElement;

                    DragItem.DragItemContaints containt = new DragItem.DragItemContaints();
                    containt.Index = _items.IndexOf(itm);
                    containt.Height = element == null ? 0 : element.ActualHeight;
                    containt.Data = itm;
                    _drag_item.Containts.Add(containt);
                }
            }

            // With nothing selected there is nothing to drag, so the state resets.
            if (_drag_item.Containts.Count == 0)
            {
                DragCancel();
                return;
            }

            // Ascending index order is needed by Drag, which inserts copies in this order, and by
            // OnInsertCompleted, which removes originals from the highest index down.
            _drag_item.Containts.Sort((x, y) => (x.Index - y.Index));

            // Where the pointer was when the drag began; this may be -1 when it is not over an
            // item.
            _drag_from = GetItemIndexFromPos(e.GetPosition(_parent));

            Drag();
        }

        /// <summary>
        /// Gives drag feedback: it rejects foreign data, scrolls by one item when the pointer is
        /// within 10 units of the panel's top or bottom edge, then moves the marker.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            if (State != DragState.Dragging)
            {
                return;
            }

            if (GetData(e) == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            Point curPos = e.GetPosition(_parent);
            if (curPos.Y < 10)
            {
                Int32 topind = GetTopItem();
                if (topind > 0)
                {
                    ScrollIntoView(Items.GetItemAt(topind - 1));
                }
            }

            if (e.GetPosition(_parent).Y > _parent.ActualHeight - 10)
            {
                Int32 bottomind = GetBottomItem();
                if (bottomind < _items.Count - 1)
                {
                    ScrollIntoView(Items.GetItemAt(bottomind + 1));
                }
            }

            ShowMarker(e.GetPosition(_parent));
        }

        /// <summary>
        /// Records the drop index. An index of -1 sets the effect to None, so DoDragDrop in Drag
        /// does not return Move and the drag is cancelled.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            if (State != DragState.Dragging)
            {
                return;
            }

            // When the drag started in this list, this is the same snapshot that Drag passed to
            // DoDragDrop.
            _drag_item = GetData(e);
            if (_drag_item == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            _drag_to = GetItemIndexFromPos(e.GetPosition(_parent));
            if (_drag_to == -1)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Draws a 2-unit red line at the top of the item under the point, or at the bottom of the
        /// last item when the point is below it. On -1 the marker keeps its previous place.
        /// </summary>
        void ShowMarker(Point point)
        {
            Int32 ind = GetItemIndexFromPos(point);
            if (ind == -1)
            {
                return;
            }

            FrameworkElement element = null;
            Point pt = new Point();

            if (ind == _items.Count)
            {
                // GetItemIndexFromPos only returns indices of realized containers, so these
                // lookups find a container.
                element = ItemContainerGenerator.ContainerFromIndex(ind - 1) as FrameworkElement;
                pt = element.TransformToVisual(_parent).Transform(new Point(0, element.ActualHeight));
            }
            else
            {
                element = ItemContainerGenerator.ContainerFromIndex(ind) as FrameworkElement;
                pt = element.TransformToVisual(_parent).Transform(new Point(0, 0));
            }

            FrameworkElement rect = _markerui.Children[0] as FrameworkElement;

            // Shifting up by 1 centres the 2-unit line on the boundary between items.
            rect.Margin = new Thickness(pt.X, pt.Y - 1, 0, 0);
            rect.Width = this.ActualWidth - this.Margin.Left - this.Margin.Right;
            rect.Height = 2;

            if (rect.Visibility == Visibility.Collapsed)
            {
                rect.Visibility = Visibility.Visible;
            }
        }

        void HideMarker()
        {
            FrameworkElement rect = _markerui.Children[0] as FrameworkElement;
            rect.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Index of the first realized container whose top is at or below the panel's top, or 0 if
        /// there is none.
        /// </summary>
        Int32 GetTopItem()
        {
            Int32 index = 0;

            for (Int32 ii = 0; ii < _items.Count; ii++)
            {
                FrameworkElement item_container = ItemContainerGenerator.ContainerFromIndex(ii) as FrameworkElement;
                if (item_container != null)
                {
                    Point pt = item_container.TransformToVisual(_parent).Transform(new Point(0, 0));

                    if (pt.Y >= 0)
                    {
                        index = ii;
                        break;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Index of the last realized container whose bottom is above the panel's bottom, or
        /// _items.Count - 1 if there is none.
        /// </summary>
        Int32 GetBottomItem()
        {
            Int32 index = _items.Count - 1;

            for (Int32 ii = 0; ii < _items.Count; ii++)
            {
                FrameworkElement item_container = ItemContainerGenerator.ContainerFromIndex(ii) as FrameworkElement;
                if (item_container != null)
                {
                    Point pt = item_container.TransformToVisual(_parent).Transform(new Point(0, item_container.ActualHeight));

                    if (pt.Y < _parent.ActualHeight)
                    {
                        index = ii;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Returns the dragged snapshot only if the data object holds a DragItem whose entries all
        /// carry data. Otherwise it returns null, which callers turn into a None effect.
        /// </summary>
        DragItem GetData(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(DragItem)) == false)
            {
                return null;
            }

            DragItem ret = (e.Data.GetData(typeof(DragItem)) as DragItem);

            foreach (DragItem.DragItemContaints containt in ret.Containts)
            {
                if (containt.Data == null)
                {
                    return null;
                }
            }

            return ret;
        }

        /// <summary>
        /// Runs the drag-and-drop and, on a Move to a new place, inserts copies at the drop index.
        /// The rest of the move continues in InsertCompleted once the containers are rebuilt.
        /// </summary>
        void Drag()
        {
            foreach (DragItem.DragItemContaints containt in _drag_item.Containts)
            {
                ListBoxItem element = ItemContainerGenerator.ContainerFromItem(containt.Data) as ListBoxItem;
                if (element != null)
                {
                    // Dragged items are unselected and dimmed while the drag runs.
                    element.IsSelected = false;
                    HighlightItem(element);
                }
            }


            // Lets this list receive its own OnDragOver and OnDrop during the drag; it is turned
            // off again when the move ends or is cancelled.
            AllowDrop = true;

            {
                // DoDragDrop does not return until the drop or cancel, so OnDragOver and OnDrop
                // run inside this call and set _drag_to before the checks below.
                DragDropEffects dde = DragDrop.DoDragDrop(this, _drag_item, DragDropEffects.Move);
                if (dde != DragDropEffects.Move)
                {
                    DragCancel();
                    return;
                }
            }

            // Dropping at the start index or at the one after it would leave the order unchanged,
            // so the drag is cancelled.
            if (_drag_from == _drag_to || _drag_from + 1 == _drag_to)
            {
                DragCancel();
                return;
            }

            {
                // cnt places the copies in their original order at _drag_to, _drag_to + 1, and so
                // on.
                Int32 cnt = 0;
                foreach (DragItem.DragItemContaints containt in _drag_item.Containts)
                {
                    _T item = CopyItem(_items[containt.Index]);

                    InitItem(item);

                    _items.Insert(_drag_to + (cnt), item);

                    cnt += 1;

                    // Each insert shifts every original at or after _drag_to down by one, so the
                    // stored indices are bumped to keep pointing at the originals. For example, in
                    // A B C D, dragging C (index 2) to 0 inserts C' to give C' A B C D, and C's
                    // index becomes 3 for the later removal.
                    foreach (DragItem.DragItemContaints target_containt in _drag_item.Containts)
                    {
                        if (_drag_to <= target_containt.Index)
                        {
                            target_containt.Index += 1;
                        }
                    }

                }

                // The new containers exist only after the refresh regenerates them, so the
                // animation waits for the generator's status change.
                ItemContainerGenerator.StatusChanged += InsertCompleted;

                Items.Refresh();
            }
        }

        /// <summary>
        /// Fires on each generator status change. Work starts only once containers are generated,
        /// and the handler detaches itself so it runs once per move.
        /// </summary>
        void InsertCompleted(object sender, EventArgs e)
        {
            if (ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            ItemContainerGenerator.StatusChanged -= InsertCompleted;

            State = DragState.Animating;

            _insertstory = new Storyboard();
            Int32 cnt1 = 0;
            foreach (DragItem.DragItemContaints containt in _drag_item.Containts)
            {
                // Copies sit at _drag_to + n, matching the insertion order used in Drag.
                FrameworkElement element_insert = ItemContainerGenerator.ContainerFromIndex(_drag_to + cnt1) as FrameworkElement;
                if (element_insert != null)
                {
                    // Hidden while growing from zero height; OnInsertCompleted restores the
                    // opacity.
                    element_insert.Opacity = 0;

                    DoubleAnimation animation = new DoubleAnimation();
                    animation.From = 0;
                    animation.To = containt.Height;
                    animation.Duration = new Duration(TimeSpan.FromSeconds(0.1));
                    Storyboard.SetTarget(animation, element_insert);
                    Storyboard.SetTargetProperty(animation, new PropertyPath("Height"));

                    _insertstory.Children.Add(animation);
                }

                // containt.Index already accounts for the inserted copies, so it names the
                // original's container.
                FrameworkElement element_remove = ItemContainerGenerator.ContainerFromIndex(containt.Index) as FrameworkElement;
                if (element_remove != null)
                {
                    DoubleAnimation animation = new DoubleAnimation();
                    animation.From = containt.Height;
                    animation.To = 0;
                    animation.Duration = new Duration(TimeSpan.FromSeconds(0.1));
                    Storyboard.SetTarget(animation, element_remove);
                    Storyboard.SetTargetProperty(animation, new PropertyPath("Height"));

                    _insertstory.Children.Add(animation);
                }
            }

            _insertstory.Completed += OnInsertCompleted;
            _insertstory.Begin();

            ItemContainerGenerator.StatusChanged -= InsertCompleted;
        }

        /// <summary>
        /// Finishes the move: it shows the copies, removes and frees the originals, then refreshes
        /// and waits for RemoveCompleted.
        /// </summary>
        void OnInsertCompleted(object sender, EventArgs args)
        {
            // Walking from the last entry down removes higher indices first, so the lower stored
            // indices stay valid as items are removed.
            for (Int32 i = (_drag_item.Containts.Count - 1); i >= 0; i--)
            {
                FrameworkElement element_insert = ItemContainerGenerator.ContainerFromIndex(_drag_to + i) as FrameworkElement;
                if (element_insert != null)
                {
                    element_insert.Opacity = 1;
                }

                _items.RemoveAt(_drag_item.Containts[i].Index);
                FreeItem(_drag_item.Containts[i].Data);
            }

            ItemContainerGenerator.StatusChanged += RemoveCompleted;

            Items.Refresh();

            _insertstory.Completed -= OnInsertCompleted;

        }

        /// <summary>
        /// Runs once containers are rebuilt after the removals: it notifies listeners, clears the
        /// selection and resets all drag state.
        /// </summary>
        void RemoveCompleted(object sender, EventArgs e)
        {
            if (ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            ItemContainerGenerator.StatusChanged -= RemoveCompleted;

            if (ItemChanged != null)
            {
                ItemChanged();
            }

            UnselectAll();

            _drag_item.Containts.Clear();
            _drag_to = -1;
            _drag_from = -1;
            AllowDrop = false;
            HideMarker();

            State = DragState.None;
        }

        /// <summary>
        /// Undoes the visual drag state and returns to idle without touching the backing list.
        /// </summary>
        void DragCancel()
        {
            foreach (DragItem.DragItemContaints containt in _drag_item.Containts)
            {
                FrameworkElement element = ItemContainerGenerator.ContainerFromItem(containt.Data) as FrameworkElement;
                if (element != null)
                {
                    UnHighlightItem(element);
                }
            }
            _drag_item.Containts.Clear();
            _drag_to = -1;
            _drag_from = -1;
            AllowDrop = false;
            HideMarker();

            State = DragState.None;
        }
    }
}
