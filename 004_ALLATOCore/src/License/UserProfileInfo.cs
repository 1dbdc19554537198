/*
 * Immutable holder implementing IProfileInfo, with every value set once in the constructor and
 * exposed through get-only properties.
 */
using ALLATO.Core.License;
using System;

namespace ALLATO.Core.License
{
	public class UserProfileInfo : IProfileInfo
	{
    /// <summary>
    /// Argument order is first name, last name, country, email, then the profile GUID.
    /// </summary>
    public UserProfileInfo(string argFirstname, string argLastname, string argCountry, string argEmail, Guid argProfileIDGuid)
    {
      this.Firstname = argFirstname;
      this.Lastname = argLastname;
      this.Country = argCountry;
      this.ProfileIDGuid = argProfileIDGuid;
      this.Email = argEmail;
    }

    public string Email { get; }

    public string Firstname { get; }

    public string Lastname { get; }

    public string Country { get; }

    public Guid ProfileIDGuid { get; }
  }
}
