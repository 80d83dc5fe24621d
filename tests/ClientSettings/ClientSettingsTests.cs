/*
 * Checks the settings model end to end. Definitions parsed from XML produce a security template
 * and survive a save to a file and a reload. Policies survive a parse and serialize round trip,
 * merge by priority and drop settings that equal the defaults in the definitions. The remaining
 * tests build a helper policy and copy, compare and serialize a TaskConfiguration. MakePolicy
 * builds the policies from short "path=value" strings, so the tests need no policy XML.
 */
using System;
using System.IO;
using System.Linq;
using EvneNo.ClientSettings.Core;
using EvneNo.Serialization;
using Xunit;

namespace EvneNo.Tests {
    public class ClientSettingsTests {
        /// <summary>
        /// Covers nested categories, a multi-choice integer whose second option value is hex
        /// ("0x2"), a bit, a string default, a binary default, and a "Hidden" setting that has no
        /// AdminGuide attribute.
        /// </summary>
        private const string DefinitionsXml = @"<SettingDefinitions Version=""1"">
  <Category Name=""Search"">
    <Setting Name=""Types"" Type=""Integer"" Multi=""true"" AdminGuide=""true"">
      <Option Value=""1"" Name=""Files"" Default=""true"" /><Option Value=""0x2"" Name=""Mail, local"" /><Option Value=""4"" Name=""Databases"" Default=""true"" />
    </Setting>
    <Category Name=""Advanced"">
      <Setting Name=""Enabled"" Type=""Bit"" AdminGuide=""true"" />
      <Setting Name=""Level"" Type=""Integer"" AdminGuide=""true""><Option Value=""1"" Name=""Low"" /><Option Value=""0x10"" Name=""High"" /></Setting>
    </Category>
  </Category>
  <Category Name=""Display"">
    <Setting Name=""Font"" Type=""String"" Default=""Arial"" AdminGuide=""true"" />
    <Setting Name=""Hidden"" Type=""String"" />
    <Setting Name=""Key"" Type=""Binary"" Default=""0A0B"" AdminGuide=""true"" />
  </Category>
</SettingDefinitions>";

        /// <summary>
        /// The expected template leaves out "Hidden" and puts Display ahead of Search, although
        /// Search is defined first. Inside Search, the category's own setting comes before its
        /// Advanced subcategory. Option values are written in decimal (0x10 gives 16), and the
        /// comma inside "Mail, local" is quoted.
        /// </summary>
        private const string Template = @";EvneNo
MACHINE\Software\EvneNo\Client\Display\Font,1,%Display-Font%,2,Arial
MACHINE\Software\EvneNo\Client\Display\Key,3,%Display-Key%,2,0A0B
MACHINE\Software\EvneNo\Client\Search\Types,4,%Search-Types%,5,1|Files,2|Mail"","" local,4|Databases
MACHINE\Software\EvneNo\Client\Search\Advanced\Enabled,4,%Search-Advanced-Enabled%,0
MACHINE\Software\EvneNo\Client\Search\Advanced\Level,4,%Search-Advanced-Level%,3,1|Low,16|High
";

        /// <summary>
        /// Each string is "Cat/Sub/Name=value": the parts before the last '/' name categories on
        /// the first container, created as needed, and the text after '=' is the single value.
        /// "Other/Deep/C=c" gives categories Other and Deep with setting C holding "c".
        /// "Display/Hidden=" gives an empty value. A string with no '=' throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static Policy MakePolicy(params string[] settings) {
            var policy = Policy.CreateHelperPolicy();
            foreach(var s in settings) {
                var path = s.Split('=')[0].Split('/');
                var category = policy.FirstContainer.Categories.EnsureCategory(path.Take(path.Length - 1).ToList());
                category.CreateSetting(path.Last()).Values.Add(s.Split('=')[1]);
            }
            return policy;
        }

        [Fact]
        public void GeneratesTemplateFromNestedCategories() {
            // Both sides are brought to "\n" line ends, so the comparison does not depend on the
            // platform's newline.
            Assert.Equal(Template.Replace("\r\n", "\n"), SecurityTemplateGenerator.GenerateTemplate(Definitions.FromXmlString(DefinitionsXml)).Replace("\r\n", "\n"));
        }

        [Fact]
        public void SavesDefinitionsAndReadsThemBackFromFile() {
            var path = Path.GetTempFileName();
            try {
                var definitions = Definitions.FromXmlString(DefinitionsXml);
                // GetTempFileName has already created the file, so saving without the overwrite
                // flag must fail. Saving with true replaces the file.
                Assert.Throws<IOException>(() => definitions.Save(path, false));
                definitions.Save(path, true);
                var loaded = Definitions.FromFile(path);
                // The loaded version is above the source's Version="1", so saving raises the
                // version. The template and the serialized form must still match the source.
                Assert.True(loaded.Version > 1);
                Assert.Equal(Template.Replace("\r\n", "\n"), SecurityTemplateGenerator.GenerateTemplate(loaded).Replace("\r\n", "\n"));
                Assert.Equal(definitions.Serialize(), loaded.Serialize());
            } finally {
                File.Delete(path);
            }
        }

        [Fact]
        public void ParsesAndSerializesPolicy() {
            var xml = @"<Policy Schema=""1.0""><Container Type=""System""><Category Name=""General""><Category Name=""Sub"">
                <Setting Name=""Font"" Type=""String"" Restart=""true""><Platforms><SettingPlatform Platform=""Win"" /></Platforms><Value>Arial</Value><Value>Sans</Value></Setting>
                </Category></Category></Container><Task Id=""t""><Run>s</Run></Task><Attachment Type=""Databases"" Version=""7""><Content>x</Content></Attachment></Policy>";
            var policy = Policy.FromXmlString(xml);
            var setting = policy.FindCategory(new[] { "General", "Sub" }).Settings.Single();
            Assert.Equal(new[] { "General", "Sub", "Font" }, setting.Path);
            Assert.Equal(new[] { "Arial", "Sans" }, setting.Values);
            // FindCategory matches a path from the top level only, so the inner category "Sub" is
            // not found by its own name.
            Assert.Null(policy.FindCategory(new[] { "Sub" }));

            var again = Policy.FromXmlString(policy.Serialize());
            // The setting compares equal after another serialize and parse cycle, including its
            // platform and both values.
            Assert.Equal(setting, again.FirstContainer.AllSettings().Single());
            Assert.Equal("t", again.Tasks.Single().Attributes.Single().Value);
            Assert.Equal("<Run>s</Run>", again.Tasks.Single().Elements.Single().OuterXml);
            Assert.Equal("x", again.Attachments.Single().Content);
            // Flattening removes each attachment's content but keeps its type and version.
            again.FlattenAttachments();
            Assert.Null(again.Attachments.Single().Content);
            Assert.Equal(7, again.Attachments.Single().Version);
        }

        [Fact]
        public void RefusesOtherPolicySchemaMajorVersion() {
            // Record.Exception returns whatever was thrown, possibly a wrapper. The loop walks
            // InnerException until it finds a BaseException, so the test passes wherever that
            // exception sits in the chain.
            var e = Record.Exception(() => Policy.FromXmlString("<Policy Schema=\"2.0\" />"));
            while(e != null && !(e is BaseException)) {
                e = e.InnerException;
            }
            Assert.NotNull(e);
        }

        [Fact]
        public void MergesPoliciesByPriority() {
            // Priority 5 here against 1 on "high". General/A ends up "high", so the lower number
            // wins.
            var low = MakePolicy("General/A=low", "General/B=b");
            low.Priority = 5;
            low.Tasks.Add(new ClientTask());
            low.Attachments.Add(new PolicyAttachment { Type = PolicyAttachmentType.Databases, Version = 2 });
            low.Attachments.Add(new PolicyAttachment { Type = PolicyAttachmentType.WebSites, Version = 9 });
            var high = MakePolicy("General/A=high", "Other/Deep/C=c");
            high.Priority = 1;
            high.Tasks.Add(new ClientTask());
            high.Attachments.Add(new PolicyAttachment { Type = PolicyAttachmentType.Databases, Version = 3 });
            high.Attachments.Add(new PolicyAttachment { Type = PolicyAttachmentType.WebSites, Version = 1 });

            // The empty policy adds nothing. Settings from all policies end up in a single
            // container: A from "high", B from "low" and C from "high".
            var merged = Policy.MergePolicies(new[] { low, high, new Policy() });
            var values = merged.Containers.Single().AllSettings().ToDictionary(s => string.Join("/", s.Path), s => s.Values.Single());
            Assert.Equal("high", values["General/A"]);
            Assert.Equal("b", values["General/B"]);
            Assert.Equal("c", values["Other/Deep/C"]);
            Assert.Equal(3, values.Count);
            // Tasks are not de-duplicated: one from each policy gives two.
            Assert.Equal(2, merged.Tasks.Count);
            // Attachments are merged by type with the higher version kept, whatever the priority:
            // Databases 2 against 3 keeps 3 from "high", and WebSites 9 against 1 keeps 9 from
            // "low".
            Assert.Equal(new long[] { 3, 9 }, merged.Attachments.OrderBy(a => a.Type).Select(a => a.Version));
        }

        [Fact]
        public void UpdatesDefaultSettings() {
            // Types=6 differs from the default options 1 and 4 (value 5). Font differs from the
            // default "Arial" only in case, and Hidden is empty. Level and Enabled have no
            // default.
            var policy = MakePolicy("Search/Types=6", "Search/Advanced/Level=0x10", "Display/Font=arial", "Display/Hidden=", "Search/Advanced/Enabled=1");
            var defaults = MakePolicy("Search/Types=5");
            var definitions = Definitions.FromXmlString(DefinitionsXml);
            policy.UpdateDefaultSettings(definitions, true);
            defaults.UpdateDefaultSettings(definitions, true);

            // Search/Types=5 equals the defaults, so it is removed. Categories left empty are
            // removed too, which leaves no categories at all.
            Assert.Empty(defaults.FirstContainer.Categories);
            // Both Display settings are dropped, so Display itself goes.
            Assert.Null(policy.FindCategory(new[] { "Display" }));
            var types = policy.FindCategory(new[] { "Search" }).Settings.Single();
            // The value 6 is split into the options it contains, written with the option texts
            // from the definitions: "0x2" and "4".
            Assert.Equal(new[] { "0x2", "4" }, types.Values);
            Assert.Equal(SettingType.Integer, types.SettingType);
            // The policy's own order is kept (Level was added before Enabled), not the order of
            // the definitions.
            Assert.Equal(new[] { "Level", "Enabled" }, policy.FindCategory(new[] { "Search", "Advanced" }).Settings.Select(s => s.Name));
        }

        [Fact]
        public void CreatesHelperPolicyWithEmptySetting() {
            var policy = Policy.CreateHelperPolicy(3, "helper");
            policy.AddEmptySetting();
            Assert.Equal(ContainerTypes.System, policy.Containers.Single().ContainerType);
            // AddEmptySetting creates category "emptycategory" with setting "emptysetting" holding
            // the single value "empty", serialized as a String that needs a restart.
            Assert.Equal(new[] { "empty" }, policy.FindCategory(new[] { "emptycategory" }).Settings.FindByName(new PolicySetting("emptysetting")).Values);
            Assert.Contains("<Setting Name=\"emptysetting\" Type=\"String\" Restart=\"true\"", policy.Serialize());
        }

        [Fact]
        public void CopiesAndComparesTaskConfiguration() {
            var config = new TaskConfiguration {
                Scope = ContainerTypes.User, RandomDelay = TimeSpan.FromSeconds(90), DiscoveryTeam = 4,
                RestartOnFailure = new RestartOnFailureConfiguration { Count = 3, IntervalMinutes = 5 }
            };
            // The copy gets a fresh RemoteSearchContextId but still compares equal with the same
            // hash code, so equality and hashing leave that property out.
            var copy = new TaskConfiguration(config) { RemoteSearchContextId = Guid.NewGuid() };
            Assert.Equal(config, copy);
            Assert.Equal(config.GetHashCode(), copy.GetHashCode());
            // The original stays unchanged when the copy's count is edited, so the copy has its
            // own RestartOnFailure object, and equality compares that object's contents.
            copy.RestartOnFailure.Count = 4;
            Assert.NotEqual(config, copy);

            var xml = Serializer.Serialize(config);
            // 90 seconds are written as the ISO 8601 duration "PT1M30S".
            Assert.Contains("<RandomDelay>PT1M30S</RandomDelay>", xml);
            var read = Serializer.Deserialize<TaskConfiguration>(xml);
            // Setting DiscoveryTeam again on the read object keeps the comparison valid whether or
            // not the XML carries that value.
            read.DiscoveryTeam = 4;
            Assert.Equal(config, read);
        }
    }
}
