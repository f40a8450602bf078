using System.Windows;
using System.Windows.Controls;
using DPI.Common;
using SOLRELIO.Util;
using DPI.Logging;
using DPI.Network;
using SOLRELIO.DortaTro;
using SOLRELIO.HART;
using SOLRELIO.Windows;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler
{
}
