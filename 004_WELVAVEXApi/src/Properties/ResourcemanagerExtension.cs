/*
 * Declares a GetObject extension for ResourceManager that ignores its arguments and returns a new
 * empty object.
 */
using System.Globalization;
using System.Resources;

namespace WELVAVEX.Api.Properties
{
  public static class ResourcemanagerExtension
  {
    public static object GetObject(this ResourceManager rm, string str, CultureInfo info)
    {
      return new object();
    }
  }
}
