using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Common;
using SOLRELIO.Util;
using SOLRELIO.Network;
using SOLRELIO.DortaTro;
using SOLRELIO.HART;
using SOLRELIO.Windows;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler
{
}
