/*
 * Builds a text template that lists client settings under a machine registry path, one line per
 * setting marked for the admin guide. GenerateTemplate first fills the thread-static list by
 * walking the category tree in order with GroupSettings. It then writes one line per collected
 * setting, using GetRegType, GetDisplayType and GetValues to fill the numeric codes and the
 * trailing values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace EvneNo.ClientSettings.Core
{
   public static class SecurityTemplateGenerator
   {
      public static string GenerateTemplate(Definitions definitions)
      {
         if (definitions == null)
         {
            throw new ArgumentNullException("definitions");
         }
         // The list is kept per thread and reset on every call, so concurrent calls do not share it.
         settingsGroup = new List<DefinitionSetting>();
         GroupSettings(definitions.Categories);
         StringBuilder sb = new StringBuilder();
         sb.AppendLine(";EvneNo");
         settingsGroup.ForEach(def =>
         {
            // For a single-valued String setting with path A, B this writes
            // MACHINE\Software\EvneNo\Client\A\B,1,%A-B%,2, and the line ends there unless
            // GetValues has text to add.
            sb.AppendFormat("{0}{1},{2},%{3}%,{4}", RegEntryHeader, def.Path.Join(@"\"), (int)GetRegType(def), def.Path.Join("-"), (int)GetDisplayType(def));
            string values = GetValues(def);
            if (!StringUtility.IsNullOrEmpty(values))
            {
               sb.Append(",");
               sb.Append(values);
            }
            sb.AppendLine();
         });
         return sb.ToString();
      }
      [ThreadStatic]
      private static List<DefinitionSetting> settingsGroup;
      /// <summary>
      /// Bit and Integer settings share the DWORD code; any other setting type throws.
      /// </summary>
      private static RegType GetRegType(BaseSetting def)
      {
         switch (def.SettingType)
         {
            case SettingType.Bit:
            case SettingType.Integer:
               return RegType.RegDword;
            case SettingType.String:
               return def.AllowMultipleValues ? RegType.RegMultiSz : RegType.RegSz;
            case SettingType.Binary:
               return RegType.RegBinary;
            default:
               throw new ApplicationException();
         }
      }
      private static DisplayType GetDisplayType(DefinitionSetting def)
      {
         switch (def.SettingType)
         {
            case SettingType.Bit:
               return DisplayType.Boolean;
            // Binary values are shown as plain strings, with their default as GetValues gives it.
            case SettingType.Binary:
               return DisplayType.String;
            case SettingType.String:
               return def.AllowMultipleValues ? DisplayType.Multivalued : DisplayType.String;
            case SettingType.Integer:
               // A single-valued Integer setting with no options is a plain number, and one with
               // options is a choice list; a multi-valued one becomes a bitmask.
               if (!def.AllowMultipleValues)
               {
                  return !def.Options.Any() ? DisplayType.Number : DisplayType.Choices;
               }
               return DisplayType.Bitmask;
            default:
               throw new ApplicationException();
         }
      }
      private static string GetValues(DefinitionSetting def)
      {
         switch (def.SettingType)
         {
            case SettingType.Bit:
               return string.Empty;
            case SettingType.String:
            case SettingType.Binary:
               return def.DefaultValue ?? string.Empty;
            case SettingType.Integer:
               // Each option becomes value|name, joined by commas; a hex value such as 0x1F is
               // written as 31, and each comma in a name becomes "," so it does not split the
               // entry.
               return def.Options.Join(",", c => string.Format("{0}|{1}", c.Value.StartsWith("0x") ? Convert.ToInt64(c.Value, 16).ToString() : c.Value, c.Name.Replace(",", @""",""")));
            default:
               throw new ApplicationException();
         }
      }
      private static void GroupSettings(IEnumerable<Category<DefinitionSetting>> categories)
      {
         // Sorts a copy of each level with the categories' own ordering. A category's settings are
         // added before its subcategories are visited, so the output follows a depth-first order.
         List<Category<DefinitionSetting>> categoryList = categories.ToList();
         categoryList.Sort();
         foreach (var c in categoryList)
         {
            settingsGroup.AddRange(c.Settings.Where(s => s.IsInAdminGuide));
            if (c.Categories.Any())
            {
               GroupSettings(c.Categories);
            }
         }
      }
      private const string RegEntryHeader = @"MACHINE\Software\EvneNo\Client\";
      /// <summary>
      /// The numbers match the Windows registry value types REG_SZ, REG_BINARY, REG_DWORD and
      /// REG_MULTI_SZ.
      /// </summary>
      private enum RegType
      {
         RegSz = 1,
         RegBinary = 3,
         RegDword = 4,
         RegMultiSz = 7,
      }
      /// <summary>
      /// These values are written as integers (0 to 5), so reordering the members changes the
      /// output.
      /// </summary>
      private enum DisplayType
      {
         Boolean,
         Number,
         String,
         Choices,
         Multivalued,
         Bitmask,
      }
   }
}
