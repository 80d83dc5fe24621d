/*
 * Shows the client settings API from start to finish. It writes a definitions XML to a temporary
 * file, loads it through Definitions.FromFile, and deletes the file. It then builds two policies
 * from "Category/Setting=value" strings and merges them. The merged settings and a security
 * template generated from the definitions are printed to the console, and Main returns 0.
 */
using System;
using System.IO;
using System.Linq;
using EvneNo.ClientSettings.Core;

namespace ClientSettingsExample
{
    public static class Program
    {
        private const string DefinitionsXml = @"<SettingDefinitions Version=""1"">
  <Category Name=""Search"">
    <Setting Name=""Types"" Type=""Integer"" Multi=""true"" AdminGuide=""true"">
      <Option Value=""1"" Name=""Files"" Default=""true"" /><Option Value=""2"" Name=""Mail"" /><Option Value=""4"" Name=""Databases"" />
    </Setting>
    <Setting Name=""Enabled"" Type=""Bit"" AdminGuide=""true"" />
  </Category>
  <Category Name=""Display"">
    <Setting Name=""Font"" Type=""String"" Default=""Arial"" AdminGuide=""true"" />
  </Category>
</SettingDefinitions>";

        private static Policy MakePolicy(string name, int priority, params string[] settings)
        {
            var policy = Policy.CreateHelperPolicy(priority, name);
            foreach (var s in settings)
            {
                // "Search/Types=5" splits into the path Search, Types and the value 5. Every
                // segment but the last names the category chain, which EnsureCategory creates as
                // needed.
                var path = s.Split('=')[0].Split('/');
                var category = policy.FirstContainer.Categories.EnsureCategory(path.Take(path.Length - 1).ToList());
                category.CreateSetting(path.Last()).Values.Add(s.Split('=')[1]);
            }
            return policy;
        }

        public static int Main()
        {
            var file = Path.Combine(Path.GetTempPath(), "ClientSettingsExample.definitions.xml");
            File.WriteAllText(file, DefinitionsXml);
            var definitions = Definitions.FromFile(file);
            File.Delete(file);
            Console.WriteLine("Definitions: {0} categories, {1} settings", definitions.Categories.Count, definitions.Categories.AllSettings().Count());

            // Both policies set Search/Types and Display/Font, so these two show how the merge
            // resolves conflicts; Search/Enabled comes only from Office.
            var office = MakePolicy("Office", 5, "Search/Types=1", "Search/Enabled=1", "Display/Font=Courier");
            var company = MakePolicy("Company", 1, "Search/Types=5", "Display/Font=Verdana");
            var merged = Policy.MergePolicies(new[] { office, company });
            Console.WriteLine("Merged policy (priority 1 wins):");
            foreach (var setting in merged.FirstContainer.AllSettings())
            {
                // A multi-valued setting prints its values joined by commas.
                Console.WriteLine("  {0} = {1}", string.Join("/", setting.Path), string.Join(",", setting.Values));
            }

            Console.WriteLine("Security template:");
            Console.Write(SecurityTemplateGenerator.GenerateTemplate(definitions));
            return 0;
        }
    }
}
