using System;

using Android.App;
using Android.Content.PM;


namespace PelvoTia.Droid
{
    /// <summary>
    /// Builds the version text from the installed package info: VersionName, a dot, then
    /// VersionCode, e.g. "1.4" and 12 give "1.4.12".
    /// </summary>
    public class Version : IVersion
    {
        public string VersionString
        {
            get
            {
                var context = Application.Context;
                var pinfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                return pinfo.VersionName + "." + pinfo.VersionCode.ToString();
            }
        }
    }
}
