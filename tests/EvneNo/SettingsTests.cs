/*
 * Tests the configuration, settings, logging, container, event and mail helpers that share
 * process-wide state: the static container behind UnityContainerProvider, the common configuration
 * source read through ConfigHelper, and the Trace listeners. These tests run alone in their own
 * collection. The constructor and Dispose reset the container, so each test starts with no
 * registrations. Dispose also disposes ConfigHelper and deletes the test's temporary directory.
 * Settings tests work through nested SettingsSection classes over a dictionary-backed repository,
 * where a setting's full name is its section path joined by dots. Logging tests read the written
 * entries through a listener that copies them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvneNo.Composite;
using EvneNo.Config;
using EvneNo.Mail;
using EvneNo.Serialization;
using EvneNo.Unity;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.Prism.Events;
using Unity;
using Xunit;

namespace EvneNo.Tests {
    /// <summary>
    /// DisableParallelization keeps these tests from running alongside any other collection, since
    /// they all change the same static container, configuration and listeners.
    /// </summary>
    [CollectionDefinition("UnityContainerProvider", DisableParallelization = true)]
    public class UnityContainerProviderCollection {}

    /// <summary>Jobs that share the static container, the common configuration and the trace listeners.</summary>
    [Collection("UnityContainerProvider")]
    public class SettingsTests: IDisposable {
        /// <summary>
        /// xunit builds one instance per test, so each test gets a fresh, uniquely named directory
        /// under the temp path, removed with all its contents in Dispose.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public SettingsTests() {
            // Clears anything an earlier test registered, so TryResolve starts out returning null.
            UnityContainerProvider.Reset();
        }

        public void Dispose() {
            // ConfigHelper and the container are cleared before the directory that holds the
            // config files this test wrote is deleted.
            ConfigHelper.Dispose();
            UnityContainerProvider.Reset();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CommonConfigIsReadAndReloadedAfterTheFileChanges() {
            var path = Path.Combine(dir, "Common.config");
            WriteConfig(path, "one");
            ConfigHelper.RegisterFileConfigurationSource(path);
            Assert.Equal("one", ConfigHelper.GetAppSettingsValue("Key"));
            Assert.Equal(path, ConfigHelper.GetPathForFileConfigurationSource());

            // The new content is written beside the file and then moved over it, so the change
            // reaches the path as a delete and a rename rather than an edit in place. The loop
            // then polls for up to ten seconds because the reload happens some time after the file
            // changes.
            WriteConfig(path + ".new", "two");
            File.Delete(path);
            File.Move(path + ".new", path);
            var watch = Stopwatch.StartNew();
            while(ConfigHelper.GetAppSettingsValue("Key") != "two" && watch.Elapsed < TimeSpan.FromSeconds(10)) {
                Thread.Sleep(50);
            }
            Assert.Equal("two", ConfigHelper.GetAppSettingsValue("Key"));
        }

        [Fact]
        public void FileChangeLeavesTheRegisteredSourceUndisposed() {
            var path = Path.Combine(dir, "Common.config");
            WriteConfig(path, "one");
            // The source is registered directly under the common name rather than through
            // RegisterFileConfigurationSource, so the test can count its reads and see whether
            // anything disposes it.
            var source = new TrackedSource(path);
            UnityContainerProvider.Instance.RegisterInstance<IConfigurationSource>(ConfigHelper.CommonConfigRegistryName, source);
            Assert.Equal("one", ConfigHelper.GetAppSettingsValue("Key"));

            WriteConfig(path, "two");
            var watch = Stopwatch.StartNew();
            // Polls until a second section read shows the source was read again after the write.
            // The test then requires exactly two reads and no call to Dispose, so reloading must
            // keep using the registered source.
            while(source.Reads < 2 && watch.Elapsed < TimeSpan.FromSeconds(10)) {
                ConfigHelper.GetAppSettingsValue("Key");
                Thread.Sleep(50);
            }
            Assert.Equal(2, source.Reads);
            Assert.False(source.Disposed);
        }

        [Fact]
        public void MissingCommonFileFallsBackToTheProgramSettings() {
            // With the registered file missing, the lookup that passes false returns an empty
            // string, the plain lookup throws ApplicationException, and CommonSource becomes the
            // program's own configuration.
            ConfigHelper.RegisterFileConfigurationSource(Path.Combine(dir, "missing.config"));
            Assert.Equal(string.Empty, ConfigHelper.GetAppSettingsValue("Key", false));
            Assert.Throws<ApplicationException>(() => ConfigHelper.GetAppSettingsValue("Key"));
            Assert.IsType<SystemConfigurationSource>(ConfigHelper.CommonSource);
        }

        [Fact]
        public void SettingsLoadChangeSaveAndReset() {
            var repository = new MemoryRepository();
            // Keys are full setting names, built by joining section names with dots down to the
            // setting, so Mail.Child.Child.Host reaches Host in the innermost SmtpConfiguration.
            repository.Store["Mail.Retries"] = "3";
            repository.Store["Mail.Child.Child.Host"] = "mail.test";
            // Class-valued settings are stored in their serialized form, and Items.a becomes the
            // entry named a in Items.
            repository.Store["Items.a"] = Serializer.Serialize(new Item { Name = "x" });
            var settings = new Settings(repository);
            var smtp = settings.Mail.Child.Child;

            // Port has no stored entry, so after Load it keeps the SmtpConfiguration default,
            // which the test expects to be 25.
            settings.Mail.Load(false);
            Assert.Equal(3, settings.Mail.Retries.Value);
            Assert.Equal("mail.test", smtp.Host.Value);
            Assert.Equal(25, smtp.Port.Value);
            Assert.Equal("x", settings.Items.Get("a").Value.Name);
            Assert.Equal(new[] { "a" }, settings.Items.GetAsDictionary().Keys);

            var changed = new List<string>();
            // The handler sits on the outer Mail section yet receives the change to a setting two
            // sections down, named by its full dotted name.
            settings.Mail.SettingChanged += (sender, setting) => changed.Add(setting.Name);
            smtp.Port.Value = 2525;
            Assert.Equal(new[] { "Mail.Child.Child.Port" }, changed);
            // Save returns true when modified values were written, and null on the second call
            // because nothing is modified any more, so its result has three states.
            Assert.True(settings.Save());
            Assert.Equal("2525", repository.Store["Mail.Child.Child.Port"]);
            Assert.Null(settings.Save());

            var resets = 0;
            repository.AfterReset += r => resets++;
            repository.Store["Mail.Child.Child.Host"] = "other";
            // Invalidate raises the reset events. AfterReset fires once, and Host then returns the
            // store's new value, so values read before the reset are not kept.
            repository.Invalidate();
            Assert.Equal(1, resets);
            Assert.Equal("other", smtp.Host.Value);
        }

        [Fact]
        public void SetModifiedBeforeLoadSavesTheStoredValue() {
            var repository = new MemoryRepository();
            repository.Store["Mail.Retries"] = "3";
            var settings = new Settings(repository);
            // SetModified before any load still makes Save write the value, and the stored 3 is
            // written back rather than the default 1.
            settings.Mail.Retries.SetModified();
            Assert.True(settings.Save());
            Assert.Equal("3", repository.Store["Mail.Retries"]);
        }

        [Fact]
        public void FailedSaveRejectsTheChangeAndLogsTheError() {
            // With Fail set, Save throws inside the repository. The test expects Save to return
            // false, log that exception once as an error, and put Retries back to its value before
            // the change.
            var settings = new Settings(new MemoryRepository { Fail = true });
            settings.Mail.Retries.Value = 5;
            using(var capture = new Capture()) {
                Assert.False(settings.Save());
                var entry = capture.Entries.Single();
                Assert.Equal("Saving of global settings failed.", entry.Message);
                Assert.Equal(TraceEventType.Error, entry.Severity);
                Assert.IsType<InvalidOperationException>(entry.ExtendedProperties[EventLogger.ExtendedProperties.Exception]);
            }
            Assert.Equal(1, settings.Mail.Retries.Value);
        }

        [Fact]
        public void EventLoggerWritesEntriesWithContextAndScopes() {
            using(var capture = new Capture()) {
                var log = EventLogger.CreateGeneralLog();
                // The format argument fills {0}, and a null context value is expected to be logged
                // as an empty string.
                log.LogWithContext("Hello {0}", new Dictionary<string, object> { { "Key", null } }, TraceEventType.Warning, "world");
                // Opening a scope logs its name, and disposing it logs Exiting scope. Entries
                // inside the scope and at its exit get priority 2, against 1 outside, and carry
                // the scope entry's activity id as their related id.
                using(var scope = log.Scope("Outer")) {
                    scope.Log("inner");
                }
                // LogException writes the exception's message with the given context, and puts the
                // exception itself under EventLogger.ExtendedProperties.Exception.
                new InvalidOperationException("broken").LogException(new Dictionary<string, object> { { "Path", "p" } }, log);
                // Once Enabled is false nothing is written, not even from a newly opened scope, so
                // the captured list ends with the exception entry.
                log.Enabled = false;
                log.Scope("hidden").Log("hidden");

                var e = capture.Entries;
                Assert.Equal(new[] { "Hello world", "Outer", "inner", "Exiting scope", "broken" }, e.Select(x => x.Message));
                Assert.Equal(new[] { EventLogger.GeneralCategory }, e[0].Categories);
                Assert.Equal(TraceEventType.Warning, e[0].Severity);
                Assert.Equal("", e[0].ExtendedProperties["Key"]);
                Assert.Equal(new[] { 1, 1, 2, 2 }, e.Take(4).Select(x => x.Priority));
                Assert.NotEqual(Guid.Empty, e[1].ActivityId);
                Assert.True(e[2].RelatedActivityId == e[1].ActivityId && e[3].RelatedActivityId == e[1].ActivityId);
                Assert.Equal("p", e[4].ExtendedProperties["Path"]);
                Assert.IsType<InvalidOperationException>(e[4].ExtendedProperties[EventLogger.ExtendedProperties.Exception]);
            }
        }

        [Fact]
        public void CallContextReplacesALoggerContextKey() {
            using(var capture = new Capture()) {
                var log = EventLogger.CreateGeneralLog();
                log.Context["Path"] = "logger";
                // A key passed with the call wins over the same key set in the logger's Context.
                log.LogWithContext("Saved", new Dictionary<string, object> { { "Path", "call" } });
                Assert.Equal("call", capture.Entries.Single().ExtendedProperties["Path"]);
            }
        }

        [Fact]
        public void ContainerTryResolveAndResetReattachDetectors() {
            var detector = new Detector();
            var container = UnityContainerProvider.Instance;
            // Nothing is registered after the Reset in the constructor, so TryResolve returns null
            // rather than throwing.
            Assert.Null(UnityContainerProvider.TryResolve<IEventAggregator>());
            // Registering under another name leaves the count at 0, while registering
            // IConfigurationSource under the common name raises it. Reset raises it again, and so
            // does RegisterFileConfigurationSource, giving 1, 2 and 3 below.
            container.RegisterInstance<IConfigurationSource>("Other", new SystemConfigurationSource());
            Assert.Equal(0, detector.Count);
            container.RegisterInstance<IConfigurationSource>(ConfigHelper.CommonConfigRegistryName, new SystemConfigurationSource());
            Assert.Equal(1, detector.Count);
            Assert.Null(container.TryResolve<IConfigurationSource>("Third"));
            // The factory runs only when nothing is registered; the second call returns the
            // instance made by the first.
            var aggregator = container.ResolveOrRegisterInstance<IEventAggregator>(() => new EventAggregator());
            Assert.Same(aggregator, container.ResolveOrRegisterInstance<IEventAggregator>(() => new EventAggregator()));

            UnityContainerProvider.Reset();
            Assert.Equal(2, detector.Count);
            Assert.Null(UnityContainerProvider.TryResolve<IEventAggregator>());
            ConfigHelper.RegisterFileConfigurationSource(Path.Combine(dir, "Common.config"));
            Assert.Equal(3, detector.Count);
        }

        [Fact]
        public void CompositeEventsReachSubscribers() {
            // The static On and Notify of Ping are run with an aggregator registered in the
            // container beforehand.
            UnityContainerProvider.Instance.RegisterInstance<IEventAggregator>(new EventAggregator());
            var received = new List<int>();
            Ping.On(received.Add);
            Ping.Notify(1);
            Assert.Equal(new[] { 1 }, received);
        }

        [Fact]
        public void SmtpConfigurationSendsAllowedRecipientsIntoThePickupDirectory() {
            // SmtpClient is registered for ISmtpClient before any message is sent.
            UnityContainerProvider.Instance.RegisterType<ISmtpClient, SmtpClient>();
            var smtp = new Settings(new MemoryRepository()).Mail.Child.Child;
            smtp.From.Value = "sender@example.com";
            smtp.PickupDirectory.Value = dir;
            // Recipients outside the allowed domains are dropped. The first message is still
            // written to the pickup directory as one .eml file holding the allowed recipient and
            // the sender, yet SendMailMessage returns false.
            smtp.AllowedDomains.Value = new List<string> { "example.com" };

            var message = new MailMessage { Subject = "Hi", Body = "Body" };
            message.To.Add("a@example.com");
            message.To.Add("b@other.org");
            Assert.False(smtp.SendMailMessage(message));
            var text = File.ReadAllText(Directory.GetFiles(dir, "*.eml").Single());
            Assert.Contains("a@example.com", text);
            Assert.Contains("sender@example.com", text);
            Assert.DoesNotContain("b@other.org", text);

            // A message with no allowed recipient writes nothing, so the directory still holds a
            // single file.
            var rejected = new MailMessage();
            rejected.To.Add("c@other.org");
            Assert.False(smtp.SendMailMessage(rejected));
            Assert.Single(Directory.GetFiles(dir, "*.eml"));
        }

        static void WriteConfig(string path, string value) {
            // Writes a minimal configuration with a single appSettings entry named Key, holding
            // the given value.
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"Key\" value=\"" + value + "\"/></appSettings></configuration>");
        }

        public class Item: ISettingObjectValue {
            public string Name { get; set; }
            /// <summary>
            /// The object counts as default while Name is null.
            /// </summary>
            public bool IsDefault => Name == null;
        }

        /// <summary>
        /// A generic section holding a Retries setting with default 1 and one child section.
        /// Nesting it twice gives the three-level names such as Mail.Child.Child.Port.
        /// </summary>
        class Holder<T>: SettingsSection where T: SettingsSection {
            public Holder(ISectionsAggregate aggregate, T child) : base(aggregate) {
                Child = child;
            }

            public SettingValue<int> Retries { get; } = new SettingValue<int>(1);

            public T Child { get; }
        }

        class Settings: SectionsAggregate {
            public Settings(SettingsRepository repository) : base(null, repository) {
                // Every section and value collection is created, each given this aggregate, before
                // Initialize is called last.
                Mail = new Holder<Holder<SmtpConfiguration>>(this, new Holder<SmtpConfiguration>(this, new SmtpConfiguration(this)));
                Items = new ClassSettingValues<Item>(this);
                Initialize();
            }

            public Holder<Holder<SmtpConfiguration>> Mail { get; }

            public ClassSettingValues<Item> Items { get; }
        }

        /// <summary>The library's caller: a repository over a dictionary of full setting names.</summary>
        class MemoryRepository: SettingsRepository {
            /// <summary>
            /// Maps each full setting name to the string form that Save writes.
            /// </summary>
            public readonly Dictionary<string, string> Store = new Dictionary<string, string>();
            public bool Fail;

            /// <summary>
            /// Exposes the protected RaiseResetEvents so a test can simulate an outside change to
            /// the store.
            /// </summary>
            public void Invalidate() {
                RaiseResetEvents();
            }

            /// <summary>
            /// Only settings with a stored entry are initialized; the rest keep their defaults.
            /// </summary>
            protected override void GetSettingValues(List<ISettingValue> settingsToLoad) {
                foreach(var setting in settingsToLoad) {
                    string value;
                    if(GetSettingValue(setting, out value)) {
                        setting.InitializeValue(value);
                    }
                }
            }

            public override bool GetSettingValue(ISettingValue setting, out string value) {
                return Store.TryGetValue(setting.Name, out value);
            }

            /// <summary>
            /// Each setting is stored in its ToString form. With Fail set, Save throws before
            /// writing anything, so the store is left unchanged.
            /// </summary>
            protected override void Save(IEnumerable<ISettingValue> settings) {
                if(Fail) {
                    throw new InvalidOperationException("The store is read-only.");
                }
                foreach(var setting in settings) {
                    Store[setting.Name] = setting.ToString();
                }
            }

            /// <summary>
            /// Returns the entries under the section's name, with that name and its dot cut off;
            /// for the Items section, Items.a comes back as a.
            /// </summary>
            public override List<NameStringValuePair> LoadSettingsFromSection(SettingsSection section) {
                var prefix = section.Name + ".";
                return Store.Where(p => p.Key.StartsWith(prefix)).Select(p => new NameStringValuePair(p.Key.Substring(prefix.Length), p.Value)).ToList();
            }
        }

        class Detector: CommonConfigRegistrationDetector {
            public int Count;

            /// <summary>
            /// Counts each registration of the common configuration source that the base reports.
            /// </summary>
            protected override void OnRegistration() {
                Count++;
            }
        }

        public class Ping: BaseCompositeEvent<Ping, int> {}

        /// <summary>A file source that counts its section reads and records its disposal.</summary>
        class TrackedSource: FileConfigurationSource, IConfigurationSource, IDisposable {
            public int Reads;
            public bool Disposed;

            public TrackedSource(string path) : base(path) {}

            /// <summary>
            /// Counts only reads made through IConfigurationSource. The call inside binds to the
            /// class's own GetSection rather than this explicit member, so it does not count twice.
            /// </summary>
            System.Configuration.ConfigurationSection IConfigurationSource.GetSection(string sectionName) {
                Reads++;
                return GetSection(sectionName);
            }

            /// <summary>
            /// Only records the call, so the test can see whether anything disposed the registered
            /// source.
            /// </summary>
            void IDisposable.Dispose() {
                Disposed = true;
            }
        }

        /// <summary>Copies the log entries written on the creating thread.</summary>
        class Capture: TraceListener {
            /// <summary>
            /// Captured at construction, so TraceData keeps only entries logged from the creating
            /// thread and leaves out logging from tests running on other threads.
            /// </summary>
            readonly int thread = Thread.CurrentThread.ManagedThreadId;
            public readonly List<LogEntry> Entries = new List<LogEntry>();

            public Capture() {
                Trace.Listeners.Add(this);
            }

            public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data) {
                var entry = data as LogEntry;
                if(entry != null && Thread.CurrentThread.ManagedThreadId == thread) {
                    // Each entry is copied, including its category list and extended properties,
                    // so later changes to the logged entry do not alter what the test reads.
                    Entries.Add(new LogEntry {
                        Message = entry.Message, Severity = entry.Severity, Priority = entry.Priority, ActivityId = entry.ActivityId,
                        RelatedActivityId = entry.RelatedActivityId, Categories = entry.Categories.ToList(),
                        ExtendedProperties = new Dictionary<string, object>(entry.ExtendedProperties)
                    });
                }
            }

            /// <summary>
            /// Plain text output is ignored; only LogEntry objects passed to TraceData are kept.
            /// </summary>
            public override void Write(string message) {}

            public override void WriteLine(string message) {}

            protected override void Dispose(bool disposing) {
                // Leaves Trace.Listeners when disposed, so later logging no longer reaches this
                // listener.
                Trace.Listeners.Remove(this);
                base.Dispose(disposing);
            }
        }
    }
}
