/*
 * Base window that can be dragged by pressing the left mouse button anywhere on it and that
 * watches for USB device changes once loaded. Inserting a device of any type other than
 * DeviceType_Other calls the virtual InertTaxdevice for subclasses; removing any device shows a
 * notice and ends the process.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using peldavik.windows.dzfp.Monitor.monitor;
using System.Windows.Interop;
using peldavik.windows.dzfp.Asset.Controls;
using NLog;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    public class WindowBase : Window
    {
        UsbDetector usbDetector;
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public WindowBase()
        {
            this.Loaded += WindowBase_Loaded;

            this.MouseLeftButtonDown += WindowBase_MouseLeftButtonDown;
        }

        private void WindowBase_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Setup waits for Loaded because the window handle needed by the hook and the notification
        /// registration exists by then.
        /// </summary>
        void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            this.usbDetector = new UsbDetector();
            this.usbDetector.StateChanged += new UsbStateChangedEventHandler(usbDetector_StateChanged);

            //插拔设备监测
            WindowInteropHelper helper = new WindowInteropHelper(this);
            var source = HwndSource.FromHwnd(helper.Handle);
            HwndSourceHook hook = new HwndSourceHook(usbDetector.HwndHandler);
            source.AddHook(hook);
            // The hook passes this window's messages to the detector, which is registered for this
            // handle with the given interface class identifier.
            usbDetector.RegisterDeviceNotification(helper.Handle, "53f56307-b6bf-11d0-94f2-00a0c91efb8b");
        }
        public virtual void InertTaxdevice()
        {
        }

        /// <summary>
        /// Static, so the handlers of every WindowBase instance run one at a time.
        /// </summary>
        static object _lock = new object();
        void usbDetector_StateChanged(UsbChangedEventArgs e)
        {
            lock (_lock)
            {
                if (e.DeviceType != SkpDeviceType.DeviceType_Other)
                {
                    if (e.Behavior == DeviceBehavior.Insert)
                    {
                        InertTaxdevice();
                    }
                }
                // Checked for every device type, unlike insertion; Environment.Exit(0) ends the
                // whole process, not only this window.
                if (e.Behavior == DeviceBehavior.Remove)
                {
                    DialogHelper.ShowOK("检测到税控设备拔出,即将退出助手", "提示");
                    logger.Info("检测到税控设备拔出,关闭助手");
                    Environment.Exit(0);
                }
            }
        }
    }
}
