using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;
using EvneNo.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// Represents a policy that is composed of settings and tasks.
    /// </summary>
    public class Policy
    {
        private List<PolicyContainer> containers;
        private List<ClientTask> tasks;
        private List<PolicyAttachment> attachments;
        /// <summary>
        /// Only the major number is checked on load, so a policy marked 1.x is accepted and one
        /// marked 2.0 is refused.
        /// </summary>
        private static readonly Version policyXmlVersion = new Version(1, 1);

        /// <summary>
        /// Loads a policy from a xml string.
        /// </summary>
        /// <param name="xml">String containing the XML.</param>
        /// <returns>The loaded policy.</returns>
        public static Policy FromXmlString(string xml)
        {
            var policy = Serializer.Deserialize<Policy>(xml);

            if (policy == null)
            {
                return null;
            }

            // Deserialization leaves parent links unset; they are rebuilt so paths and Remove
            // work.
            policy.UpdateHierarchy();
            return policy;
        }

        /// <summary>
        /// Updates the parent hierarchy of the categories in every container.
        /// </summary>
        public void UpdateHierarchy()
        {
            foreach (var container in Containers)
            {
                container.Categories.UpdateHierarchy(true);
            }
        }

        /// <summary>
        /// Gets the first container, if it exists.
        /// </summary>
        /// <remarks>This method is used by the serialization layer.</remarks>
        public PolicyContainer FirstContainer
        {
            // Throws when the policy has no container; callers check Count first.
            get { return Containers[0]; }
        }

        /// <summary>
        /// Merges the specified policies into a new policy, but does not add attachments.
        /// </summary>
        /// <param name="toMerge">A collection of policies to merge.</param>
        /// <returns>The merged <see cref="Policy"/>.
        /// If the all policies do not have a setting defined for a container, the container will not be in the
        /// resulting policy.
        /// </returns>
        public static Policy MergePolicies(IList<Policy> toMerge)
        {
            if (toMerge == null || toMerge.Count == 0)
            {
                return null;
            }

            var merged = new Policy();

            var toMergeSettings = new List<Policy>();

            foreach (var item in toMerge)
            {
                // Only policies with at least one container take part in the settings merge; tasks
                // and attachments are gathered from every policy.
                if (item.Containers.Count > 0)
                {
                    toMergeSettings.Add(item);
                }
                merged.Tasks.AddRange(item.Tasks);
                foreach (var attachment in item.Attachments)
                {
                    // Attachments that match keep only the highest Version; on a tie the one seen
                    // first wins.
                    var existing = merged.Attachments.FirstOrDefault(a => a.AreElementsEqual(attachment));
                    if (existing != null)
                    {
                        if (existing.Version >= attachment.Version)
                        {
                            // prefer existing
                            continue;
                        }
                        // overwrite with given
                        merged.Attachments.Remove(existing);
                    }
                    merged.Attachments.Add(attachment);
                }
            }

            if (toMergeSettings.Count > 0)
            {
                // Ordered by ascending Priority, and a setting is copied only if no earlier policy
                // already gave it, so the lowest Priority value wins each conflict. For policies
                // with priorities 1 and 5, the value from priority 1 is kept.
                toMergeSettings = toMergeSettings.OrderBy(p => p.Priority).ToList();

                // The seeded container takes the type of the highest Priority policy; other types
                // are added through AddContainer as they come.
                var container = new PolicyContainer() { ContainerType = toMergeSettings.Last().FirstContainer.ContainerType };
                merged.Containers.Add(container);

                foreach (var policy in toMergeSettings)
                {
                    var fromContainer = policy.FirstContainer;
                    // A container of a type already present is reused, so settings of the same
                    // type from several policies end up in one container.
                    var toContainer = merged.AddContainer(fromContainer);

                    foreach (var category in fromContainer.AllCategories())
                    {
                        var destCategory = toContainer.Categories.EnsureCategory(category.Path);

                        foreach (var setting in category.Settings)
                        {
                            // Settings are matched by name within the category at the same path.
                            if (destCategory.Settings.FindByName(setting) == null)
                            {
                                destCategory.Add(setting.Clone());
                            }
                        }
                    }
                }

                // remove any empty containers
                merged.Containers.RemoveAll(c => c.Categories.Count == 0);
            }

            return merged;
        }

        /// <summary>
        /// Creates a helper policy with whatever values are desired.
        /// </summary>
        /// <param name="priority">The desired priority.</param>
        /// <param name="name">The name for the policy.</param>
        /// <remarks>
        /// No settings in the <see cref="ContainerTypes.User"/> container are permitted when creating a helper policy that
        /// will be applied to a service account.</remarks>
        /// <returns>A policy with a single container, ie settings with <see cref="ContainerTypes.System"/> scope.</returns>
        public static Policy CreateHelperPolicy(int? priority = null, string name = null)
        {
            var policy = new Policy();
            if (priority != null)
            {
                policy.Priority = priority.Value;
            }
            if (!StringUtility.IsNullOrEmpty(name))
            {
                policy.Name = name;
            }
            // A helper policy always gets exactly one System container, even when it will hold no
            // settings.
            policy.Containers.Add(new PolicyContainer() { ContainerType = ContainerTypes.System });
            return policy;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Policy"/> class.
        /// </summary>
        public Policy()
        {
            containers = new List<PolicyContainer>();
            tasks = new List<ClientTask>();
            attachments = new List<PolicyAttachment>();
        }

        /// <summary>
        /// Gets or sets the policy identifier.
        /// </summary>
        /// <remarks>This value will not be serialized.</remarks>
        [XmlIgnore]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        [XmlIgnore]
        public int Priority { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlIgnore]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlIgnore]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the date and time the policy was last modified.
        /// </summary>
        /// <remarks>The value is set in the IDP server that assigns the policy to the client.</remarks>
        [XmlIgnore]
        public Int64 Version { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="PolicyStates">policy state</see>.
        /// </summary>
        [XmlIgnore]
        public PolicyStates State { get; set; }

        /// <summary>
        /// Gets or sets the schema version of the policy that was loaded.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Needs to be serialized")]
        [XmlAttribute("Schema")]
        public string SchemaVersion
        {
            get { return policyXmlVersion.ToString(); }
            set
            {
                // Throws if the text is not a version string; the major number must also match, or
                // loading stops with an exception.
                var loadedVersion = new Version(value);
                if (loadedVersion.Major != policyXmlVersion.Major)
                {
                    // older policy schema is not supported
                    // in the future we may have to implement compatibility layer to support several policy schemas
                    throw new BaseException("The version of the serialized policy is not supported.");
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of Containers in the current Policy.
        /// </summary>
        [XmlElement("Container")]
        public List<PolicyContainer> Containers
        {
            get { return containers; }
            set { containers = value ?? new List<PolicyContainer>(); }
        }

        /// <summary>
        /// Gets or sets the list of tasks defined in the policy.
        /// </summary>
        [XmlElement("Task")]
        public List<ClientTask> Tasks
        {
            get { return tasks; }
            set { tasks = value ?? new List<ClientTask>(); }
        }

        /// <summary>
        /// Gets or sets the attachments referenced in this policy.
        /// </summary>
        /// <value>The attachments.</value>
        [XmlElement("Attachment")]
        public List<PolicyAttachment> Attachments
        {
            get { return attachments; }
            set { attachments = value ?? new List<PolicyAttachment>(); }
        }

        /// <summary>
        /// Adds the given container if it is not in the policy. If a container is already present
        /// in the policy with matching type the existing container will be returned.
        /// </summary>
        /// <param name="container">The container to add.</param>
        /// <returns>The existing container with matching type, or a copy of given container.</returns>
        public PolicyContainer AddContainer(PolicyContainer container)
        {
            // Containers are keyed by type; only the first of a given type is ever found.
            var found = Containers.FirstOrDefault(c => c.ContainerType == container.ContainerType);
            if (found == null)
            {
                // A new container is added as a clone, so later changes to the policy do not reach
                // the caller's container.
                found = container.Clone();
                Containers.Add(found);
            }
            return found;
        }

        /// <summary>
        /// Removes attachment content in nested policies.
        /// </summary>
        public void FlattenAttachments()
        {
            // Each attachment is replaced by a clone; a null list stays null.
            attachments = attachments?.Select(a => a.Clone()).ToList();
        }

        /// <summary>
        /// Finds the category.  This method does not create any new categories.  It also only searches the first
        /// <see cref="PolicyContainer"/>.
        /// </summary>
        /// <param name="path">The path to the category to find.</param>
        /// <returns>The category at the specified path or null if it does not exist.</returns>
        public Category<PolicySetting> FindCategory(IList<string> path)
        {
            if (Containers.Count > 0)
            {
                return FirstContainer.Categories.FindCategory(path);
            }
            return null;
        }

        /// <summary>
        /// Updates only existing settings in the policy with the default values in the definitions.  This method does not add
        /// values that are not already specified in the policy.
        /// </summary>
        /// <param name="definitions">The definitions that provide the default setting values.</param>
        /// <param name="remove">if set to <c>true</c> removes settings that contain default values.</param>
        /// <exception cref="ArgumentNullException"><paramref name="definitions"/> is <c>null</c>.</exception>
        public void UpdateDefaultSettings(Definitions definitions, bool remove)
        {
            if (definitions == null)
            {
                throw new ArgumentNullException("definitions");
            }

            foreach (var container in Containers)
            {
                foreach (var category in container.AllCategories())
                {
                    // Categories with no match in the definitions are left untouched.
                    var defCategory = definitions.Categories.FindCategory(category.Path);

                    if (defCategory == null)
                    {
                        continue;
                    }

                    // Iterates over a copy, because Remove below changes the list being walked.
                    foreach (var policySetting in category.Settings.ToList())
                    {
                        if (!policySetting.ValuesSpecified)
                        {
                            continue;
                        }

                        var defSetting = defCategory.Settings.FindByName(policySetting);

                        if (defSetting == null)
                        {
                            continue;
                        }

                        // Properties from the definition are copied onto the policy setting before
                        // the default checks below use them.
                        policySetting.Assign(defSetting);

                        // If multiple values are allowed and a single value is specified, treat it as a bit mask
                        // and convert it to the matching option values.
                        if ((defSetting.SettingType == SettingType.Integer) && defSetting.AllowMultipleValues && policySetting.Values.Count == 1 && defSetting.OptionsSpecified)
                        {
                            ulong mask;
                            // An unreadable value or a zero mask leaves the values as given. A
                            // mask of 5 keeps the options whose values have bit 1 or bit 4 set.
                            if (ulong.TryParse(policySetting.Values.First(), out mask) && mask != 0)
                            {
                                // Option values are decimal or hex ("0x10"), read as the template
                                // generator reads them.
                                policySetting.Values = defSetting.Options.Where(o => ((o.Value.StartsWith("0x") ? Convert.ToUInt64(o.Value, 16) : ulong.Parse(o.Value)) & mask) != 0).Select(o => o.Value).ToList();
                            }
                        }

                        if (remove)
                        {
                            // A string setting whose values are all empty is dropped as carrying
                            // nothing.
                            if (defSetting.SettingType == SettingType.String &&
                                policySetting.Values.All(string.IsNullOrEmpty))
                            {
                                policySetting.Remove();
                            }
                            else if (defSetting.OptionsSpecified)
                            {
                                // The match is case-insensitive; only options whose Default reads
                                // "true" count.
                                var defaults = defSetting.Options.Where(o => string.Compare(o.Default, bool.TrueString, true) == 0).Select(o => o.Value).ToList();

                                if (defaults.Count == policySetting.Values.Count)
                                {
                                    // Both lists are sorted the same way so the lists are compared
                                    // regardless of order; this reorders the policy's own values
                                    // too.
                                    policySetting.Values.Sort((v1, v2) => string.Compare(v1, v2, true));
                                    defaults.Sort((v1, v2) => string.Compare(v1, v2, true));

                                    // The sort ignores case but this check does not, so values
                                    // that differ only in case are kept.
                                    if (!defaults.Where((t, i) => t != policySetting.Values[i]).Any())
                                    {
                                        policySetting.Remove();
                                    }
                                }
                            }
                            else if (!string.IsNullOrEmpty(defSetting.DefaultValue))
                            {
                                // Only a single value equal to the default, ignoring case, is
                                // removed.
                                if (policySetting.Values.Count == 1 && string.Compare(policySetting.Values[0], defSetting.DefaultValue, true) == 0)
                                {
                                    policySetting.Remove();
                                }
                            }
                        }
                    }
                }

                // Categories emptied by the removals above are pruned from each container.
                container.Categories.RemoveEmptyCategories();
            }
        }

        /// <summary>
        /// Adds an empty setting to the policy.
        /// </summary>
        /// <remarks>
        /// If there exists a container with settings use the setting from the container otherwise create
        /// a new system container.
        /// </remarks>
        public void AddEmptySetting()
        {
            // no containers or containers have no settings
            if (!Containers.IsEmpty() && Containers.Any(c => c.Categories.Count > 0))
            {
                // A container that already has categories is left alone.
                return;
            }

            var container = Containers.FirstOrDefault();

            if (container == null)
            {
                container = new PolicyContainer() { ContainerType = ContainerTypes.System };
                Containers.Add(container);
            }

            // The placeholder category and setting give the policy at least one setting to carry.
            var category = new Category<PolicySetting>("emptycategory");
            container.Add(category);

            var setting = category.CreateSetting("emptysetting");
            setting.RequiresRestart = true;
            setting.SettingType = SettingType.String;
            setting.Values.Add("empty");
        }

        /// <summary>
        /// Serialize the object to an xml string.
        /// </summary>
        /// <returns>Xml string representing the object.</returns>
        public string Serialize()
        {
            return Serializer.Serialize(this);
        }
    }
}
