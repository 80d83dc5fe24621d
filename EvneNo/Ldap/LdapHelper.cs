namespace EvneNo.Ldap
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.DirectoryServices;
	using System.Linq;
	using Config;
	using Security;

	/// <summary>
	/// Helper for working with AD.
	/// </summary>
	public static class LdapHelper
	{
		/// <summary>
		/// Error number for path not found.
		/// </summary>
		public const uint ErrorNotFound = 0x80072030;
		/// <summary>
		/// Invalid syntax error number.
		/// </summary>
		public const uint ErrorInvalidSyntax = 0x80072032;
		/// <summary>
		/// LDAP prefix.
		/// </summary>
		public const string LdapPrefix = "LDAP";
		/// <summary>
		/// Global catalog prefix.
		/// </summary>
		public const string GCPrefix = "GC";
		/// <summary>
		/// The user search filter.
		/// </summary>
		public const string UserFilter = "(&(objectClass=user)(objectCategory=person))";
		/// <summary>
		/// Group search filter.
		/// </summary>
		public const string GroupFilter = "(objectClass=group)";
		/// <summary>
		/// Common user name attribute.
		/// </summary>
		public const string SamAccountName = "sAMAccountName";
		/// <summary>
		/// Alternative user name attribute.
		/// </summary>
		public const string UserPrincipalName = "userPrincipalName";
		/// <summary>
		/// Object class attribute.
		/// </summary>
		public const string ObjectClassAttribute = "objectClass";
		/// <summary>
		/// Object SID attribute.
		/// </summary>
		public const string ObjectSidAttribute = "objectSid";
		/// <summary>
		/// Object GUID attribute.
		/// </summary>
		public const string ObjectGuidAttribute = "objectGUID";

		/// <summary>
		/// The directory information result.
		/// </summary>
		private static ForestInfoCollection currentInformation;
		/// <summary>
		/// The configuration the current directory information was created from.
		/// </summary>
		private static readonly ActiveDirectoryConfigurationHolder configurationUsed = new ActiveDirectoryConfigurationHolder();

		/// <summary>
		/// Joins the non-empty distinguished names (DNs) with a comma.
		/// </summary>
		/// <param name="dns">The distinguished names.</param>
		/// <returns>The joined path.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage(
			"Microsoft.Naming",
			"CA1704:IdentifiersShouldBeSpelledCorrectly",
			MessageId = "DNs")]
		public static string JoinDNs(IEnumerable<string> dns)
		{
			// Null entries are dropped along with empty ones, so a null or empty part adds no
			// stray comma; for example "OU=A", "", "DC=x" joins to "OU=A,DC=x".
			return dns.Where(dn => !dn.IsNullOrEmpty()).Join(",");
		}

		/// <summary>
		/// Gets the relative path.
		/// </summary>
		/// <param name="rootPath">The root path.</param>
		/// <param name="childPath">The child path.</param>
		/// <param name="throwOnNoMatch">if set to <c>true</c> the exception is thrown when the <paramref name="rootPath"/> does not match the <paramref name="childPath"/>.</param>
		/// <returns>The relative path.</returns>
		public static string GetRelativePath(string rootPath, string childPath, bool throwOnNoMatch)
		{
			// An empty root means the whole child is relative; an empty child yields the root
			// unchanged rather than an empty string.
			if (string.IsNullOrWhiteSpace(rootPath))
				return childPath;
			if (string.IsNullOrWhiteSpace(childPath))
				return rootPath;

			// The match ignores case, but the result is cut from the original child so its casing
			// is kept.
			rootPath = rootPath.ToLower();
			var loweredChildPath = childPath.ToLower();

			// When no check is requested, the root length is still cut from the end of the child,
			// whether or not it matches. A root longer than the child makes Substring throw.
			if (throwOnNoMatch)
				if (loweredChildPath.EndsWith(rootPath) == false)
					throw new ArgumentException("The child path is not contained in the root path", "childPath");

			// For example, root "DC=x" and child "OU=A,DC=x" leave "OU=A," and the trailing comma
			// is removed below, giving "OU=A".
			var relativePath = childPath.Substring(0, childPath.Length - rootPath.Length).Trim();
			if (relativePath.Length > 0 && relativePath[relativePath.Length - 1] == ',')
				relativePath = relativePath.Substring(0, relativePath.Length - 1);
			return relativePath;
		}

		/// <summary>
		/// Event is fired when the current forest info is disposed.
		/// </summary>
		public static event TypedEventHandler<bool> CurrentForestsInfoDisposed;

		/// <summary>
		/// Gets the current directory information.
		/// </summary>
		public static ForestInfoCollection GetCurrentForestsInfo()
		{
			// Callers get a new collection each time, so adding or removing items never touches
			// the cached one; the ForestInfo items themselves are shared.
			return new ForestInfoCollection(GetCurrentForestsInfoInternal());
		}

		/// <summary>
		/// Gets the current directory information.
		/// </summary>
		private static ForestInfoCollection GetCurrentForestsInfoInternal()
		{
			// The configuration is read on every call so that a changed set of forests is noticed
			// even when no change event was raised.
			var current = ConfigHelper.GetActiveDirectoryConfiguration();
			var information = currentInformation;
			// Fast path without the lock: both the field and the holder may change concurrently,
			// so the result is checked again under the lock below.
			if (information != null)
				if (configurationUsed.IsEqualTo(current))
					return information;

			lock (configurationUsed)
			{
				// After a final dispose, no new connections are ever built; callers get an empty
				// collection instead.
				if (configurationUsed.Released)
					return new ForestInfoCollection();
				var actInformation = currentInformation;
				if (actInformation != null)
				{
					// Another thread may have rebuilt the information while this one waited for
					// the lock.
					if (configurationUsed.IsEqualTo(current))
						return actInformation;
					// reset the current directory information
					currentInformation = null;
					actInformation.DisposeAll();
				}

				// This must come before the loop, which enumerates the holder's cloned forests and
				// not the configuration itself.
				configurationUsed.UpdateFrom(current);

				// create the current directory information
				currentInformation = new ForestInfoCollection();
				foreach (var forest in configurationUsed.Forests)
				{
					if (forest.Active == false)
						// skip this forest
						continue;
					try
					{
						currentInformation.Add(forest.CreateForestInfo());
					}
					catch (Exception ex)
					{
						// A failing forest still gets an entry with no directory info, so Find
						// locates it and callers can check IsValid instead of rebuilding it on
						// every call.
						currentInformation.Add(new ForestInfo(forest, null));
						ExceptionHelper.LogException(ex, "Forest {0} failed to initialize.", null, forest.Name);
					}
				}

				return currentInformation;
			}
		}

		/// <summary>
		/// Disposes the current forests info.
		/// </summary>
		/// <param name="ultimateDispose">if set to <c>true</c> the information cannot be retrieved anymore.</param>
		public static void DisposeDirectoryInformation(bool ultimateDispose = true)
		{
			lock (configurationUsed)
			{
				// Event handlers are detached first, so disposing cannot trigger a nested call
				// through change notifications.
				configurationUsed.UnsubsribeFromChanges();
				if (currentInformation != null)
				{
					currentInformation.DisposeAll();
					currentInformation = null;
				}
				if (ultimateDispose)
					configurationUsed.Released = true;
			}
			// The event is raised outside the lock so that handlers can call back into this class
			// without deadlocking.
			CurrentForestsInfoDisposed.Call(ultimateDispose);
		}

		/// <summary>
		/// Executes the specified <paramref name="action"/> in the application context.
		/// </summary>
		/// <param name="action">The action.</param>
		public static void ExecuteInContext(Action action)
		{
			if (action == null) return;
			// The forests info is fetched inside the impersonation scope, so any connections built
			// here are created under the application identity.
			using (new ApplicationImpersonationContext())
				action();
		}

		/// <summary>
		/// Executes the specified <paramref name="action"/> in the application context.
		/// </summary>
		/// <param name="action">The action.</param>
		public static void ExecuteInContext(Action<ForestInfoCollection> action)
		{
			if (action == null) return;
			using (new ApplicationImpersonationContext())
				action(GetCurrentForestsInfo());
		}

		/// <summary>
		/// Processes the directory services exception.
		/// </summary>
		/// <param name="ex">The exception.</param>
		/// <param name="path">optional, the path the exception is related to.</param>
		/// <exception cref="System.ArgumentNullException">ex</exception>
		/// <exception cref="InformationException"></exception>
		public static void ProcessDirectoryServicesException(DirectoryServicesCOMException ex, string path = null)
		{
			if (ex == null)
				throw new ArgumentNullException("ex");

			string extendedMessage;
			// Invalid syntax error, throw exception
			if (ex.ErrorCode == unchecked((int)ErrorInvalidSyntax))
			{
				extendedMessage = "The LDAP query syntax is invalid.";
			}
			else if (ex.ErrorCode == unchecked((int)ErrorNotFound))
			{
				extendedMessage = "The object does not exist in the directory.";
			}
			else
				extendedMessage = null;

			if (extendedMessage != null)
			{
				if (StringUtility.IsNullOrEmpty(path) == false)
					extendedMessage += " Path: " + path;
				throw new InformationException(extendedMessage);
			}

			// Other errors are rethrown with "throw ex", which resets the exception's stack trace
			// to this method.
			throw ex;
		}

		/// <summary>
		/// Trims the host prefix, if any, from the path.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string TrimHost(string path)
		{
			return GetPathPart(path, AdsFormat.X500DN);
		}

		/// <summary>
		/// Gets the server part.
		/// </summary>
		/// <param name="path">The path.</param>
		public static string GetServerPart(string path)
		{
			var server = GetPathPart(path, AdsFormat.Server);
			if (StringUtility.IsNullOrEmpty(server))
				return null;
			// trim port, if any
			var portDelimPos = server.IndexOf(':');
			if (portDelimPos >= 0)
				return server.Substring(0, portDelimPos);
			return server;
		}

		/// <summary>
		/// Gets the specific part from the <paramref name="path"/>.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="format">The format.</param>
		public static string GetPathPart(string path, AdsFormat format)
		{
			if (StringUtility.IsNullOrEmpty(path))
				return null;

			// The path is normalized first so that the provider prefix is upper case and trailing
			// slashes are removed before parsing.
			var pathName = new AdsPathName(NormalizePath(path), AdsPathSetType.Full)
			{
				EscapedMode = AdsPathEscapeMode.On
			}.Retrieve(format);
			// Escaped mode returns percent-escaped parts; they are unescaped here so callers
			// compare plain text.
			return Uri.UnescapeDataString(pathName);
		}

		/// <summary>
		/// Gets the relative path from the absolute paths.
		/// </summary>
		/// <param name="rootPath">The root path.</param>
		/// <param name="childPath">The child path.</param>
		public static string GetRelativePathFromAbsolutePaths(string rootPath, string childPath)
		{
			if (!StringUtility.IsNullOrEmpty(rootPath))
				rootPath = TrimHost(rootPath);
			if (!StringUtility.IsNullOrEmpty(childPath))
				childPath = TrimHost(childPath);
			// Both paths are reduced to bare DNs first, so differing server prefixes do not stop
			// the suffix match; a mismatch throws.
			return GetRelativePath(rootPath, childPath, true);
		}

		/// <summary>
		/// Finds an object in specified directory information and calls the <paramref name="action"/> with the search result.
		/// </summary>
		/// <param name="info">The directory information.</param>
		/// <param name="path">The path to search from.</param>
		/// <param name="action">The callback that is called with the search result.</param>
		/// <param name="rawPath">if set to <c>true</c> the <paramref name="path"/> is used as is. Otherwise an absolute path is build from it.</param>
		/// <param name="setupSearcher">Optional method which is called for the DirectorySearcher to setup its search.</param>
		/// <exception cref="System.ArgumentNullException">info is null.
		/// or
		/// action is null.</exception>
		/// <seealso cref="DirectoryInformation.CreateEntry(System.String,System.Boolean)"/>
		/// <seealso cref="DirectoryInformation.CreateEntryRaw(System.String)" />
		public static void FindObject(DirectoryInformation info, string path, Action<DirectorySearcher> setupSearcher, Action<SearchResult> action, bool rawPath = false)
		{
			if (info == null)
				throw new ArgumentNullException("info");
			if (action == null)
				throw new ArgumentNullException("action");

			// The entry and searcher are disposed after the callback returns, so the action must
			// not keep the SearchResult for later use.
			using (var entry = rawPath ? info.CreateEntryRaw(path) : info.CreateEntry(path, false))
			using (var searcher = info.CreateSearcher(entry))
			{
				// The GUID is always loaded, since callers such as ListMembers read it from the
				// result.
				searcher.PropertiesToLoad.Add(ObjectGuidAttribute);
				if (setupSearcher != null)
					setupSearcher(searcher);
				// FindOne returns null when nothing matches, and the action is still called with
				// that null.
				action(searcher.FindOne());
			}
		}

		/// <summary>
		/// Finds an object in forest and calls the <paramref name="action"/> with the search result.
		/// </summary>
		/// <param name="forest">The forest.</param>
		/// <param name="path">The path to search from.</param>
		/// <param name="action">The callback that is called with the search result.</param>
		/// <param name="rawPath">if set to <c>true</c> the <paramref name="path" /> is used as is. Otherwise an absolute path is build from it.</param>
		/// <param name="createForestInfoIfNeeded">if set to <c>true</c> the forest info is created if no current is available.</param>
		/// <param name="setupSearcher">Optional method which is called for the DirectorySearcher to setup its search.</param>
		/// <exception cref="System.ArgumentNullException">forest
		/// or
		/// info
		/// or
		/// action is null.</exception>
		/// <seealso cref="ForestInfo.CreateEntry(System.String,System.Boolean)" />
		/// <seealso cref="ForestInfo.CreateEntryRaw(System.String)" />
		public static void FindObject(Forest forest, string path, Action<DirectorySearcher> setupSearcher, Action<SearchResult> action, bool rawPath = false, bool createForestInfoIfNeeded = false)
		{
			if (forest == null)
				throw new ArgumentNullException("forest");
			if (action == null)
				throw new ArgumentNullException("action");

			// A missing or invalid forest makes this method return without calling the action, so
			// callers cannot tell that case apart from one with no match.
			var info = GetCurrentForestsInfo().Find(forest);
			ForestInfo created = null;
			if (info == null)
			{
				if (createForestInfoIfNeeded)
					info = created = forest.CreateForestInfo();
				else
					return;
			}
			if (info.IsValid == false)
				return;

			// A forest info created here is not cached, so its connections are released after the
			// search.
			using (created?.DirectoryInfo)
				FindObject(info.DirectoryInfo, path, setupSearcher, action, rawPath);
		}

		/// <summary>
		/// Validates the users path.
		/// </summary>
		/// <param name="forest">The forest.</param>
		/// <param name="path">The user path.</param>
		/// <param name="errorMessage">The error message which is the empty string on success.</param>
		public static bool ValidateUsersPath(Forest forest, string path, out string errorMessage)
		{
			if (StringUtility.IsNullOrEmpty(path))
			{
				errorMessage = "User Path can not be empty.";
				return false;
			}

			using (new ApplicationImpersonationContext())
			{
				try
				{
					var found = false;

					// createForestInfoIfNeeded is true, so a forest that is not in the current
					// configuration can still be checked.
					FindObject(forest, path, searcher => { searcher.Filter = UserFilter; }, result =>
					{
						if (result != null)
							found = true;
					}, false, true);
					// A path that holds no user objects is still accepted if it names a group
					// itself, since its members supply the users.
					if (found == false)
					{
						var forestInfo = GetCurrentForestsInfo().Find(forest);
						ForestInfo created = null;
						if (forestInfo == null)
							forestInfo = created = forest.CreateForestInfo();
						if (forestInfo.IsValid)
							using (created?.DirectoryInfo)
							using (var uiEntry = forestInfo.DirectoryInfo.CreateEntry(path, false))
								found = IsGroup(uiEntry);
					}
					if (found == false)
					{
						errorMessage = string.Format("User Path '{0}' results in no users.", path);
						return false;
					}
				}
				catch (Exception ex)
				{
					errorMessage = string.Format("User Path '{0}' is not a valid path. Error: {1}", path, ex.Message);
					return false;
				}
				// The caller relies on the empty string, and not null, to mean success.
				errorMessage = string.Empty;
				return true;
			}
		}

		/// <summary>
		/// Determines whether the specified entry is a group.
		/// </summary>
		/// <param name="entry">The entry.</param>
		public static bool IsGroup(DirectoryEntry entry)
		{
			if (entry == null)
				return false;
			var propertyValueCollection = entry.Properties[ObjectClassAttribute];
			// An objectClass value holds the whole class chain, so "group" is found among several
			// values.
			return propertyValueCollection != null && propertyValueCollection.Contains("group");
		}

		/// <summary>
		/// Determines whether the specified current paths are included in <paramref name="thisPath"/>.
		/// </summary>
		/// <param name="thisPath">The LDAP path.</param>
		/// <param name="currentPathList">The current path list.</param>
		/// <param name="partialMatch">When set to <c>true</c> a partial match is done.</param>
		/// <returns>
		///   <c>true</c> if [is included] [the specified this path]; otherwise, <c>false</c>.
		/// </returns>
		/// <exception cref="ArgumentNullException">thisPath
		/// or
		/// currentPathList is null.</exception>
		public static bool IsIncluded(string thisPath, IEnumerable<string> currentPathList, bool partialMatch = true)
		{
			if (currentPathList == null)
				throw new ArgumentNullException("currentPathList");
			return IsIncluded(thisPath, currentPathList.Select(SplitLdapPath), partialMatch);
		}

		/// <summary>
		/// Determines whether the specified current paths are included in <paramref name="thisPath"/>.
		/// </summary>
		/// <param name="thisPath">The LDAP path.</param>
		/// <param name="currentPathList">The current path list, each split into its parts.</param>
		/// <param name="partialMatch">When set to <c>true</c> a partial match is done.</param>
		/// <returns>
		///   <c>true</c> if [is included] [the specified this path]; otherwise, <c>false</c>.
		/// </returns>
		/// <exception cref="ArgumentNullException">thisPath
		/// or
		/// currentPathList is null.</exception>
		public static bool IsIncluded(string thisPath, IEnumerable<List<string>> currentPathList, bool partialMatch = true)
		{
			return FindIncluded(thisPath, currentPathList, el => el, partialMatch) != null;
		}

		/// <summary>
		/// Determines whether the specified current paths are included in <paramref name="thisPath" />.
		/// </summary>
		/// <param name="thisPath">The LDAP path.</param>
		/// <param name="currentPathList">The current path list.</param>
		/// <param name="converter">The converter that converts an element of type <c>T</c> to the list of strings.</param>
		/// <param name="partialMatch">When set to <c>true</c> a partial match is done.</param>
		/// <returns>
		///   Returns the found <c>T</c> or <c>null</c> in no match is found.
		/// </returns>
		/// <exception cref="ArgumentNullException">thisPath
		/// or
		/// currentPathList is null.</exception>
		public static T FindIncluded<T>(string thisPath, IEnumerable<T> currentPathList, Func<T, List<string>> converter, bool partialMatch = true) where T : class
		{
			if (thisPath == null) throw new ArgumentNullException("thisPath");
			if (currentPathList == null) throw new ArgumentNullException("currentPathList");
			if (converter == null) throw new ArgumentNullException("converter");
			var pathParts = SplitLdapPath(thisPath);

			if (partialMatch)
			{
				foreach (var path in currentPathList)
				{
					var otherPathParts = converter(path);
					// Only the shorter length is compared, so a path matches any of its ancestors
					// or descendants. For example, "OU=A,DC=x" and "DC=x" match on the single part
					// "dc=x".
					var count = Math.Min(pathParts.Count, otherPathParts.Count);
					int i = 0;
					for (; i < count; i++)
					{
						if (pathParts[i] != otherPathParts[i])
							break;
					}
					// An empty split list gives a count of 0, so it matches every path.
					if (i == count)
						return path;
				}
				return null;
			}
			foreach (var path in currentPathList)
			{
				if (pathParts.Compare(converter(path)))
					return path;
			}
			return null;
		}

		/// <summary>
		/// Splits the LDAP path into its individual parts.
		/// The first element is the last element in the original path!
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">path</exception>
		public static List<string> SplitLdapPath(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			// Parts are lowered so that comparison ignores case.
			path = path.ToLower();
			var retList = new List<string>();
			var parts = path.Split(',');
			for (var i = 0; i < parts.Length; i++)
			{
				var part = parts[i] = parts[i].Trim();
				// A trailing backslash marks an escaped comma, so the part is joined with the next
				// one; for example "cn=a\\, b,dc=x" becomes "cn=a\\, b" and "dc=x".
				if (part.EndsWith("\\") == false)
				{
					retList.Add(part);
					continue;
				}
				if (i + 1 < parts.Length)
				{
					parts[i + 1] = part + "," + parts[i + 1];
					continue;
				}
				// When the final part ends in a backslash, the comma is restored so the escape
				// stays intact.
				part += ",";
				parts[i] = part;
				retList.Add(part);
			}
			// Parts are reversed so that the root comes first and the prefix comparison in
			// FindIncluded works from the root down.
			retList.Reverse();
			return retList;
		}

		/// <summary>
		/// Normalizes the path.
		/// </summary>
		/// <param name="path">The path.</param>
		public static string NormalizePath(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			// Check for an empty input string.
			if (StringUtility.IsNullOrEmpty(path))
				return path;
			// Search the input string for a ':'.
			var nIndex = path.IndexOf(':');
			// If no ':' was found the path is only a path without server information.
			if (nIndex == -1)
				return Uri.UnescapeDataString(path.TrimEnd('\\', '/'));
			path = path.Trim();
			// Capitalize the part before the ':'.
			return Uri.UnescapeDataString(path.Substring(0, nIndex).ToUpper() + path.Substring(nIndex).TrimEnd('\\', '/'));
		}

		/// <summary>
		/// Gets the type of the path root.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>The path root type.</returns>
		public static LdapPathRootType GetPathRootType(string path)
		{
			if (string.IsNullOrEmpty(path))
				throw new ArgumentException("path cannot be null or empty.", "path");
			// The comparison is ordinal and case-sensitive, so a lower-case "ldap" prefix gives
			// None; NormalizePath upper-cases the prefix.
			if (path.StartsWith(GCPrefix + ":", StringComparison.Ordinal))
				return LdapPathRootType.GC;
			if (path.StartsWith(LdapPrefix + ":", StringComparison.Ordinal))
				return LdapPathRootType.Ldap;
			return LdapPathRootType.None;
		}

		/// <summary>
		/// Loads the member paths.
		/// </summary>
		/// <param name="info">The information.</param>
		/// <param name="path">The path.</param>
		/// <param name="processor">The processor.</param>
		/// <exception cref="System.ArgumentNullException">processor</exception>
		public static List<string> LoadMemberPaths(DirectoryInformation info, string path, IThreadedProcessor processor)
		{
			if (processor == null)
				throw new ArgumentNullException("processor");
			var ret = new List<string>();
			if (info == null)
				return ret;

			using (var entry = info.CreateEntryRaw(info.GetADsPath(path, false)))
			using (var searcher = info.CreateSearcher(entry))
			{
				searcher.Filter = GroupFilter;
				// Ranged retrieval: the first query asks for "member;range=0-*", and the server
				// returns at most one page, under a key such as "member;range=0-1499".
				int? step = null;
				int start = 0;
				bool finised = false;
				// This is the key of the first request, and the one read when no range key is returned.
				var memberKey = String.Format("{0};range=0-*", "member");
				while (processor.IsStop == false)
				{
					var memberPropKey = step.HasValue ? String.Format("{0};range={1}-{2}", "member", start, start + step.Value) : memberKey;
					searcher.PropertiesToLoad.Clear();
					searcher.PropertiesToLoad.Add(memberPropKey);
					searcher.PropertiesToLoad.Add(ObjectGuidAttribute);
					SearchResult result;
					try
					{
						result = searcher.FindOne();
						if (result == null)
							break;
					}
					catch (DirectoryServicesCOMException comEx)
					{
						// Invalid syntax or a missing object end the listing with the members
						// collected so far.
						if (comEx.ErrorCode == unchecked((int)ErrorInvalidSyntax) || comEx.ErrorCode == unchecked((int)ErrorNotFound))
							break;
						throw;
					}

					// The values are read under the range key the server returned, such as
					// "member;range=1500-2999"; the last page's key ends in "-*", which ends the loop.
					memberPropKey = result.Properties.PropertyNames.Cast<string>().FirstOrDefault(k => k.StartsWith("member;range=", StringComparison.OrdinalIgnoreCase)) ?? memberKey;
					finised = memberPropKey.EndsWith("-*", StringComparison.Ordinal);

					var members = result.Properties[memberPropKey];
					if (members == null)
						break;
					if (members.Count == 0)
						break;
					ret.AddRange(result.Properties[memberPropKey].OfType<string>().Where(s => !s.IsNullOrEmpty()));
					if (finised)
						break;
					if (step.HasValue == false)
						step = members.Count;
					start += step.Value;
				}
			}
			return ret;
		}

		/// <summary>
		/// Lists the members.
		/// </summary>
		/// <param name="forestInfo">The forest information.</param>
		/// <param name="dn">The Distinguished Name.</param>
		/// <param name="processor">The processor.</param>
		/// <param name="logScope">The log scope.</param>
		/// <param name="processUsers">if set to <c>true</c> the users are processed.</param>
		/// <param name="processComputers">if set to <c>true</c> the computers are processed.</param>
		/// <param name="memberResultHandler">The member result handler, which is called for each member result.
		/// Added properties to the searcher must also be added to the result in the cache!</param>
		/// <param name="groupResultHandler">The group result handler, which is called for each group result.
		/// Added properties to the searcher must also be added to the result in the cache!</param>
		/// <param name="scope">The scope.</param>
		/// <exception cref="ArgumentNullException">forestInfo
		/// or
		/// processor is null.</exception>
		[System.Diagnostics.CodeAnalysis.SuppressMessage(
			"Microsoft.Naming",
			"CA1704:IdentifiersShouldBeSpelledCorrectly",
			MessageId = "dn",
			Justification = "dn is a meaningful name for it's use here")]
		public static IEnumerable<ListMemberResult> ListMembers(ForestInfo forestInfo, string dn, IThreadedProcessor processor, IEventLogger logScope = null,
			bool processUsers = true, bool processComputers = false, Action<SearchResult> memberResultHandler = null, Action<SearchResult> groupResultHandler = null,
			SearchScope scope = SearchScope.OneLevel)
		{
			var ret = new List<ListMemberResult>();
			var info = forestInfo.DirectoryInfo;
			foreach (var memberPath in LoadMemberPaths(info, dn, processor))
			{
				if (processor.IsStop)
					break;
				try
				{
					// The member DN is made absolute here, so FindObject uses it raw.
					FindObject(info, info.GetADsPath(memberPath, false), searcher =>
					{
						searcher.PropertiesToLoad.Add(ObjectClassAttribute);
						if (processUsers && memberResultHandler != null)
							forestInfo.DirectoryInfo.AddUserPropertiesToLoad(searcher);
						if (processComputers && memberResultHandler != null)
							searcher.PropertiesToLoad.Add(forestInfo.Forest.ComputerNameAttr);
						if (groupResultHandler != null)
							searcher.PropertiesToLoad.Add(forestInfo.Forest.GroupNameAttr);
					}, result =>
					{
						var objectClassProperty = result.Properties[ObjectClassAttribute];
						if (objectClassProperty == null)
							return;
						// this is the path from the input path
						var pathNoHost = TrimHost(result.Path);
						Action<ListMemberResultType> addIdForResult = type =>
						{
							var guidBytes = PropertyManager.GetPropertyValue(result, ObjectGuidAttribute, false) as byte[];
							// An objectGUID that is not 16 bytes long is skipped without adding a
							// result.
							var guid = guidBytes == null || guidBytes.Length != 16 ? null : (Guid?)new Guid(guidBytes);
							if (guid == null)
								return;
							// Only groups keep their path, which the caller needs to recurse into
							// nested groups.
							ret.Add(new ListMemberResult(guid.Value, type, type == ListMemberResultType.Group ? pathNoHost : null));
						};

						Func<Action<SearchResult>, bool> invoke = handler =>
						{
							if (handler != null)
							{
								handler(result);
								return true;
							}
							return false;
						};

						if (objectClassProperty.Contains("group"))
						{
							// A handled group is added for recursion only when the scope is
							// Subtree; otherwise the handler's processing is final.
							if (invoke(groupResultHandler))
								if (scope != SearchScope.Subtree)
									return;
							// this is a group and should be recursively processed
							addIdForResult(ListMemberResultType.Group);
						}
						else if (processUsers && objectClassProperty.Contains("user") && !objectClassProperty.Contains("computer"))
						{
							// A member handled by the callback is not also returned, so the two
							// never duplicate each other.
							if (!invoke(memberResultHandler))
								addIdForResult(ListMemberResultType.User);
						}
						else if (processComputers && objectClassProperty.Contains("computer"))
						{
							if (!invoke(memberResultHandler))
								addIdForResult(ListMemberResultType.Computer);
						}
					}, true);
				}
				catch (Exception ex)
				{
					// One failing member is logged and skipped, so it does not end the whole
					// listing.
					ExceptionHelper.LogException(ex, new Dictionary<string, object> { { "Path", memberPath }, { "DN", dn } }, logScope);
				}
			}
			return ret;
		}

		/// <summary>
		/// Wraps <see cref="IActiveDirectoryConfiguration"/>.
		/// </summary>
		private sealed class ActiveDirectoryConfigurationHolder
		{
			private IActiveDirectoryConfiguration currentConfiguration;
			private ObservableCollection<Forest> currentForestsCollection;
			private readonly SubscribedCollection<Forest> forests;

			/// <summary>
			/// Initializes a new instance of the <see cref="ActiveDirectoryConfigurationHolder" /> class.
			/// </summary>
			public ActiveDirectoryConfigurationHolder()
			{
				// Any change to a subscribed forest drops the cached information without a final
				// release, so the next call rebuilds it.
				forests = new SubscribedCollection<Forest>((e, f) => DisposeDirectoryInformation(false));
			}

			/// <summary>
			/// Gets the forests.
			/// </summary>
			public IEnumerable<Forest> Forests
			{
				get { return forests; }
			}

			/// <summary>
			/// Gets or sets a value indicating whether this instance is released.
			/// </summary>
			public bool Released { get; set; }

			/// <summary>
			/// Determines whether the forests defined by the <paramref name="configuration"/> passed match the forests in this instance.
			/// </summary>
			/// <param name="configuration">The configuration.</param>
			public bool IsEqualTo(IActiveDirectoryConfiguration configuration)
			{
				return configuration.Forests.Compare(forests);
			}

			/// <summary>
			/// Updates from the specified <paramref name="configuration"/>.
			/// </summary>
			/// <param name="configuration">The configuration.</param>
			/// <exception cref="ApplicationException">Thrown when the domains are not unique case-insensitively.</exception>
			public void UpdateFrom(IActiveDirectoryConfiguration configuration)
			{
				var configForests = configuration.Forests;
				// The change handlers are attached only once for each configuration instance, so
				// repeated updates do not attach them twice.
				if (currentConfiguration != configuration)
				{
					UnsubsribeFromChanges();
					configForests.CollectionChanged += ForestsOnCollectionChanged;
					currentForestsCollection = configForests;
					configuration.PropertyChanged += OnConfigurationPropertyChanged;
					currentConfiguration = configuration;
				}
				// to avoid case-insensitive duplicates as keys in Dictionary
				if (configForests.Select(f => f.Server).Distinct(StringComparer.CurrentCultureIgnoreCase).Count() != configForests.Count)
					throw new ApplicationException("The forest names need to be unique case-insensitively.");
				// Clones are stored, so IsEqualTo compares against a snapshot and later edits to
				// the configuration are detected as differences.
				forests.Subscribe(configForests.Select(f => f.Clone()), SubscribedCollectionSubscribeMode.UnsubcribeFirst);
			}

			/// <summary>
			/// Handles the property changed event of the configuration object in whuch case the current forests info is disposed.
			/// </summary>
			/// <param name="sender">The sender.</param>
			/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
			private static void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (sender is IActiveDirectoryConfiguration == false)
					return;
				if (e.IsProperty("Forests") == false)
					return;
				DisposeDirectoryInformation(false);
			}

			/// <summary>
			/// Handles the collection changed event of the forests.
			/// </summary>
			/// <param name="sender">The sender.</param>
			/// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
			private static void ForestsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
			{
				DisposeDirectoryInformation(false);
			}

			/// <summary>
			/// Unsubscribes from changes from the forests and configuration.
			/// </summary>
			public void UnsubsribeFromChanges()
			{
				if (currentConfiguration == null)
					return;
				// Detaching is done through the stored references, because the configuration may
				// have replaced its Forests collection since it was attached.
				if (currentForestsCollection != null)
				{
					currentForestsCollection.CollectionChanged -= ForestsOnCollectionChanged;
					currentForestsCollection = null;
				}
				currentConfiguration.PropertyChanged -= OnConfigurationPropertyChanged;
				forests.Unsubscribe();
				currentConfiguration = null;
			}
		}
	}
}
