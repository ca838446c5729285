/*
 * Reports the running assembly's name and version plus a fixed "Android" tag; the name gains an
 * "-Android" suffix unless it already contains "droid" in any letter case.
 */
using System;
using System.Linq;
using Android.OS;
using LorsaLio.ContactSupport;

namespace LorsaLio.Droid.ContactSupport
{
	public class ApplicationInformationAndroid : IApplicationInformation
	{
		public string ProductName
		{
			get
			{
				string executingAssemblyName = ApplicationSpecific.ExecutingAssembly.GetName().Name;
				// Example: "LorsaLio" becomes "LorsaLio-Android", while "LorsaLio.Droid" is
				// returned unchanged.
				if (!executingAssemblyName.ToLower().Contains("droid"))
					executingAssemblyName += "-Android";

				return executingAssemblyName;
			}
		}
		
		public string ProductVersion
		{
			get { return ApplicationSpecific.ExecutingAssembly.GetName().Version.ToString(); }
		}

		public string PlatformTag
		{
			get { return "Android"; }
		}
	}
}
