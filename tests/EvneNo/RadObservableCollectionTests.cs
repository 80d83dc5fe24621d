/*
 * Checks the EvneNo.Interactivity extensions on Telerik's RadObservableCollection: suspend scopes,
 * bulk add, remove and clear, and moving a selected item up, down, to the top or to the bottom.
 * Create fills the collection before hooking CollectionChanged, so the initial adds are not
 * logged. The events list then records the Action name of each later notification, which lets each
 * test count notifications.
 */
using System;
using System.Collections.Generic;
using EvneNo.Interactivity;
using Telerik.Windows.Data;
using Xunit;

namespace EvneNo.Tests {
    public class RadObservableCollectionTests {
        /// <summary>
        /// Single and Multi are the two selection shapes CanRearrange accepts: one selected item,
        /// or a list of them.
        /// </summary>
        class Single : ISingleSelectedTarget<string> {
            public string Selected { get; set; }
        }

        class Multi : ISelectedTarget<string> {
            public IList<string> Selected { get; set; }
        }

        static RadObservableCollection<string> Create(out List<string> events, params string[] items) {
            var collection = new RadObservableCollection<string>();
            foreach (var item in items)
                collection.Add(item);
            var log = events = new List<string>();
            collection.CollectionChanged += (sender, e) => log.Add(e.Action.ToString());
            return collection;
        }

        [Fact]
        public void SuspendScopeClearsOnEntryAndNotifiesOnceAfterOuterScope() {
            var collection = Create(out var events, "a", "b");
            // Passing true clears the items on entry. The inner scope ends without notifying, and
            // one Reset follows only when the outer scope closes.
            using (collection.CreateSuspendScope(true)) {
                Assert.Empty(collection);
                using (collection.CreateSuspendScope()) {
                    collection.Add("c");
                }
                collection.Add("d");
                Assert.Empty(events);
            }
            Assert.Equal(new[] { "Reset" }, events);
            Assert.Equal(new[] { "c", "d" }, collection);
        }

        [Fact]
        public void AddRemoveAndClearNotifyOnceEach() {
            var collection = Create(out var events, "x");
            // With true, AddRangeExt replaces the earlier "x". RemoveItemsExt skips items not
            // present. A second ClearExt on an empty collection returns false and sends no event,
            // so three Resets remain.
            collection.AddRangeExt(new[] { "a", "b", "c" }, true);
            Assert.Equal(new[] { "a", "b", "c" }, collection);
            collection.RemoveItemsExt(new[] { "b", "missing" });
            Assert.Equal(new[] { "a", "c" }, collection);
            Assert.True(collection.ClearExt());
            Assert.Empty(collection);
            Assert.False(collection.ClearExt());
            Assert.Equal(new[] { "Reset", "Reset", "Reset" }, events);
        }

        [Theory]
        [InlineData(0, MoveDirection.Up, false)]
        [InlineData(0, MoveDirection.Down, true)]
        [InlineData(2, MoveDirection.Bottom, false)]
        [InlineData(2, MoveDirection.Up, true)]
        [InlineData(-1, MoveDirection.Down, false)]
        public void CanRearrangeStopsAtTheEdges(int index, MoveDirection direction, bool expected) {
            var collection = Create(out _, "a", "b", "c");
            var selected = index < 0 ? null : collection[index];
            Assert.Equal(expected, collection.CanRearrange(new Single { Selected = selected }, direction));
            Assert.Equal(expected, collection.CanRearrange(new Multi { Selected = new List<string> { selected } }, direction));
        }

        [Fact]
        public void CanRearrangeNeedsOneSelectedOfTwoOrMore() {
            // More than one selected item, or a collection with a single item, rules out any move.
            Assert.False(Create(out _, "a", "b").CanRearrange(new Multi { Selected = new List<string> { "a", "b" } }, MoveDirection.Down));
            Assert.False(Create(out _, "a").CanRearrange("a", MoveDirection.Down));
        }

        [Theory]
        [InlineData("c", MoveDirection.Up, "a,c,b,d", "b", MovePosition.Before)]
        [InlineData("b", MoveDirection.Down, "a,c,b,d", "c", MovePosition.After)]
        [InlineData("c", MoveDirection.Top, "c,a,b,d", "a", MovePosition.Before)]
        [InlineData("b", MoveDirection.Bottom, "a,c,d,b", "d", MovePosition.After)]
        public void RearrangeMovesAndNamesTheNeighbour(string selected, MoveDirection direction, string order, string target, MovePosition position) {
            var collection = Create(out var events, "a", "b", "c", "d");
            var result = collection.Rearrange(direction, selected);
            Assert.Equal(order, string.Join(",", collection));
            Assert.Equal(target, result.First);
            Assert.Equal(position, result.Second);
            Assert.Single(events);
        }

        [Fact]
        public void RearrangeOfMissingItemThrows() {
            // Rearranging an item that is not in the collection throws ApplicationException rather
            // than returning a result.
            Assert.Throws<ApplicationException>(() => Create(out _, "a", "b").Rearrange(MoveDirection.Down, "z"));
        }
    }
}
