using System.Security.Permissions;
using System.Windows;
using System.Xml.Schema;

using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
