/*
 * Extension methods on Telerik's RadObservableCollection that do bulk add, remove and clear, and
 * single-step reordering, inside a suspend scope so that notifications are held until the batch
 * ends. The CanRearrange overloads reduce a single selection or a selected list to one item and
 * report whether it can move in a given direction. Rearrange performs the move and returns the
 * neighbour it now sits beside. CanRearrange should be checked first, because Rearrange does not
 * check the computed index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Interactivity;
using Telerik.Windows.Data;

namespace EvneNo
{
    public static class RadObservableCollectionExtensions
    {
        public static void AddRangeExt<T>(this RadObservableCollection<T> collection, IEnumerable<T> items, bool clear = false)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            // suspend notification
            using (collection.CreateSuspendScope(clear))
            {
                if (items == null)
                {
                    return;
                }

                collection.AddRange(items);
            }
        }

        public static void RemoveItemsExt<T>(this RadObservableCollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // suspend notification
            using (collection.CreateSuspendScope(false))
            {
                foreach (T item in items)
                {
                    collection.Remove(item);
                }
            }
        }

        public static bool ClearExt<T>(this RadObservableCollection<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            // An empty collection returns false without opening a scope. Otherwise the suspend
            // scope's constructor does the clearing and disposal resumes notifications, which is
            // why the using body is empty.
            if (collection.Count == 0)
            {
                return false;
            }

            // suspend notification
            using (collection.CreateSuspendScope(true))
            {
            }

            return true;
        }

        public static bool CanRearrange<T>(this RadObservableCollection<T> items, ISingleSelectedTarget<T> selectedTarget,
            MoveDirection moveDirection)
            where T : class
        {
            if (selectedTarget == null)
            {
                throw new ArgumentNullException(nameof(selectedTarget));
            }

            return selectedTarget.Selected != null && items.CanRearrange(selectedTarget.Selected, moveDirection);
        }

        public static bool CanRearrange<T>(this RadObservableCollection<T> items, ISelectedTarget<T> selectedTarget,
            MoveDirection moveDirection)
            where T : class
        {
            if (selectedTarget == null)
            {
                throw new ArgumentNullException(nameof(selectedTarget));
            }

            // A multi-selection can be rearranged only when it holds exactly one item.
            return selectedTarget.Selected != null && selectedTarget.Selected.Count == 1 &&
                   items.CanRearrange(selectedTarget.Selected[0], moveDirection);
        }

        public static bool CanRearrange<T>(this RadObservableCollection<T> items, T selected,
            MoveDirection moveDirection) where T : class
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Comparison is by reference under the class constraint. An item that is already first
            // cannot go Up or Top, and one already last cannot go Down or Bottom; for example, in
            // [A,B,C], C can go Up but not Down.
            return items.Count > 1 && selected != null &&
                   selected != (moveDirection == MoveDirection.Up || moveDirection == MoveDirection.Top
                       ? items.First()
                       : items.Last());
        }

        public static Pair<T, MovePosition> Rearrange<T>(this RadObservableCollection<T> items,
            MoveDirection moveDirection, T selected)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // The lookup uses IndexOf, so when an item appears more than once, its first
            // occurrence is the one moved.
            int index = items.IndexOf(selected);
            if (index == -1)
            {
                throw new ApplicationException("The selected item was not found");
            }

            int currentIndex = index;
            MovePosition movePosition;

            switch (moveDirection)
            {
                case MoveDirection.Up:
                    index--;
                    movePosition = MovePosition.Before;
                    break;
                case MoveDirection.Down:
                    index++;
                    movePosition = MovePosition.After;
                    break;
                case MoveDirection.Top:
                    index = 0;
                    movePosition = MovePosition.Before;
                    break;
                case MoveDirection.Bottom:
                    // The index comes from the full count, and since RemoveAt makes the list one
                    // shorter, inserting there appends.
                    index = items.Count - 1;
                    movePosition = MovePosition.After;
                    break;
                default:
                    throw new ApplicationException("The move directions is unknown.");
            }

            // Target is read before the move and is the item the selected one ends up before or
            // after. For example, in [A,B,C] with C moved Up, index is 1 and target is B; removing
            // at 2 gives [A,B], and inserting at 1 gives [A,C,B].
            T target = items[index];

            // suspend events
            using (items.CreateSuspendScope(false))
            {
                items.RemoveAt(currentIndex);
                items.Insert(index, selected);
            }

            return new Pair<T, MovePosition>(target, movePosition);
        }
    }
}
