/*
 * Read-only contract for a profile's name, email, country and GUID identifier.
 */
using System;

namespace ALLATO.Core.License
{
  public interface IProfileInfo
  {
    string Email { get; }

    string Firstname { get; }

    string Lastname { get; }

    string Country { get; }

    Guid ProfileIDGuid { get; }
  }
}
