/*
 * Last known license states with explicit values, split into plain and subscription ok and
 * invalid.
 */
using System.Reflection;

namespace ALLATO.Core.License
{
	[Obfuscation(Feature = "-rename", Exclude = false, ApplyToMembers = true)]
	public enum LicenseState
	{
		Unknown = 0,
		Ok = 1,
		SubscriptionOk = 2,
		Invalid = 3,
		SubscriptionInvalid = 4
	}
}
