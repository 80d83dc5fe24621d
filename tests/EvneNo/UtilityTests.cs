/*
 * Tests for several utility types: a collection that forwards item change notifications to one
 * handler, paging parameters, string escaping helpers, time-based expiration, and a WCF dispatch
 * behavior that rewrites fault replies to HTTP 200. Each test builds its own instances and shares
 * no state with the others. The nested Item type lets a test raise a change notification whenever
 * it wants.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Xunit;

namespace EvneNo.Tests {
    public class UtilityTests {
        [Fact]
        public void SubscribedCollectionModesAndSuspension() {
            var changed = new List<Item>();
            var collection = new SubscribedCollection<Item>((item, e) => changed.Add(item));
            Item a = new Item(), b = new Item();
            // A second Subscribe in the default mode replaces the contents, so only b remains
            // afterwards, and the Touch on a below must not reach the handler.
            collection.Subscribe(new[] { a });
            collection.Subscribe(new[] { b });
            a.Touch();
            Assert.Equal(new[] { b }, collection);
            // AddNew appends a to give [b, a]. CheckUnique with [a, b] then adds nothing, because
            // both items are already present.
            collection.Subscribe(new[] { a }, SubscribedCollectionSubscribeMode.AddNew);
            collection.Subscribe(new[] { a, b }, SubscribedCollectionSubscribeMode.CheckUnique);
            Assert.Equal(new[] { b, a }, collection);
            // The handler list now changes as follows: a from this line, nothing from the
            // suspended b, b from the line after the scope, and nothing from a once it is
            // unsubscribed. That gives the final [a, b].
            a.Touch();
            using(collection.SuspendScope()) {
                b.Touch();
            }
            b.Touch();
            collection.Unsubscribe(a);
            a.Touch();
            Assert.Equal(new[] { a, b }, changed);
            Assert.Throws<ArgumentNullException>(() => collection.Subscribe(null));
        }

        [Fact]
        public void PagingDataRules() {
            // With start 40 and limit 20, PageIndex is 40 / 20 = 2.
            var paging = new PagingData(40, 20);
            Assert.True(paging.IsPaging);
            Assert.Equal(2, paging.PageIndex);
            Assert.True(paging.IsPagingNeeded(5));
            // For page 0 of size 25, paging is needed only once the count reaches the limit: 24
            // needs no paging and 25 does.
            paging.SetPagingParamsByIndex(0, 25);
            Assert.False(paging.IsPagingNeeded(24));
            Assert.True(paging.IsPagingNeeded(25));
            // A zero limit turns paging off and also resets start to 0.
            paging.SetPagingParams(10, 0);
            Assert.True(paging.Start == 0 && paging.Limit == 0 && !paging.IsPaging && paging.PageIndex == 0);
            Assert.Throws<ArgumentNullException>(() => new PagingData(null));
        }

        [Fact]
        public void StringProcessorsEscape() {
            Assert.Equal("&lt;a title=&quot;x&quot;&gt;&amp;&lt;/a&gt;", StringProcessors.EscapeForHtml("<a title=\"x\">&</a>"));
            Assert.Equal(@"\u003cb\u003e \""x\"" \\", StringProcessors.EscapeForJson("<b> \"x\" \\"));
            // SQL escaping doubles single quotes and passes null straight through, while
            // EscapeSingleQuotes prefixes the quote with a backslash instead.
            Assert.Equal("O''Brien", StringProcessors.EscapeForSql("O'Brien"));
            Assert.Null(StringProcessors.EscapeForSql(null));
            Assert.Equal(@"it\'s", StringProcessors.EscapeSingleQuotes("it's"));
            Assert.Equal(@"a\b", StringProcessors.ChangeSlash("a/b"));
        }

        [Fact]
        public void ExpirationExpires() {
            var expiration = new Expiration(30);
            Assert.True(expiration.IsValid);
            // The minutes constructor sets ExpirationTime to about now plus 30 minutes, so the
            // value must fall between 29 and 30 minutes ahead.
            Assert.InRange(expiration.ExpirationTime, DateTime.Now.AddMinutes(29), DateTime.Now.AddMinutes(30));
            Assert.False(new Expiration(DateTime.Now.AddSeconds(-1)).IsValid);
            Assert.False(new Expiration(-1).IsValid);
        }

        [Fact]
        public void SilverlightFaultBehaviorSendsFaultsWithStatus200() {
            var dispatcher = new EndpointDispatcher(new EndpointAddress("http://localhost/service"), "Contract", "urn:test");
            // A null endpoint is passed because only the dispatcher is touched, and exactly one
            // message inspector must be added to it.
            new SilverlightFaultBehavior().ApplyDispatchBehavior(null, dispatcher);
            var inspector = Assert.Single(dispatcher.DispatchRuntime.MessageInspectors);

            var fault = Message.CreateMessage(MessageVersion.Soap11, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode("Failed", "urn:test"), "failed"), "urn:fault");
            inspector.BeforeSendReply(ref fault, null);
            // A fault reply gets an HTTP response property forcing status 200. A normal reply is
            // left without that property.
            Assert.Equal(HttpStatusCode.OK, ((HttpResponseMessageProperty)fault.Properties[HttpResponseMessageProperty.Name]).StatusCode);

            var reply = Message.CreateMessage(MessageVersion.Soap11, "urn:reply");
            inspector.BeforeSendReply(ref reply, null);
            Assert.False(reply.Properties.ContainsKey(HttpResponseMessageProperty.Name));
        }

        /// <summary>
        /// Minimal NotifyPropertyChanged subclass whose Touch raises a "Value" change, so tests can
        /// trigger notifications on demand.
        /// </summary>
        class Item: NotifyPropertyChanged {
            public void Touch() {
                RaisePropertyChanged("Value");
            }
        }
    }
}
