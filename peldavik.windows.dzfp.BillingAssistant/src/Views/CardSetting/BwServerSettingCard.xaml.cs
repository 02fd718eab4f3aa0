/*
 * Code-behind for the server settings card control. The constructor only builds the control from
 * its XAML. The class holds a per-class NLog logger and a ComboBox list that starts empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using com.peldavik.fp.BreakLib.Client;
using com.peldavik.fp.BreakLib.Client.Restful;
using com.peldavik.fp.Message;
using Hxzt;
using Newtonsoft.Json;
using NLog;
using peldavik.windows.dzfp.BillingAssistant.Infrastructure;
using peldavik.windows.dzfp.BillingAssistant.Infrastructure.Logs;
using peldavik.windows.dzfp.BillingAssistant.ViewModel;
using peldavik.windows.dzfp.BillingAssistant.Views.Hooks;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Net.Rest;
using peldavik.windows.dzfp.TaxDevice.bluetooth;
using peldavik.windows.dzfp.TaxDevice.model;
using peldavik.windows.dzfp.TaxDevice.ptx;

namespace peldavik.windows.dzfp.BillingAssistant.Views.CardSetting
{
    /// <summary>
    /// BwServerSettingCard.xaml 的交互逻辑
    /// </summary>
    public partial class BwServerSettingCard : UserControl
  {
    static readonly Logger logger = LogManager.GetCurrentClassLogger();
    private readonly List<ComboBox> printerComboBoxes = new List<ComboBox>();

    public BwServerSettingCard()
    {
      // Creates the named elements declared in the XAML; until this runs, those fields are null.
      InitializeComponent();
    }
  }
}
