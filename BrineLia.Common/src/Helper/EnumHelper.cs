/*
 * Parses a string into enum T by member name, ignoring case.
 */
using System;

namespace BrineLia.Common.Helper
{
  public static class EnumHelper
  {
    public static T ParseEnum<T>(string value)
    {
      return (T)System.Enum.Parse(typeof(T), value, true);
    }
  }
}
