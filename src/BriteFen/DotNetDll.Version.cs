using System;
using System.Runtime.InteropServices;

namespace BriteFen
{
    public partial class DotNetDll
    {
        /// <summary>
        /// The library's name and version, as Init shows them in the logo dialog. The ANSI copy
        /// lives in HGlobal memory that the caller owns.
        /// </summary>
        unsafe public static sbyte* ListVersion()
        {
            string str = null;
            System.Reflection.AssemblyName name = typeof(DotNetDll).Assembly.GetName();
            str = name.Name + " " + name.Version.ToString();
            IntPtr retp = Marshal.StringToHGlobalAnsi(str);
            sbyte* returnValue = (sbyte*)retp.ToPointer();
            return returnValue;
        }
    }
}
