namespace EvneNo.Security
{
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Web.Hosting;

	/// <summary>
	/// Impersonation context that enables impersonation of the user executing the hosting application.
	/// </summary>
	internal class ApplicationImpersonationContext : ImpersonationContext
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ApplicationImpersonationContext"/> class.
		/// </summary>
		public ApplicationImpersonationContext()
		{
			// HostingEnvironment exposes the identity token only through a non-public static
			// property, so it is read by reflection. Outside an ASP.NET host the token may be
			// zero.
			ImpersonateToken(new HandleRef(this, (IntPtr) typeof (HostingEnvironment).GetProperty(
				"ApplicationIdentityToken",
				BindingFlags.Static | BindingFlags.NonPublic).GetValue(null, null)));
		}
	}
}
